/*
 * Static helpers for planar angles in radians, point distances and matrix-vector products on
 * DirectX types. The angle routines rest on the two directional distance functions, which assume
 * both angles already lie in [0, 2π) and do not normalize them; ShortestDirectionToRadAngle,
 * AngleDegDiff, Angle90DegDiff and MoveRadAngleTwordsRadAngle compare those two distances and pick
 * one. NormalizeRadAngle wraps results back into range. The matrix helpers come in two layouts:
 * VectorMatrixMultiply multiplies matrix rows by a column vector, MatrixVectorMultiply multiplies
 * a row vector by matrix columns. Most methods wrap any exception in a new one naming the method
 * and keep the original as the inner exception.
 */
using System;
using System.Drawing;

using Microsoft.DirectX;


namespace IxtaLia
{
	/// <summary>Contains a few math functions.
	/// </summary>
	public class DSMath
	{
		//************************
		// Public Properties
		//************************


		public enum enumSHORTDISTTOANGLE
		{
			/// <summary>
			/// Returned when the counterclockwise distance is strictly shorter.
			/// </summary>
			enumCCW,
			enumCW,
			/// <summary>
			/// Returned when both distances compare equal: the angles are identical (both 0), or
			/// they can be exactly opposite (cur 0, target π gives π either way).
			/// </summary>
			enumSame
		}





		//************************
		// Public Methods
		//************************






		/// <summary>Constructor
		/// </summary>
		public DSMath()
		{
		}







		/// <summary>Calculates the shortest distance to the angle going clockwise or counterclockwise.
		/// </summary>
		public static DSMath.enumSHORTDISTTOANGLE ShortestDirectionToRadAngle( double nCurAngle, double nTargetAngle )
		{
			double	nDistCCW = 0;
			double	nDistCW = 0;

			DSMath.enumSHORTDISTTOANGLE	enumRetVal = DSMath.enumSHORTDISTTOANGLE.enumSame;

			try
			{
				// Both inputs must already be in [0, 2π); with cur 7 and target 0 the CCW formula
				// yields a negative distance and the comparison no longer means anything.
				nDistCCW = DistanceToRadAngleGoingCCW( nCurAngle, nTargetAngle );
				nDistCW = DistanceToRadAngleGoingCW( nCurAngle, nTargetAngle );

				if ( nDistCCW == nDistCW )
				{
					enumRetVal = DSMath.enumSHORTDISTTOANGLE.enumSame;
				}
				else if ( nDistCCW < nDistCW )
				{
					enumRetVal = DSMath.enumSHORTDISTTOANGLE.enumCCW;
				}
				else
				{
					enumRetVal = DSMath.enumSHORTDISTTOANGLE.enumCW;
				}
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.ShortestDirectionToRadAngle Failed.", exc );
			}

			return enumRetVal;
		}





		/// <summary>Calculates the distance to the angle going counterclockwise.
		/// </summary>
		public static double DistanceToRadAngleGoingCCW( double nCurAngle, double nTargetAngle )
		{
			double	nRetVal = 0;

			try
			{
				// For two different angles in range, the CCW and CW results always add up to 2π.
				// Example: cur 0.5, target 2.0 gives CCW 1.5 and CW 0.5 + 2π - 2.0 ≈ 4.78.
				if ( nCurAngle < nTargetAngle )
				{
					nRetVal = nTargetAngle - nCurAngle;
				}
				else if ( nCurAngle > nTargetAngle )
				{
					// Target lies behind, so the CCW path wraps through 2π: cur 6.0, target 0.5
					// gives 2π - 6.0 + 0.5 ≈ 0.78.
					nRetVal = ( Math.PI * 2 ) - nCurAngle + nTargetAngle;
				}
				else
				{
					nRetVal = 0;
				}

			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.DistanceToRadAngleGoingCCW Failed.", exc );
			}

			return nRetVal;
		}








		/// <summary>Calculates the distance to the angle going clockwise.
		/// </summary>
		public static double DistanceToRadAngleGoingCW( double nCurAngle, double nTargetAngle )
		{
			double	nRetVal = 0;

			try
			{
				if ( nCurAngle < nTargetAngle )
				{
					// Target lies ahead, so the CW path wraps downward through 0: cur 0.5, target
					// 6.0 gives 0.5 + 2π - 6.0 ≈ 0.78.
					nRetVal = nCurAngle + ( Math.PI * 2 ) - nTargetAngle;
				}
				else if ( nCurAngle > nTargetAngle )
				{
					nRetVal = nCurAngle - nTargetAngle;
				}
				else
				{
					nRetVal = 0;
				}

			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.DistanceToRadAngleGoingCW Failed.", exc );
			}

			return nRetVal;
		}






		
		/// <summary>Calculates the difference in the angles.
		/// </summary>
		public static double AngleDegDiff( double nAngle1, double nAngle2 )
		{
			// Works in radians: both angles are normalized, then the smaller directional distance
			// is kept, so the result lies in [0, π]. Example: 0.1 and 6.2 give CCW 6.1 and CW ≈
			// 0.18, result ≈ 0.18.
			double	nRetVal = 0;
			double	nAngleNorm1 = 0;
			double	nAngleNorm2 = 0;
			
			nAngleNorm1 = NormalizeRadAngle( nAngle1 );
			nAngleNorm2 = NormalizeRadAngle( nAngle2 );

			nRetVal = DSMisc.Min( DistanceToRadAngleGoingCCW( nAngleNorm1, nAngleNorm2 ),
				DistanceToRadAngleGoingCW( nAngleNorm1, nAngleNorm2 ) );
				
			return nRetVal;
		}





		
		
		
		/// <summary>Calculates the difference in the angles mod 90 degrees.
		/// </summary>
		public static double Angle90DegDiff( double nAngle1, double nAngle2 )
		{
			// Index 0 holds each normalized angle and index 1 its opposite, so the four-pair
			// search below measures the gap between two undirected lines; the result lies in [0,
			// π/2]. Example: 0.1 and π + 0.2 match 0.1 against 0.2 and give 0.1.
			double[]	nAngleNorm1 = new double[2];
			double[]	nAngleNorm2 = new double[2];
			// Starts at 2π, above any distance the loop can find, so the first comparison always
			// replaces it.
			double		nRetVal = Math.PI * 2;
			
			nAngleNorm1[0] = NormalizeRadAngle( nAngle1 );
			nAngleNorm2[0] = NormalizeRadAngle( nAngle2 );

			//Note, this will allow for the distance we are facing to be 90 degrees off...
			if ( nAngleNorm1[0] < Math.PI )
			{
				// The opposite is built from the raw input, not the normalized one, so it is
				// normalized again to stay in range.
				nAngleNorm1[1] = NormalizeRadAngle( nAngle1 + Math.PI );
			}
			else
			{
				nAngleNorm1[1] = NormalizeRadAngle( nAngle1 - Math.PI );
			}

			if ( nAngleNorm2[0] < Math.PI )
			{
				nAngleNorm2[1] = NormalizeRadAngle( nAngle2 + Math.PI );
			}
			else
			{
				nAngleNorm2[1] = NormalizeRadAngle( nAngle2 - Math.PI);
			}

			
			for ( int i = 0; i < 2; i++ )
			{
				for ( int ii = 0; ii < 2; ii ++ )
				{
					nRetVal = DSMisc.Min( nRetVal, DistanceToRadAngleGoingCCW( nAngleNorm1[i], nAngleNorm2[ii] ) );
					nRetVal = DSMisc.Min( nRetVal, DistanceToRadAngleGoingCW( nAngleNorm1[i], nAngleNorm2[ii] ) );
				}
			}
			
				
			return nRetVal;
		}






		/// <summary>Moves the value towords the target.
		/// </summary>
		public static double MoveTowords( double nTarget, double nStart, double nChange )
		{
			// Steps nStart toward nTarget by the size of nChange, whose sign is ignored, and
			// clamps so it never passes the target. Example: target 10, start 8, change 5 gives
			// 13, clamped to 10; target 2, start 8, change -3 gives 5.
			double	nRetVal = 0;

			if ( nTarget < nStart )
			{
				if ( nStart + ( Math.Abs( nChange ) * -1 ) < nTarget )
				{
					nRetVal = nTarget;
				}
				else
				{
					nRetVal = nStart + ( Math.Abs( nChange ) * -1 );
				}
			}
			else
			{
				if ( nStart + Math.Abs( nChange ) > nTarget )
				{
					nRetVal = nTarget;
				}
				else
				{
					nRetVal = nStart + Math.Abs( nChange );
				}
			}

			return nRetVal;
		}




	
	
		/// <summary>Moves the current angle towords the angle target by a given number of degrees.
		/// </summary>
		public static double MoveRadAngleTwordsRadAngle( double nCurAngle, double nChangeAmount, double nTargetAngle )
		{
			// nChangeAmount is added to or subtracted from the radian angle as is. The turn
			// follows the shorter path; on a tie the else branch turns clockwise. When the
			// remaining distance is no larger than the step, the result snaps to the target
			// instead of overshooting. Example: cur 0.2, target 6.0, step 0.1 gives CCW 5.8 and CW
			// ≈ 0.48, so the result is 0.1.
			double	nCW = 0;
			double	nCCW = 0;
			double	nRetVal = 0;

			try
			{
				nCCW = DistanceToRadAngleGoingCCW( nCurAngle, nTargetAngle );
				nCW = DistanceToRadAngleGoingCW( nCurAngle, nTargetAngle );

				// Both distances are zero only when the angles are equal, so the angle is returned
				// unchanged.
				if ( nCW == 0 && nCCW == 0 )
				{
					nRetVal = nCurAngle;
				}
				else if ( nCCW < nCW )
				{
					if ( nCCW > nChangeAmount )
					{
						nRetVal = nCurAngle + nChangeAmount;
					}
					else
					{
						nRetVal = nTargetAngle;
					}
				}
				else
				{
					if ( nCW > nChangeAmount )
					{
						nRetVal = nCurAngle - nChangeAmount;
					}
					else
					{
						nRetVal = nTargetAngle;
					}
				}

				// A step can leave the range, for example 6.2 + 0.2 = 6.4, which wraps to ≈ 0.12.
				nRetVal = NormalizeRadAngle( nRetVal );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.MoveRadAngleTwordsAngle Failed.", exc );
			}

			return nRetVal;
		}
			




		/// <summary>Normalizes the angle between 0 and PI * 2
		/// </summary>
		public static double NormalizeRadAngle( double nAngle )
		{
			// Results fall in [0, 2π]. 2π itself is left as is, because the upper test is strict.
			double	nRetVal = nAngle;
			long	nNumTimes = 0;

			try
			{
				// Above 2π the truncated quotient gives the whole turns to remove: 7.0 / 2π ≈ 1.11
				// → 1, so the result is ≈ 0.72. Below zero the quotient of two negatives is
				// positive and one more turn is added: -1.0 gives 0 + 1 turns, so -1.0 + 2π ≈
				// 5.28.
				if ( nRetVal > Math.PI * 2 )
				{
					//Get the number of times to chave off a circle
					nNumTimes = (long)( nRetVal / ( Math.PI * 2 ) );

					//Chave off that many circles
					nRetVal -= nNumTimes * Math.PI * 2;
				}
				else if ( nRetVal < 0 )
				{
					//Get the number of times to chave off a circle
					nNumTimes = (long)( nRetVal / ( -1 * Math.PI * 2 ) ) + 1;

					//Chave off that many circles
					nRetVal += ( Math.PI * 2 * nNumTimes );
				}
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.NormalizeRadAngle Failed.", exc );
			}

			return nRetVal;
		}







		/// <summary>Calculates the angle based on the given placements.
		/// </summary>
		public static double CalculateRadAngle( double nX1, double nY1, double nX2, double nY2 )
		{
			// Angle of the vector from point 1 to point 2, counterclockwise from +X with +Y at
			// π/2.
			double nRetVal = 0;
			double nXDiff = nX2 - nX1;
			double nYDiff = nY2 - nY1;

			try
			{
				// The axis cases are handled first so that no quadrant formula divides by zero.
				// Identical points take this branch and return π/2.
				if ( nXDiff == 0)
				{
					if ( nYDiff < 0 )
					{
						// Straight down the Y axis, 3π/2.
						nRetVal = ( Math.PI * 3 ) / 2;
					}
					else
					{
						nRetVal = Math.PI / 2;
					}
				}

				else if ( nYDiff == 0 )
				{
					if ( nXDiff > 0 )
					{
						nRetVal = 0;
					}
					else
					{
						// Straight along negative X, π.
						nRetVal = Math.PI;
					}
				}

				else if ( nXDiff > 0 && nYDiff > 0 )
				{
					//Quadrent 1
					nRetVal = Math.Atan( nYDiff / nXDiff );
				}

				else if ( nXDiff < 0 && nYDiff > 0 )
				{
					//Quadrent 2
					nRetVal = Math.Atan( Math.Abs( nXDiff ) / nYDiff ) + ( Math.PI / 2 );
				}

				else if ( nXDiff < 0 && nYDiff < 0 )
				{
					//Quadrent 3
					nRetVal = Math.Atan( nYDiff / nXDiff ) + ( Math.PI );
				}

				else if ( nXDiff > 0 && nYDiff < 0 )
				{
					//Quadrent 4
					nRetVal = Math.Atan( nXDiff / Math.Abs( nYDiff ) ) + ( ( Math.PI * 3 ) / 2 );
				}
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.CalculateRadAngle Failed.", exc );
			}

			// Quadrant examples from (0,0): (-1,1) gives atan(1) + π/2 = 3π/4, (-1,-1) gives π/4 +
			// π = 5π/4, (1,-1) gives π/4 + 3π/2 = 7π/4.
			return nRetVal;
		}
		
		
		
		
		
		
		
		
		/// <summary>Converts degrees to radians
		/// </summary>
		public static double DegToRad( double nDeg )
		{
			double	nRetVal = 0;

			try
			{
				// 90 degrees becomes (90/360)·2π = π/2.
				nRetVal = ( nDeg / 360 ) * Math.PI * 2;
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.DegToRad Failed.", exc );
			}

			return nRetVal;
		}
		
		
		
		
		
		
		
		/// <summary>Converts radians to degrees
		/// </summary>
		public static double RadToDeg( double nRad )
		{
			double	nRetVal = 0;

			try
			{
				// π/2 becomes 90.
				nRetVal = ( nRad / ( Math.PI * 2 ) ) * 360;
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.RadToDeg Failed.", exc );
			}

			return nRetVal;
		}
		
		
		
		
		
		
		
		
		/// <summary>Gets the distance between two points.
		/// </summary>
		public static double Distance( double dX1, double dY1, double dX2, double dY2 )
		{
			double	nRetVal = 0;

			try
			{
				// Plain Euclidean distance. The 2D overloads below route through the 3D form with
				// z set to 0.
				nRetVal = Math.Sqrt( ( ( dX2 - dX1 ) * ( dX2 - dX1 ) +
										( dY2 - dY1 ) * ( dY2 - dY1 ) ) );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.Distance Failed.", exc );
			}

			return nRetVal;
		}
		
		/// <summary>Gets the distance between two points.
		/// </summary>
		public static double Distance( double dX1, double dY1, double dZ1, double dX2, double dY2, double dZ2 )
		{
			double	nRetVal = 0;

			try
			{ 
				nRetVal = Math.Sqrt( ( ( dX2 - dX1 ) * ( dX2 - dX1 ) +
					( dY2 - dY1 ) * ( dY2 - dY1 ) +
					( dZ2 - dZ1 ) * ( dZ2 - dZ1 ) ) );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.Distance Failed.", exc );
			}

			return nRetVal;
		}

		/// <summary>Gets the distance between two points.
		/// </summary>
		public static double Distance( Vector3 vPoint1, Vector3 vPoint2 )
		{
			double	nRetVal = 0;

			try
			{ 
				nRetVal = Distance( vPoint1.X, vPoint1.Y, vPoint1.Z, vPoint2.X, vPoint2.Y, vPoint2.Z );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.Distance Failed.", exc );
			}

			return nRetVal;
		}
		
		
		
		
		
		
		/// <summary>Gets the distance between two points.
		/// </summary>
		public static double Distance( Vector2 vPoint1, Vector2 vPoint2 )
		{
			double	nRetVal = 0;

			try
			{ 
				nRetVal = Distance( vPoint1.X, vPoint1.Y, 0,
									vPoint2.X, vPoint2.Y, 0 );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.Distance Failed.", exc );
			}

			return nRetVal;
		}
		
		
		
		
		
		
		
		
		/// <summary>Gets the distance between two points.
		/// </summary>
		public static double Distance( Point oPoint1, Point oPoint2 )
		{
			double	nRetVal = 0;

			try
			{ 
				nRetVal = Distance( oPoint1.X, oPoint1.Y, 0,
					oPoint2.X, oPoint2.Y, 0 );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.Distance Failed.", exc );
			}

			return nRetVal;
		}
		
		
		
		
		
		

		/// <summary>Turns a vector into a 3d positional vector.
		/// </summary>
		public static Vector3 VectorMatrixMultiply( Matrix oMatrix, Vector3 oVector )
		{
			Vector3	oRetVal;

			float fNewX = 0;
			float fNewY = 0;
			float fNewZ = 0;

			try
			{
				// The vector is treated as a column with an implied w of 1, so translation comes
				// from M14, M24 and M34. The fourth row is ignored and there is no divide by w.
				// Example: identity with M14 = 5 maps (1,2,3) to (6,2,3).
				fNewX = oMatrix.M11 * oVector.X +
					oMatrix.M12 * oVector.Y +
					oMatrix.M13 * oVector.Z +
					oMatrix.M14 * 1.0f;

				fNewY = oMatrix.M21 * oVector.X +
					oMatrix.M22 * oVector.Y +
					oMatrix.M23 * oVector.Z +
					oMatrix.M24 * 1.0f;

				fNewZ = oMatrix.M31 * oVector.X +
					oMatrix.M32 * oVector.Y +
					oMatrix.M33 * oVector.Z +
					oMatrix.M34 * 1.0f;

				oRetVal = new Vector3( fNewX, fNewY, fNewZ );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.VectorMatrixMultiply Failed.", exc );
			}

			return oRetVal;
		}





		/// <summary>Turns a 4d vector into a 4d position vector.
		/// </summary>
		public static Vector4 VectorMatrixMultiply( Matrix oMatrix, Vector4 oVector )
		{
			
			Vector4 oRetVal;

			float fNewX = 0;
			float fNewY = 0;
			float fNewZ = 0;
			float fNewW = 0;

			try
			{
				// The full 4×4 product uses the vector's own W instead of an implied 1.
				fNewX = oMatrix.M11 * oVector.X +
					oMatrix.M12 * oVector.Y +
					oMatrix.M13 * oVector.Z +
					oMatrix.M14 * oVector.W;

				fNewY = oMatrix.M21 * oVector.X +
					oMatrix.M22 * oVector.Y +
					oMatrix.M23 * oVector.Z +
					oMatrix.M24 * oVector.W;

				fNewZ = oMatrix.M31 * oVector.X +
					oMatrix.M32 * oVector.Y +
					oMatrix.M33 * oVector.Z +
					oMatrix.M34 * oVector.W;

				fNewW = oMatrix.M41 * oVector.X +
					oMatrix.M42 * oVector.Y +
					oMatrix.M43 * oVector.Z +
					oMatrix.M44 * oVector.W;

				oRetVal = new Vector4( fNewX, fNewY, fNewZ, fNewW );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.VectorMatrixMultiply Failed.", exc );
			}

			return oRetVal;
		}





		/// <summary>Turns a vector into a 3d positional vector.
		/// </summary>
		public static Vector3 MatrixVectorMultiply( Matrix oMatrix, Vector3 oVector )
		{
			
			Vector3 oRetVal;

			float fNewX = 0;
			float fNewY = 0;
			float fNewZ = 0;

			try
			{
				// Row vector times matrix, the layout in which DirectX matrices keep translation
				// in M41..M43. Example: identity with M41 = 5 maps (1,2,3) to (6,2,3). There is no
				// perspective divide.
				fNewX = oMatrix.M11 * oVector.X +
					oMatrix.M21 * oVector.Y +
					oMatrix.M31 * oVector.Z +
					oMatrix.M41 * 1.0f;

				fNewY = oMatrix.M12 * oVector.X +
					oMatrix.M22 * oVector.Y +
					oMatrix.M32 * oVector.Z +
					oMatrix.M42 * 1.0f;

				fNewZ = oMatrix.M13 * oVector.X +
					oMatrix.M23 * oVector.Y +
					oMatrix.M33 * oVector.Z +
					oMatrix.M43 * 1.0f;

				oRetVal = new Vector3( fNewX, fNewY, fNewZ );
			}
			catch ( Exception exc )
			{
				// Failures here are reported with the VectorMatrixMultiply message text, as in the
				// 4D overload below.
				throw new Exception( "IxtaLia.DSMath.VectorMatrixMultiply Failed.", exc );
			}

			return oRetVal;
		}







		/// <summary>Turns a 4d vector into a 4d position vector.
		/// </summary>
		public static Vector4 MatrixVectorMultiply( Matrix oMatrix, Vector4 oVector )
		{
			
			Vector4 oRetVal;

			float fNewX = 0;
			float fNewY = 0;
			float fNewZ = 0;
			float fNewW = 0;

			try
			{
				fNewX = oMatrix.M11 * oVector.X +
					oMatrix.M21 * oVector.Y +
					oMatrix.M31 * oVector.Z +
					oMatrix.M41 * oVector.W;

				fNewY = oMatrix.M12 * oVector.X +
					oMatrix.M22 * oVector.Y +
					oMatrix.M32 * oVector.Z +
					oMatrix.M42 * oVector.W;

				fNewZ = oMatrix.M13 * oVector.X +
					oMatrix.M23 * oVector.Y +
					oMatrix.M33 * oVector.Z +
					oMatrix.M43 * oVector.W;

				fNewW = oMatrix.M14 * oVector.X +
					oMatrix.M24 * oVector.Y +
					oMatrix.M34 * oVector.Z +
					oMatrix.M44 * oVector.W;

				oRetVal = new Vector4( fNewX, fNewY, fNewZ, fNewW );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.VectorMatrixMultiply Failed.", exc );
			}

			return oRetVal;
		}









		/// <summary>Returns the vector of the LH view matrix.
		/// </summary>
		public static Vector3 FromVectorFromALHViewMatrix( Matrix matLHView )
		{
			// For a view matrix whose upper 3×3 is a pure rotation R, the translation row holds
			// -eye·R. Negating it gives eye·R, and the rows-times-column product with translation
			// cleared applies R's transpose, which returns the eye position in world space.
			Matrix	matTemp;
			Vector3 vRetVal;
			
			try
			{
				//Get temp matrix
				matTemp = matLHView;

				//Set the position to 0
				matTemp.M41 = 0;
				matTemp.M42 = 0;
				matTemp.M43 = 0;

				//Make a position vector
				Vector3 vTemp = new Vector3( -matLHView.M41, -matLHView.M42, -matLHView.M43 );
				// M14..M34 are zero in such a view matrix, so the implied w of 1 adds nothing
				// here.
				vRetVal = VectorMatrixMultiply( matTemp, vTemp );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.FromVectorFromALHViewMatrix Failed.", exc );
			}

			return vRetVal;
		}




		/// <summary>Returns the matrix rotation to face the viewer's XYZ direction.
		/// </summary>
		public static Matrix BillBoardXYZ( Matrix matView, Matrix matTransRotate )
		{
			// Matrix is a struct, so matTemp is a separate copy and clearing its translation
			// leaves the caller's matView untouched.
			Matrix	matTemp;
			Matrix	matRetVal;

			try
			{
				matTemp = matView;
			
				matTemp.M41 = 0;
				matTemp.M42 = 0;
				matTemp.M43 = 0;

				matRetVal = Matrix.Identity;
				// With translation cleared, the transpose of an orthonormal view rotation is its
				// inverse, which undoes the camera's turn so geometry faces the viewer.
				matRetVal.Transpose( matTemp );
				// Multiplying on the right applies matTransRotate after the facing rotation under
				// DirectX's row-vector order, so its translation places the billboard without
				// being rotated itself.
				matRetVal *= matTransRotate;
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.BillBoardXYZ Failed.", exc );
			}

			return matRetVal;
		}












		/// <summary>Returns the matrix rotation to face the viewer's XYZ direction.
		/// </summary>
		public static Matrix BillBoardXYZ( Matrix matView )
		{
			try
			{
				// With an identity second matrix, the result is the facing rotation alone.
				return BillBoardXYZ( matView, Matrix.Identity );
			}
			catch ( Exception exc )
			{
				throw new Exception( "IxtaLia.DSMath.BillBoardXYZ Failed.", exc );
			}

		}


	}
}
