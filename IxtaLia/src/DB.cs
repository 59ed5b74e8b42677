/*
 * Wraps one OLE DB connection to a Jet database file and runs SQL through it. OpenDB tries the Jet
 * 3.51 provider, then 4.0, and keeps the connection that worked. Each query method opens that
 * shared connection, runs, and closes it again, so it stays closed between calls. OpenDataRows
 * calls OpenDataTable, which calls OpenDataSet, and OpenRSet hands this object to DSRSet, which
 * reads through the same OpenDataSet. OpenDB or the Connection setter must come before any query.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace IxtaLia
{
	public class DB
	{
		/// <summary>
		/// Shared by every query method. After a provider test fails, it still holds the connection
		/// that did not open.
		/// </summary>
		private OleDbConnection m_oCon = null;

		public DB()
		{
		}

		/// <summary>
		/// Returns true if either provider opened the file and false if both failed, because
		/// OpenWithProvider returns false instead of throwing.
		/// </summary>
		public bool OpenDB(string sFileName)
		{
			string sProvider3 = "Provider=Microsoft.JET.OLEDB.3.51;Data Source=" + sFileName;
			string sProvider4 = "Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + sFileName;

			bool bRetVal = false;

			try
			{
				if (!OpenWithProvider(sProvider3))
				{
					if (OpenWithProvider(sProvider4))
					{
						bRetVal = true;
					}
				}
				else
				{
					bRetVal = true;
				}
			}
			catch (System.Exception e)
			{
				throw new System.Exception("IxtaLia.DB.OpenDB Failed.", e);
			}

			return bRetVal;
		}

		/// <summary>
		/// Opens and closes a test connection, which stays in m_oCon whatever the result. A true
		/// result leaves that connection closed and ready for the query methods.
		/// </summary>
		private bool OpenWithProvider(string sProvider)
		{
			string sConnectString = "";

			bool bRetVal = false;

			try
			{
				// Built through OleDbConnectionStringBuilder so that, where OleDb is not implemented
				// (Mono), this throws before an OleDbConnection exists whose finalizer would throw too.
				sConnectString = new OleDbConnectionStringBuilder(sProvider).ConnectionString;

				m_oCon = new OleDbConnection(sConnectString);
				m_oCon.Open();
				m_oCon.Close();
				bRetVal = true;
			}
			catch(System.Exception)
			{
				bRetVal = false;
			}
			return bRetVal;
		}
	
		/// <summary>
		/// Acts on the connection passed in, not on m_oCon, and disposes it. Errors are rethrown
		/// wrapped rather than returned as false.
		/// </summary>
		public bool CloseConnection(OleDbConnection oCon)
		{
			bool bRetVal = false;

			try
			{
				if (oCon.State.Equals("Open"))
				{
					oCon.Close();
				}

				oCon.Close();
				oCon.Dispose();

				bRetVal = true;
			}
			catch (System.Exception e)
			{
				throw new System.Exception("IxtaLia.DB.CloseConnection Failed.", e);
			}

			return bRetVal;
		}

		public DataSet OpenDataSet(string sSQL, string sDataSetName)
		{
			DataSet oDataSet = null;

			try
			{
				oDataSet = new DataSet();
				// Open throws if the connection is already open, so every query method closes it
				// in finally.
				m_oCon.Open();
				OleDbDataAdapter oDataAdapter = new OleDbDataAdapter(sSQL, m_oCon);
				oDataAdapter.Fill(oDataSet, sDataSetName);
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.DB.OpenDataSet Failed.", e);
			}
			finally
			{
				// Closed even when the query throws, so the next query can open the connection.
				if (m_oCon != null)
				{
					m_oCon.Close();
				}
			}

			return oDataSet;
		}

		public DataTable OpenDataTable(string sSQL, string sDataTableName)
		{
			DataSet oDataSet = null;
			DataTable oDataTable = null;

			try
			{
				oDataSet = OpenDataSet(sSQL, sDataTableName);
				// The table is looked up by the name OpenDataSet filled, so both calls must use
				// the same sDataTableName.
				oDataTable = oDataSet.Tables[sDataTableName];
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.DB.OpenDataTable Failed.", e);
			}

			return oDataTable;
		}

		public DataRowCollection OpenDataRows(string sSQL)
		{
			DataRowCollection oDataRowCollection = null;
			DataTable oDataTable = null;

			try
			{
				oDataTable = OpenDataTable(sSQL, "MyNewDataRows");
				oDataRowCollection = oDataTable.Rows;
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.DB.OpenDataRows Failed.", e);
			}

			return oDataRowCollection;
		}

		public int Execute(string sSQL)
		{
			int nRowsEffected = 0;

			try
			{
				m_oCon.Open();
				OleDbCommand oCmd = new OleDbCommand(sSQL, m_oCon);
				// ExecuteNonQuery gives the number of rows changed, or -1 for statement kinds it
				// does not count.
				nRowsEffected = oCmd.ExecuteNonQuery();
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.DB.Execute Failed.", e);
			}
			finally
			{
				// Closed even when the query throws, so the next query can open the connection.
				if (m_oCon != null)
				{
					m_oCon.Close();
				}
			}

			return nRowsEffected;
		}

		public DSRSet OpenRSet(String sSQL)
		{
			DSRSet oRSet = null;

			try
			{
				oRSet = new DSRSet();
				// A false result from DSRSet.OpenRSet becomes a null return.
				if (!oRSet.OpenRSet(sSQL, this))
					oRSet = null;
			}
			catch(System.Exception e)
			{
				throw new System.Exception("IxtaLia.DB.OpenRSet Failed.", e);
			}

			return oRSet;
		}
		
		#region Property Definitions

		/// <summary>
		/// Setting this redirects every later query, and the old connection is not closed or
		/// disposed here.
		/// </summary>
		public OleDbConnection Connection
		{
			get
			{
				return m_oCon;
			}

			set
			{
				m_oCon = value;
			}
		}
		#endregion

	}
}
