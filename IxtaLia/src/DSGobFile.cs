using System;
using System.IO;

namespace IxtaLia
{
	/// <summary>
	/// A GOB file: DSGobTables keyed by table name. On disk it holds one DSGobTable.Serialize()
	/// record per line; the records escape their own line breaks.
	/// </summary>
	public class DSGobFile
	{
		private string m_sFileName = "";
		private DSSortedList m_oTables = new DSSortedList();

		public DSGobFile()
		{
		}

		public DSGobFile(string sFileName)
		{
			DSGobTable oTable = null;

			m_sFileName = sFileName;
			foreach (string sRecord in System.IO.File.ReadAllLines(sFileName))
			{
				oTable = new DSGobTable();
				oTable.DeSerialize(sRecord);
				AddTable(oTable);
			}
		}

		public void AddTable(DSGobTable oTable)
		{
			m_oTables.Add(oTable.TableName, oTable);
		}

		public void Save(string sFileName)
		{
			StreamWriter oWriter = new StreamWriter(sFileName);

			for (int nIndex = 0; nIndex < m_oTables.Count; nIndex++)
			{
				oWriter.WriteLine(((DSGobTable)m_oTables.GetByIndex(nIndex)).Serialize());
			}
			oWriter.Close();
		}

		/// <summary>
		/// Null when the file has no table of that name.
		/// </summary>
		public DSGobTable GetTable(string sTableName)
		{
			return (DSGobTable)m_oTables.GetByKey(sTableName);
		}

		public object FindValue(string sTableName, int nRowIndex, string sColNameToReturn)
		{
			return EmptyAsNull(GetTable(sTableName).FindValue(nRowIndex, sColNameToReturn));
		}

		public object FindValue(string sTableName, string sColNameToReturn, long nValueToFind, string sColNameToSearch, bool bThrowErrorIfNotFound)
		{
			return EmptyAsNull(GetTable(sTableName).FindValue(sColNameToSearch, nValueToFind, sColNameToReturn, bThrowErrorIfNotFound));
		}

		// An empty cell reads as DBNull; the callers test for null where a row has no value.
		private static object EmptyAsNull(object oValue)
		{
			return oValue is DBNull ? null : oValue;
		}

		public string FileName
		{
			get { return m_sFileName; }
		}

		public DSSortedList Tables
		{
			get { return m_oTables; }
		}
	}
}
