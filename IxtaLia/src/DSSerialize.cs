/*
 * Keeps an indexed list of values (int, long, float, double, string, bool, null, or an ArrayList
 * of these) and packs them into a bit string and back. Serialize writes a header of 4 zero bits
 * and a 6-bit version. Each value then gets a 3-bit type tag and its payload, after which the
 * front is padded to a whole byte and the bits are turned into a string by DSBitArray. DeSerialize
 * reads the same field widths back in the same order and replaces the stored values. The object
 * also enumerates its own values, acting as both IEnumerable and IEnumerator over one shared
 * index.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;

namespace IxtaLia
{
	public class DSSerialize : System.Collections.IEnumerable, System.Collections.IEnumerator
	{
		/// <summary>
		/// Widths of the fields that hold a payload's bit count. Seven bits hold counts up to 127,
		/// enough for a 64-bit magnitude.
		/// </summary>
		const int m_cINTLONG_INTSIZESTORAGE_NUMOFBITS	= 7;
		const int m_cDOUBLE_INTPRECISION_NUMOFPLACES	= 7;
		/// <summary>
		/// A double's fraction is scaled by 10^7 and truncated, so digits past the seventh place
		/// are lost.
		/// </summary>
		const int m_cDOUBLE_DECPRECISION_NUMOFPLACES	= 7;
		const int m_cDOUBLE_INTSIZESTORAGE_NUMOFBITS	= 7;
		const int m_cDOUBLE_DECSIZESTORAGE_NUMOFBITS	= 7;

		/// <summary>
		/// One-based enumerator position: it is 0 before the first MoveNext, and Current reads the
		/// slot just before it.
		/// </summary>
		private int m_nCurrentEnumeratorIndex = 0;
		private object[] m_oPrepValues = null;

		public DSSerialize()
		{
			m_oPrepValues = new object[0];
		}

		public DSSerialize(string sSerialzed)
		{
			m_oPrepValues = new object[0];
			DeSerialize(sSerialzed);
		}

		public string Serialize()
		{
			return Serialize(0);
		}

		public string Serialize(int nVersion)
		{
			DSBitArray oSerializedValues = null;

			enumType aType = enumType.NotSet;

			string sSerialized = "";
			System.Collections.ArrayList alValues = null;
			
			int nPaddingLength = 0;
			int nPos = 0;

			oSerializedValues = new DSBitArray(0);

			nPos = 0;
			// Header: 4 bits holding 0, then the version in 6 bits, which leaves room only for
			// versions 0 to 63.
			DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, 4, 0);
			nPos += 4;
			DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, 6, nVersion);
			nPos += 6;

			for ( int nValues = 0 ; nValues < m_oPrepValues.Length ; nValues++)
			{
				aType = GetTypeEnum(m_oPrepValues[nValues]);

				// Lists are written only at this top level: the tag, a count in 15 bits (up to
				// 32767), then each element with its own tag. A list nested inside a list reaches
				// StoreVariable and throws there.
				if ( aType == enumType.List )
				{
					alValues = (System.Collections.ArrayList)m_oPrepValues[nValues];

					DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, 3, (int)aType);
					nPos += 3;

					DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, 15, alValues.Count);
					nPos += 15;

					for ( int nData = 0 ; nData < alValues.Count ; nData++)
					{
						StoreVariable(alValues[nData], ref oSerializedValues, ref nPos);
					}
				}
				else
				{
					StoreVariable(m_oPrepValues[nValues], ref oSerializedValues, ref nPos);
				}
			}

			// Pads to whole bytes with 1 to 8 bits: 45 bits gives 3 and 48 bits gives 8. The
			// padding goes at the front with its last bit set true. DeSerialize skips the false
			// bits, steps past that marker and finds the header, and no filler follows the last
			// value.
			nPaddingLength = 8 - (oSerializedValues.Length % 8);
			oSerializedValues.Insert(0, nPaddingLength);
			oSerializedValues.Set(nPaddingLength - 0x01, true);
			
			nPos += nPaddingLength;

			sSerialized = DSBitArray.ConvertBitArrayToString(oSerializedValues);
			
			return sSerialized;
		}
		
		/// <summary>
		/// Writes the 3-bit tag at nPos and advances nPos past everything it wrote, so calls chain.
		/// A type GetTypeEnum does not recognise, such as short or decimal, is tagged NotSet and
		/// written as the tag alone, so it reads back as null.
		/// </summary>
		private void StoreVariable(Object oVariable, ref DSBitArray oSerializedValues, ref int nPos)
		{
			enumType aType			= enumType.NotSet;

			string sVariable		= "";
			
			long lRealNumber		= 0;
			long lIntPart			= 0;
			long lDecPart			= 0;
			double dRealNumber		= 0;

			bool bValue				= false;

			int nNumOfBitsUsed		= 0;

			aType = GetTypeEnum(oVariable);

			DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, 3, (int)aType);
			nPos = nPos + 3;

			if ( aType == enumType.NotSet )
			{
				return;
			}
			else if ( (aType == enumType.Long) || (aType == enumType.Int) )
			{
				// Writes a sign bit, then the magnitude's bit count in 7 bits, then the magnitude.
				// For -5 that is 1, the bit count of 5, then 5. Math.Abs throws OverflowException
				// for long.MinValue.
				lRealNumber = Convert.ToInt64(oVariable);
			
				oSerializedValues.Set(nPos, (lRealNumber < 0) ? true : false);
				nPos = nPos + 1;

				nNumOfBitsUsed = DSBitArray.GetNumberOfBitsUsedIn(Math.Abs(lRealNumber));

				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, m_cINTLONG_INTSIZESTORAGE_NUMOFBITS, nNumOfBitsUsed);
				nPos = nPos + m_cINTLONG_INTSIZESTORAGE_NUMOFBITS;

				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, nNumOfBitsUsed, Math.Abs(lRealNumber));
				nPos = nPos + nNumOfBitsUsed;
			}
			else if ( (aType == enumType.Double) || (aType == enumType.Float) )
			{
				dRealNumber = Convert.ToDouble(oVariable);

				// The integer part is truncated toward zero, so both it and the scaled fraction
				// are stored as non-negative magnitudes with the sign kept apart. For -3.25 this
				// gives 3 and 2500000, with the sign bit set.
				if ( dRealNumber < 0 )
				{
					lIntPart = (long)Math.Ceiling(dRealNumber);
				}
				else
				{
					lIntPart = (long)Math.Floor(dRealNumber);
				}

				lDecPart = (long)((Math.Abs(dRealNumber) - Math.Abs(lIntPart)) * Math.Pow(10, m_cDOUBLE_DECPRECISION_NUMOFPLACES));

				// The sign comes from the whole number rather than the integer part, so -0.5,
				// whose integer part is 0, still reads back as -0.5.
				oSerializedValues.Set(nPos, (dRealNumber < 0) ? true : false);
				nPos = nPos + 1;

				nNumOfBitsUsed = DSBitArray.GetNumberOfBitsUsedIn(Math.Abs(lIntPart));

				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, m_cDOUBLE_INTSIZESTORAGE_NUMOFBITS, nNumOfBitsUsed);
				nPos = nPos + m_cDOUBLE_INTSIZESTORAGE_NUMOFBITS;
				
				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, nNumOfBitsUsed, Math.Abs(lIntPart));
				nPos += nNumOfBitsUsed;

				nNumOfBitsUsed = DSBitArray.GetNumberOfBitsUsedIn(Math.Abs(lDecPart));

				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, m_cDOUBLE_DECSIZESTORAGE_NUMOFBITS, nNumOfBitsUsed);
				nPos = nPos + m_cDOUBLE_DECSIZESTORAGE_NUMOFBITS;
				
				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, nNumOfBitsUsed, lDecPart);
				nPos += nNumOfBitsUsed;

			}
			else if ( aType == enumType.String )
			{
				sVariable = Convert.ToString(oVariable);

				// Length takes 15 bits and each char takes 8, so only lengths up to 32767 and
				// character codes up to 255 have room.
				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, 15, sVariable.Length);
				nPos = nPos + 15;

				for ( int nCount = 0 ; nCount < sVariable.Length ; nCount++ )
				{
					DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, 8, (int)sVariable[nCount]);
					nPos = nPos + 8;
				}
			}
			else if ( aType == enumType.Bool )
			{
				bValue = Convert.ToBoolean(oVariable);

				oSerializedValues.Set(nPos, bValue);
				nPos = nPos + 1;
			}
			else
			{
				throw new System.Exception("Data type not known.");
			}
		}

		public void DeSerialize(string sSerialized)
		{
			int nVersion = 0;
			DeSerialize(sSerialized, ref nVersion);
		}

		/// <summary>
		/// Reads the fields in exactly the order and widths Serialize wrote them, so a change to
		/// one side must be matched on the other.
		/// </summary>
		public void DeSerialize(string sSerialized, ref int nVersion)
		{
			enumType aType = enumType.NotSet;

			DSBitArray oSerializedValues = null;

			System.Collections.ArrayList oList = null;

			object oRetVal = null;

			long lEnumType = 0;
			
			int nElements = 0;
			int nPos = 0;

			System.Collections.ArrayList alValues = new System.Collections.ArrayList();
			
			oSerializedValues = DSBitArray.ConvertStringToBitArray(sSerialized);

			// Skips the false padding bits, at most 8, and then the true marker bit.
			for ( ; nPos < 8 && oSerializedValues.Get(nPos) == false ; nPos++);

			nPos++;

			DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 4);
			nPos += 4;

			nVersion = (int)DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 6);
			nPos += 6;


			while ( nPos < oSerializedValues.Length )
			{
				// Reads the tag without advancing. For a list the tag is skipped here; otherwise
				// RetreiveVariable reads it again itself.
				lEnumType = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 3);
				aType = (enumType)(int)lEnumType;

				if ( aType == enumType.List )
				{
					nPos += 3;
					
					nElements = (int)DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 15);
					nPos += 15;
					
					oList = new System.Collections.ArrayList();

					for ( int nCount = 0 ; nCount < nElements ; nCount++ )
					{
						oRetVal = RetreiveVariable(ref oSerializedValues, ref nPos);
						oList.Add(oRetVal);
					}

					oRetVal = oList;
				}
				else
				{
					oRetVal = RetreiveVariable(ref oSerializedValues, ref nPos);
				}
				
				alValues.Add(oRetVal);
			}

			// The stored values are replaced as a whole, but the enumerator index is not reset.
			m_oPrepValues = new object[alValues.Count];
			for ( int nCount = 0 ; nCount < alValues.Count ; nCount++ )
			{
				m_oPrepValues[nCount] = alValues[nCount];
			}
		}

		/// <summary>
		/// Reads a tag and its payload at nPos and advances nPos past them. A List tag, or any tag
		/// with no branch, gives null after consuming only the 3 tag bits.
		/// </summary>
		private Object RetreiveVariable(ref DSBitArray oSerializedValues, ref int nPos)
		{
			enumType aType			= enumType.NotSet;
			
			object oRetVal			= null;

			string sRetVal			= "";
			
			long lEnumType			= 0;
			long lIntStorageSize	= 0;
			long lDecStorageSize	= 0;

			long lNeg				= 0;
			
			int nNumOfChars			= 0;
			int nChar				= 0;

			double dNum1			= 0;
			double dNum2			= 0;

			System.Collections.ArrayList alRetVals = new System.Collections.ArrayList();

			lEnumType = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 3);
			aType = (enumType)(int)lEnumType;
			nPos = nPos + 3;

			if ( (aType == enumType.Long) || (aType == enumType.Int) )
			{
				lNeg = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 1);
				nPos = nPos + 1;

				lIntStorageSize = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, m_cINTLONG_INTSIZESTORAGE_NUMOFBITS);
				nPos = nPos + m_cINTLONG_INTSIZESTORAGE_NUMOFBITS;

				oRetVal = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, lIntStorageSize);

				// The magnitude is converted to the tagged type before it is negated, so an Int
				// comes back as Int32 and GetInt can unbox it.
				if ( aType == enumType.Int )
					oRetVal = Convert.ToInt32(oRetVal);
				else
					oRetVal = Convert.ToInt64(oRetVal);

				nPos += (int)lIntStorageSize;

				if ( lNeg == 0x01 )
				{
					if ( aType == enumType.Int )
						oRetVal = (Convert.ToInt32(oRetVal) * -1);
					else
						oRetVal = (Convert.ToInt64(oRetVal) * -1);
				}
			}
			else if ( (aType == enumType.Double) || (aType == enumType.Float) )
			{
				lNeg = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 1);
				nPos = nPos + 1;

				lIntStorageSize = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, m_cDOUBLE_INTSIZESTORAGE_NUMOFBITS);
				nPos = nPos + m_cDOUBLE_INTSIZESTORAGE_NUMOFBITS;

				oRetVal = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, lIntStorageSize);
				
				dNum1 = Convert.ToDouble(oRetVal);

				nPos += (int)lIntStorageSize;

				lDecStorageSize = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, m_cDOUBLE_DECSIZESTORAGE_NUMOFBITS);
				nPos = nPos + m_cDOUBLE_DECSIZESTORAGE_NUMOFBITS;

				oRetVal = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, lDecStorageSize);
				
				dNum2 = Convert.ToDouble(oRetVal);

				nPos += (int)lDecStorageSize;

				// Undoes the 10^7 scaling: 3 and 2500000 give 3 + 0.25 = 3.25, and the sign bit
				// then negates it.
				dNum2 = (dNum2 / Math.Pow(10, m_cDOUBLE_DECPRECISION_NUMOFPLACES));

				oRetVal = dNum1 + dNum2;

				if ( aType == enumType.Double )
				{
					oRetVal = Convert.ToDouble(oRetVal);
				}
				else 
				{
					oRetVal = (float)Convert.ToDouble(oRetVal);
				}

				if ( lNeg == 0x01 )
				{
					if ( aType == enumType.Double )
					{
						oRetVal = (Convert.ToDouble(oRetVal) * -1);
					}
					else
					{
						oRetVal = ((float)Convert.ToDouble(oRetVal) * -1);
					}
				}
			}
			else if ( aType == enumType.String )
			{
				nNumOfChars = (int)DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 15);
				nPos = nPos + 15;

				for ( int nCount = 0 ; nCount < nNumOfChars ; nCount++ )
				{
					nChar = (int)DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 8);
					nPos = nPos + 8;

					sRetVal += ((char)nChar);
				}
					
				oRetVal = sRetVal;
					
			}
			else if ( aType == enumType.Bool )
			{
				oRetVal = oSerializedValues.Get(nPos);
				nPos = nPos + 1;
			}
			else if ( aType == enumType.NotSet )
			{
				oRetVal = null;
			}

			return oRetVal;
		}

		/// <summary>
		/// Returns this object rather than a fresh enumerator, so a second loop starts where the
		/// last one stopped unless Reset is called first.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return this;
		}

		/// <summary>
		/// With 2 values, the first call moves the index to 1 and Current gives item 0. The second
		/// moves it to 2 and gives item 1, and the third returns false.
		/// </summary>
		public bool MoveNext()
		{
			if ( m_nCurrentEnumeratorIndex < m_oPrepValues.Length )
			{
				m_nCurrentEnumeratorIndex++;
				return true;
			}
			else
				return false;
		}

		public Object Current
		{
			get
			{
				return m_oPrepValues[m_nCurrentEnumeratorIndex - 1];
			}
		}

		public void Reset()
		{
			m_nCurrentEnumeratorIndex = 0x00;
		}

		/// <summary>
		/// Grows the array to nIndex + 1 when needed and copies what exists. On an empty object,
		/// Set(3, x) leaves slots 0 to 2 null, and those serialize as NotSet tags. A negative index
		/// throws from the array.
		/// </summary>
		public void Set(int nIndex, Object oValue)
		{		
			object[] oInterim = null;

			if ( nIndex >= m_oPrepValues.Length )
			{
				oInterim = new object[nIndex + 1];
				for (int nCount = 0 ; nCount < m_oPrepValues.Length ; nCount++)
				{
					oInterim[nCount] = m_oPrepValues[nCount];
				}
				m_oPrepValues = oInterim;
			}

			m_oPrepValues[nIndex] = oValue;
		}

		public void SetList(int nIndex)
		{
			Set(nIndex, new System.Collections.ArrayList());
		}
				
		/// <summary>
		/// SetList must have put an ArrayList at nIndex first. A missing or null slot reads as
		/// NotSet and throws.
		/// </summary>
		public void SetListItem(int nIndex, Object oValue)
		{
			Object oCurValue				= null;
			System.Collections.ArrayList oCurList = null;

			oCurValue = Get(nIndex);

			if ( GetTypeEnum(oCurValue) != enumType.List )
			{
				throw new System.Exception("Item " + nIndex.ToString() + " is not a list.");
			}

			oCurList = (System.Collections.ArrayList)oCurValue;
			oCurList.Add(oValue);
			Set(nIndex, oCurList);
		}

		public Object Get(int nIndex)
		{
			return Get(nIndex, null);
		}

		public Object Get(int nIndex, Object oDefaultIfNotFound)
		{
			// A stored null counts as not found, so the default is returned for it just as for an
			// out-of-range index.
			if (nIndex < 0 || nIndex >= m_oPrepValues.Length || m_oPrepValues[nIndex] == null)
				return oDefaultIfNotFound;
			else
				return m_oPrepValues[nIndex];
		}

		public int GetInt(int nIndex)
		{
			return GetInt(nIndex, 0);
		}
		
		public int GetInt(int nIndex, int nDefaultIfNotFound)
		{
			// These getters unbox, so the stored value must be exactly the requested type: a long
			// stored at nIndex makes GetInt throw InvalidCastException.
			return (int)Get(nIndex, nDefaultIfNotFound);
		}

		public string GetString(int nIndex)
		{
			return (string)Get(nIndex, "");
		}

		public string GetString(int nIndex, string sDefaultIfNotFound)
		{
			return (string)Get(nIndex, sDefaultIfNotFound);
		}
		
		public double GetDouble(int nIndex)
		{
			return (double)Get(nIndex, 0.0);
		}

		public double GetDouble(int nIndex, double nDefaultIfNotFound)
		{
			return (double)Get(nIndex, nDefaultIfNotFound);
		}

		public float GetFloat(int nIndex)
		{
			return (float)Get(nIndex, 0.0f);
		}

		public float GetFloat(int nIndex, float nDefaultIfNotFound)
		{
			return (float)Get(nIndex, nDefaultIfNotFound);
		}

		public long GetLong(int nIndex)
		{
			return (long)Get(nIndex, 0L);
		}
		
		public long GetLong(int nIndex, long nDefaultIfNotFound)
		{
			return (long)Get(nIndex, nDefaultIfNotFound);
		}

		public bool GetBool(int nIndex)
		{
			return (bool)Get(nIndex, false);
		}

		public bool GetBool(int nIndex, bool bDefaultIfNotFound)
		{
			return (bool)Get(nIndex, bDefaultIfNotFound);
		}

		public System.Collections.ArrayList GetList(int nIndex)
		{
			Object oItem = null;
			System.Collections.ArrayList oRetVal = null;

			oItem = Get(nIndex);

			if ( GetTypeEnum(oItem) != enumType.List )
			{
				throw new System.Exception("Item " + nIndex.ToString() + " is not a list.");
			}

			oRetVal = (System.Collections.ArrayList)oItem;

			return oRetVal;
		}

		public enumType GetTypeEnum(int nIndex)
		{
			Object oValue = null;
			
			oValue = Get(nIndex);

			return GetTypeEnum(oValue);
		}
		
		public static enumType GetTypeEnum(Object oValue)
		{
			enumType atRetVal = enumType.NotSet;
			
			if ( oValue == null )
			{
				atRetVal = enumType.NotSet;
			}
			else
			{
				atRetVal = GetTypeEnum(oValue.GetType());
			}

			return atRetVal;
		}

		/// <summary>
		/// Matches exact types only, so subclasses of ArrayList and other numeric types give
		/// NotSet.
		/// </summary>
		public static enumType GetTypeEnum(Type oType)
		{
			enumType atRetVal = enumType.NotSet;

			if ( oType == typeof(long) )
			{
				atRetVal = enumType.Long;
			}
			else if ( oType == typeof(int) )
			{
				atRetVal = enumType.Int;
			}
			else if ( oType == typeof(double) )
			{
				atRetVal = enumType.Double;
			}
			else if ( oType == typeof(string) )
			{
				atRetVal = enumType.String;
			}
			else if ( oType == typeof(bool) )
			{
				atRetVal = enumType.Bool;
			}
			else if ( oType == typeof(System.Collections.ArrayList) )
			{
				atRetVal = enumType.List;
			}
			else if ( oType == typeof(float) )
			{
				atRetVal = enumType.Float;
			}

			return atRetVal;
		}
	}
}
