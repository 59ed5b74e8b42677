/*
 * Gives a forward cursor over the rows of one query, read through DB.OpenDataSet into a table
 * named MyRSet. OpenRSet loads the rows and sets the cursor to -1, where EOF is true, so MoveFirst
 * must come before any typed getter. MoveNext then steps forward and reports EOF. The typed
 * getters read one column of the current row and throw when the cursor is outside the rows.
 */
using System;
using System.Data;

namespace IxtaLia
{
	public class DSRSet
	{
		private DataSet m_oDataSet = null;
		private DataRowCollection m_oDataRows = null;

		private DB m_oDB = null;

		/// <summary>
		/// Row index into m_oDataRows. A value of -1, or any value at or past Count, counts as EOF.
		/// </summary>
		private int m_nCurrentRow = -1;

		public DSRSet()
		{
		}

		public void MoveFirst()
		{
			try
			{
				m_nCurrentRow = 0x00;
			}
			catch (System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.MoveFirst Failed.", e);
			}
		}

		/// <summary>
		/// Returns true once the step has passed the last row, so a loop runs while the result is
		/// false. With 2 rows, MoveFirst gives row 0, MoveNext then gives row 1 and false, and the
		/// next call gives 2 and true.
		/// </summary>
		public bool MoveNext()
		{
			bool bRetVal = false;

			try
			{
				m_nCurrentRow++;
				bRetVal = EOF();
			}
			catch (System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.MoveNext Failed.", e);
			}

			return bRetVal;
		}
		
		public bool EOF()
		{
			bool bRetVal = false;

			try
			{
				bRetVal = (m_nCurrentRow >= m_oDataRows.Count || m_nCurrentRow < 0) ? true : false;
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.EOF Failed.", e);
			}
			
			return bRetVal;
		}

		/// <summary>
		/// Reads by absolute index and ignores the cursor. An out-of-range index gives null rather
		/// than throwing.
		/// </summary>
		public DataRow GetDataRow(int nIndex)
		{
			DataRow oDataRow = null;

			try
			{
				if (nIndex < Count() && nIndex >= 0)
					oDataRow = m_oDataRows[nIndex];
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.GetDataRow Failed.", e);
			}

			return oDataRow;
		}

		public bool GetBool(String sColumn)
		{
			DataRow oDataRow = null;
			bool bRetVal = false;

			try
			{
				if (!EOF())
				{
					oDataRow = m_oDataRows[m_nCurrentRow];
					bRetVal = (bool)oDataRow[sColumn];
				}
				else
				{
					throw new System.Exception("Current location is EOF.");
				}
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.GetBool Failed.", e);
			}

			return bRetVal;
		}

		public string GetString(String sColumn)
		{
			DataRow oDataRow = null;
			string sRetVal = "";

			try
			{
				if (!EOF())
				{
					oDataRow = m_oDataRows[m_nCurrentRow];
					sRetVal = (string)oDataRow[sColumn];
				}
				else
				{
					throw new System.Exception("Current location is EOF.");
				}
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.GetString Failed.", e);
			}

			return sRetVal;
		}

		public int GetInt(String sColumn)
		{
			DataRow oDataRow = null;
			int nRetVal = 0;

			try
			{
				if (!EOF())
				{
					oDataRow = m_oDataRows[m_nCurrentRow];
					// This is an unboxing cast, so the column must hold exactly an Int32. DBNull
					// or another type throws, and the catch wraps the error.
					nRetVal = (int)oDataRow[sColumn];
				}
				else
				{
					throw new System.Exception("Current location is EOF.");
				}
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.GetInt Failed.", e);
			}

			return nRetVal;
		}

		public int Count()
		{
			try
			{
				return m_oDataRows.Count;
			}
			catch (System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.MoveFirst Failed.", e);
			}
		}

		public bool OpenRSet(string sSQL, DB oDB)
		{
			DataTable oDataTable = null;

			try
			{
				DB = oDB;
				m_oDataSet = oDB.OpenDataSet(sSQL, "MyRSet");
				oDataTable = m_oDataSet.Tables["MyRSet"];
				m_oDataRows = oDataTable.Rows;
				m_nCurrentRow = -1;
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.MoveFirst Failed.", e);
			}

			return true;
		}

		public bool OpenRSet(String sSQL)
		{
			bool bRetVal = false;

			try
			{
				// Uses the DB set by an earlier OpenRSet(sSQL, oDB) call or through the DB
				// property, and returns false when there is none.
				if (DB == null)
				{
					return false;
				}

				bRetVal = OpenRSet(sSQL, m_oDB);
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.RSet.MoveFirst Failed.", e);
			}

			return bRetVal;
		}

		#region Property Definitions

		public object DB
		{
			get
			{
				return m_oDB;
			}

			set
			{
				// Any non-null object that is not a DB throws InvalidCastException here.
				m_oDB = (DB)value;
			}
		}

		#endregion
	}
}
