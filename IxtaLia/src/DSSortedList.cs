/*
 * A SortedList subclass whose one-argument Add stores a key's string form with a null value, and
 * whose GetByKey falls back to matching string forms when a normal key lookup throws. Serialize
 * turns each entry into three separator-terminated fields, with values encoded through DSMisc;
 * DeSerialize reads those fields back in groups of three and replaces any existing entry with the
 * same key. Clone builds a new list from the current entries in sorted order.
 */
using System;
using System.Collections;
using IxtaLia;

namespace IxtaLia
{
	/// <summary>
	/// Summary description for DSSortedList.
	/// </summary>
	[Serializable()]
	public class DSSortedList : System.Collections.SortedList
	{
		#region Private Static Fields

		/// <summary>
		/// DeSerialize splits on this text, so keys and serialized values must not contain it or
		/// the fields would shift out of their groups of three.
		/// </summary>
		private const string m_cSEP="[@SL^]";
		#endregion

		public DSSortedList() : base()
		{

		}
		/// <summary>
		/// Hides the base Add, so calls typed as DSSortedList store the key's string form with a
		/// null value; a duplicate key or a null oKey throws, and the error is wrapped.
		/// </summary>
		public new void Add(object oKey)
		{
			try
			{
				base.Add(oKey.ToString(), null);
			}
			catch(Exception ex)
			{
				throw new Exception("IxtaLia.DSSortedList.Add Failed.", ex);
			}
		}
		public object GetByKey(object oKey)
		{
			object oRet = null;
			
			try
			{
				// IndexOfKey throws when oKey cannot be compared with the stored keys; only then
				// does the linear scan below run, matching by ToString.
				try
				{
					int iIndex = IndexOfKey(oKey);
					// A -1 result skips the fallback scan, so a missing key returns null.
					if (iIndex !=-1)
						return GetByIndex(iIndex);
				}
				catch
				{
					foreach (DictionaryEntry oEnt in this)
					{
						if (oEnt.Key.ToString().Equals(oKey.ToString()))
						{
							oRet = oEnt.Value;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("IxtaLia.SortedList.GetByKey Failed.", ex);
			}
			return oRet;
		}
		public string Serialize()
		{	
			string sRet = "";
			try
			{
				foreach (DictionaryEntry oEnt in this)
				{
					// Each entry adds three fields, each followed by the separator: type name (empty
					// for a key-only entry), key, value.
					sRet  += String.Concat((oEnt.Value == null ? "" : oEnt.Value.GetType().ToString()), m_cSEP, oEnt.Key.ToString(), m_cSEP, DSMisc.Serialize(oEnt.Value), m_cSEP);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("IxtaLia.SortedList.Serialize Failed.  Object may not have a Serialize function.", ex);
			}
			return sRet;
		}
		public void DeSerialize(string sObject)
		{
			string[] sList = null;
			string sKey = null;
			object oValue= null;
			try
			{
				sList = DSMisc.Split(sObject, m_cSEP);
				if (sList.Length >0)
				{
					// Each group of three begins with the type name at i, which is not read; the
					// key is at i+1 and the encoded value at i+2.
					for (int i=0; i < sList.Length - 1; i +=3)
					{
						sKey = sList[i + 1];
						// Removing first lets a key that is already present be overwritten instead
						// of making the base Add throw.
						Remove(sKey);
						oValue = DSMisc.DeSerialize(sList[i + 2]);
						Add(sKey, oValue);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("IxtaLia.SortedList.DeSerialize Failed.  Object may not have a DeSerialize function.", ex);
			}

		}
		public DSSortedList Clone()
		{
			DSSortedList oSL= new DSSortedList();
			for (int i=0; i < Count; i++)
			{
				oSL.Add(GetKey(i), GetByIndex(i));
			}
            return oSL;
        }
	}
}
