using System;
using System.Collections;
namespace IxtaLia
{
	public class DSBitArray
	{
		#region Class Variables
		private int m_nMaxIndexAllocated = 0;
		private int m_nMaxIndexUsed = -1;
		private BitArray m_oBits = null;
		#endregion

		#region constructors

		public DSBitArray(int nLength)
		{
			m_nMaxIndexAllocated = DSMisc.Max(10, nLength); //10 is min size of array
			m_oBits = new BitArray(m_nMaxIndexAllocated);
		}
		#endregion

		#region methods - public

		public void Set(int nIndex, bool bValue)
		{
			if (nIndex >= m_nMaxIndexAllocated)
			{
				ReAllocate(DSMisc.Max(m_nMaxIndexAllocated * 2, nIndex + 1));
			}

			m_oBits[nIndex] = bValue;

			m_nMaxIndexUsed = DSMisc.Max(m_nMaxIndexUsed, nIndex);
		}

		public bool Get(int nIndex)
		{
			if (nIndex <= m_nMaxIndexUsed)
			{
				return m_oBits[nIndex];
			}
			else
			{
				return false; //if we have never changed it then all the bits are false
			}
		}
		
		public override string ToString()
		{
			string sReturn = "";
			for (int i = 0; i <= m_nMaxIndexUsed; i++)
			{
				if (this.Get(i))
				{
					sReturn = sReturn + "1";
				}
				else
				{
					sReturn = sReturn + "0";
				}
			}
			return sReturn;
		}


		public BitArray GetInternalBitArray() //used for serializing
		{
			return GetBitArray(m_nMaxIndexUsed + 1); //just need to use the pieces of array that we need
		}
		#endregion

		#region methods - private

		private void ReAllocate(int nNewMax) //always grow size fo the array.
		{
			m_oBits = GetBitArray(nNewMax);
			m_nMaxIndexAllocated = nNewMax;
			m_nMaxIndexUsed = DSMisc.Min(m_nMaxIndexUsed, nNewMax); // the new Max Index used is the smallest
		}

		private BitArray GetBitArray(int nNewMax)
		{
			BitArray nReturnBitArray = new BitArray(nNewMax);
			for (int i = 0; i <= m_nMaxIndexUsed; i++)
			{
				if (i < nNewMax)
				{
					nReturnBitArray[i] = m_oBits[i];
				}
			}
			return nReturnBitArray;
		}
		#endregion

		#region Utilities

		public void Insert(int nIndexToInsertAt, int nNumToInsert)
		{
			BitArray tmpBitArray = GetBitArray(m_nMaxIndexAllocated + nNumToInsert);
			for (int i = m_nMaxIndexUsed; i >= nIndexToInsertAt; i--)
			{
				tmpBitArray[i + nNumToInsert] = tmpBitArray[i];
				if ((i >= nIndexToInsertAt) && (i < (nIndexToInsertAt + nNumToInsert)))
				{
					tmpBitArray[i] = false;
				}
			}
			m_oBits = tmpBitArray;
			m_nMaxIndexAllocated = m_nMaxIndexAllocated + nNumToInsert;
			if (nIndexToInsertAt <= m_nMaxIndexUsed)
			{
				m_nMaxIndexUsed = m_nMaxIndexUsed + nNumToInsert; //we might not really need to change the max index if we remove from end of the array
			}
		}

		/// <summary>
		/// Simple way to convert Unicode or ASCII to bits.
		/// </summary>
		/// <param name="sStringToConvert">String you wish to serialize.</param>
		/// <returns>A DSBitArray with all the characters in it.</returns>
		public static DSBitArray ConvertStringToBitArray(string sStringToConvert)
		{
			DSBitArray oSerialized = new DSBitArray(sStringToConvert.Length*8);
			long nValue = 0;
			char oChar = '0';

			for (int i = 0; i < sStringToConvert.Length; i++)
			{
				oChar = sStringToConvert.ToCharArray(i, 1)[0];
				nValue = oChar;
				ConvertIntToBitArray(oSerialized, i*8, 8, nValue); // there is an 8 bit for each character.
			}
			return oSerialized;
		}

		/// <summary>
		/// Simple way to convert Unicode or ASCII to bits.
		/// </summary>
		/// <param name="oValues">Bit pattern holding string to convert back to native format.</param>
		/// <returns>String that was contained.</returns>
		public static string ConvertBitArrayToString(DSBitArray oValues)
		{
			string sReturn = "";
			long nValue = 0;
			char oChar = '0';

			for (int i = 0; i < oValues.Length; i += 8) //each character takes 8 bits.
			{
				nValue = ConvertBitArrayToInt(oValues, i, 8);
				oChar = Convert.ToChar(nValue);
				sReturn += oChar;
			}
			return sReturn;
		}



		/// <summary>
		/// Converts an Integer into a Bit Array
		/// </summary>
		/// <param name="oSerialized">The Bit Array</param>
		/// <param name="nStartPos">What position are we starting at.</param>
		/// <param name="nNumBitsToUse">Number of bits to use</param>
		/// <param name="nValue">Value to place into the bit field.</param>
		/// <return>nothing</return>
		public static void ConvertIntToBitArray(DSBitArray oSerialized, int nStartPos, long nNumBitsToUse, long nValue)
		{
			long nTemp = nValue;

			for (int i = 0; i < nNumBitsToUse; i++)
			{
				oSerialized.Set(((int)nNumBitsToUse - i - 1) + nStartPos, ((nTemp & 1) == 1));
				nTemp = nTemp >> 1;
			}
		}

		public static long ConvertBitArrayToInt(DSBitArray oSerialized, int nStartPos, long nNumBitsToUse)
		{
			long nReturn = 0;
			long nCheckValue = 0;
			for (int i = (int)nNumBitsToUse; i > 0; i--)
			{
				nCheckValue = 0;
				if (i + nStartPos - 1 >= oSerialized.Length)
				{
					nCheckValue = 0;
				}
				else if (oSerialized.Get(i + nStartPos - 1) == true)
				{
					nCheckValue = 1;
				}
				nCheckValue = nCheckValue << ((int)nNumBitsToUse - i);
				nReturn = nReturn + nCheckValue;
			}
			return nReturn;
		}

		/// <summary>
		/// How many bits are needed (Without containing leading zero's)
		/// </summary>
		/// <param name="nValue"></param>
		/// <returns>Number of bits needed to represent the value passed in.</returns>
		public static int GetNumberOfBitsUsedIn(int nValue)
		{
			return GetNumberOfBitsUsedIn((long)nValue);
		}

		/// <summary>
		/// How many bits are needed (Without containing leading zero's)
		/// </summary>
		/// <param name="nValue"></param>
		/// <returns>Number of bits needed to represent the value passed in.</returns>
		public static int GetNumberOfBitsUsedIn(double nValue)
		{
			return GetNumberOfBitsUsedIn((long)nValue);
		}

		/// <summary>
		/// How many bits are needed (Without containing leading zero's)
		/// </summary>
		/// <param name="nValue"></param>
		/// <returns>Number of bits needed to represent the value passed in.</returns>
		public static int GetNumberOfBitsUsedIn(long nValue)
		{
			long nTemp = nValue;
			int iReturn = 0;
			while (nTemp > 0)
			{
				nTemp = nTemp >> 1;
				iReturn++;
			}
			return iReturn;
		}

		#endregion

		#region Getters/Setters
		public int Length
		{
			get { return m_nMaxIndexUsed + 1; }
		}
		#endregion
	}
}
