/*
 * Holds one named table of a Gob file: a DataTable of typed columns, an optional embedded file
 * stream, and drawing, border and sound settings, and turns all of it into one delimited text
 * record and back. Writes go through AddColumn or SetData, which change the DataTable and then
 * rebuild a two-dimensional object array copy of it. GetData and the row-index FindValue read that
 * copy, while the column-search FindValue reads the DataTable itself. Serialize joins the fields
 * with a separator marker, escaping line breaks and NUL in the leading text fields. DeSerialize
 * splits the record back into fields and fills in defaults for fields that shorter, older records
 * lack.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;

namespace IxtaLia
{
	public class DSGobTable
	{

		private const string m_cVERSION_1 = "DSGobTable v1.0";
		private const string m_cVERSION_2 = "DSGobTable v2.0";
		/// <summary>
		/// Serialize writes this after every field and DeSerialize splits on it, so field text must
		/// not contain it.
		/// </summary>
		private const string m_cSEP = "[*GTSep*]";
		/// <summary>
		/// These markers stand in for LF, CR and NUL inside escaped fields; see EscapeString.
		/// </summary>
		private const string m_cLF_REPLACEMENT = "[*BkslN*]";
		private const string m_cCR_REPLACEMENT = "[*BkslR*]";
		private const string m_cNULL_REPLACEMENT = "[*Bksl0*]";

		/// <summary>
		/// Counts FindValue calls on this table. It is raised at the start of each call, including
		/// calls that then throw.
		/// </summary>
		public long nCount = 0;
		/// <summary>
		/// Holds the elapsed seconds of the most recent FindValue call that returned a value. Each
		/// such call overwrites it.
		/// </summary>
		public double nTotalFindTime = 0;
		
		/// <summary>
		/// Row-major copy of m_oDataTable, indexed [row, column] and rebuilt by
		/// CreateObjAryFromDataTable. It is not refreshed when the table is edited directly through
		/// the DataTable property getter.
		/// </summary>
		object[,] m_oData = null;
		DataTable m_oDataTable = new DataTable();
		/// <summary>
		/// Null means the table carries no file. IsFile reports this, and DeSerialize uses it to
		/// choose a table type for older records.
		/// </summary>
		MemoryStream m_oFile = null;
		string m_sOriginalFileName = "";
		string m_sFolderName = "";
		enumTableType m_nTableType = enumTableType.Graphic;


		long m_nRealPic_Left = 0;
		long m_nRealPic_Top = 0;
		long m_nRealPic_Right = 0;
		long m_nRealPic_Bottom = 0;

		/// <summary>
		/// Eight border graphic keys. Serialize writes indices 0 to 7, and DeSerialize reads them
		/// from record fields 9 to 16.
		/// </summary>
		string[] m_saBorderGraphicKey = new string[8];
		string m_sBorderFill_GraphicKey = "";
		enumBorderFillType m_nBorderFill_Type = enumBorderFillType.None;
		int m_nBorderFill_Color = Color.White.ToArgb();
		bool m_bBorderFill_Stretch = false;
		long m_nBorderFillDiffPoint_Left = 0;
		long m_nBorderFillDiffPoint_Top = 0;
		long m_nBorderFillDiffPoint_Right = 0;
		long m_nBorderFillDiffPoint_Bottom = 0;
		/// <summary>
		/// Colours are ARGB integers, written and read as plain decimal numbers; the defaults are a
		/// white fill and a blue alpha colour.
		/// </summary>
		int m_nAlphaColor = Color.Blue.ToArgb();
		/// <summary>
		/// -1 is the default, and DeSerialize also sets it when a record has too few fields to
		/// carry this value.
		/// </summary>
		long m_nMaxSoundInstances = -1;
		double m_nSecondsBetweenPlays = 0;

		public DSGobTable()
		{
		}

		

		public void AddFile( MemoryStream oFile )
		{
			m_oFile = oFile;
		}

		/// <summary>
		/// Adds a string-typed column; the empty string only supplies the string type.
		/// </summary>
		public void AddColumn( string sColName )
		{
			string s = "";
			AddColumn( sColName, s.GetType() );
		}

		/// <summary>
		/// Appends a typed column and rebuilds the object array, so existing rows show DBNull.Value
		/// in the new column. A duplicate name makes Columns.Add throw.
		/// </summary>
		public void AddColumn( string sColName, Type oColType )
		{
			DataColumn dataCol = null;

			dataCol = new DataColumn();
			dataCol.DataType = oColType;
			dataCol.ColumnName = sColName;

			m_oDataTable.Columns.Add( dataCol );

			this.CreateObjAryFromDataTable();
		}

		public int GetColumnIndex( string sColName )
		{
			return m_oDataTable.Columns.IndexOf( sColName );
		}

		/// <summary>
		/// Resolves the name to an index and writes through the index overload. An unknown name
		/// throws before any row is added.
		/// </summary>
		public void SetData( string sColName, long nRowIndex, object oData )
		{
			long nColIndex = -1;

			nColIndex = this.GetColumnIndex( sColName );
			if (nColIndex == -1)
			{
				throw new Exception( "Column <" + sColName + "> does not exist in this table." );
			}

			this.SetData( nColIndex, nRowIndex, oData );
		}

		/// <summary>
		/// Writes one cell and grows the table with empty rows as needed. Example: with 2 rows and
		/// nRowIndex 4, the loop adds rows 2, 3 and 4 and leaves row pointing at the last one
		/// added, so the value lands in row 4. Each call rebuilds the whole object array, so
		/// filling n cells makes n full copies of the table.
		/// </summary>
		public void SetData(long nColIndex, long nRowIndex, object oData )
		{
			DataRow row = null;

			if ( nColIndex > m_oDataTable.Columns.Count || 
				nColIndex < 0 )
			{
				throw new Exception( "Column <" + nColIndex.ToString() + "> does not exist." );
			}

			if (nRowIndex >= m_oDataTable.Rows.Count ) 
			{
				while (nRowIndex >= m_oDataTable.Rows.Count ) 
				{
					row = m_oDataTable.NewRow();
					m_oDataTable.Rows.Add( row );
				}
			}
			else
			{
				row = m_oDataTable.Rows[(int)nRowIndex];
			}

			row[(int)nColIndex] = oData;

			// Refreshes the cached array so that GetData sees the new value.
			CreateObjAryFromDataTable();

		}


		public object GetData( string sColName, long nRowIndex )
		{
			long nColIndex = -1;

			nColIndex = this.GetColumnIndex( sColName );
			if (nColIndex == -1)
			{
				throw new Exception( "Column <" + sColName + "> does not exist in this table." );
			}

			return this.GetData( nColIndex, nRowIndex );
		}

		/// <summary>
		/// Reads from the cached object array, not the DataTable, so it reflects the table as of
		/// the last rebuild.
		/// </summary>
		public object GetData( long nColIndex, long nRowIndex )
		{
			object oData = null;

			if (nColIndex < 0 || nColIndex > m_oDataTable.Columns.Count )
			{
				throw new Exception( "Column <" + nColIndex.ToString() + "> does not exist." );
			}

			if (nRowIndex < 0 || nRowIndex > m_oDataTable.Rows.Count )
			{
				throw new Exception( "Row <" + nRowIndex.ToString() + "> does not exist." );
			}

			oData = m_oData[(int)nRowIndex, (int)nColIndex];
			return oData;
		}

		/// <summary>
		/// Passes true for bThrowErrorIfNotFound, so a missing row throws.
		/// </summary>
		public object FindValue( string sColNameToSearch, object oValueToFind, string sColNameToReturn )
		{
			return this.FindValue( sColNameToSearch, oValueToFind, sColNameToReturn, true );
		}



		/// <summary>
		/// Finds the first row whose sColNameToSearch value matches oValueToFind and returns that
		/// row's sColNameToReturn value. It returns null when no row matches and throwing is off. A
		/// missing column throws whatever the flag says, and the return column is checked only
		/// after a row is found.
		/// </summary>
		public object FindValue( string sColNameToSearch, object oValueToFind, string sColNameToReturn, bool bThrowErrorIfNotFound )
		{
			nCount++;
			
			DateTime oStart = DateTime.Now;

			DataRow row = null;
			object oTemp = null;
			object oData = null;
			int nToReturnColIndex = -1;
			int nSearchColIndex = -1;

			nSearchColIndex = this.GetColumnIndex( sColNameToSearch );
			if (nSearchColIndex == -1)
			{
				throw new Exception( "Unable to find column <" + sColNameToSearch + "> in table <" + this.TableName + "> in Gob file." );
			}

			// A unique column becomes the table's primary key so that Rows.Find can look the value
			// up. This replaces any previous key and stays on the table after the call.
			if (m_oDataTable.Columns[sColNameToSearch].Unique)
			{
				m_oDataTable.PrimaryKey = new DataColumn[1] {m_oDataTable.Columns[sColNameToSearch]};
				row = m_oDataTable.Rows.Find(oValueToFind);
			}
			else
			{
				// Otherwise the rows are scanned in order and compared by ToString, so 5 and "5"
				// match, and the first match wins among duplicates.
				row = null;
				for (int i = 0; i < m_oDataTable.Rows.Count; i++)
				{
					oTemp = this.GetData(nSearchColIndex, i);
					if (oTemp.ToString() == oValueToFind.ToString()) 
					{
						row = m_oDataTable.Rows[i];
						break;
					}
				}
			}

			// Returning early here leaves nTotalFindTime unchanged.
			if (row == null) 
			{
				if (bThrowErrorIfNotFound == false)
				{
					return null;
				}
				throw new Exception("Unable to find a row in in table <" + this.TableName + "> with the primary key of value <" + oValueToFind.ToString() + "> specified in the Gob file.");
			}

			nToReturnColIndex = this.GetColumnIndex( sColNameToReturn );
			if (nToReturnColIndex == -1)
			{
				throw new Exception( "Unable to find column <" + sColNameToReturn + "> in table <" + this.TableName + "> in Gob file." );
			}

			oData = row[nToReturnColIndex];

			DateTime oEnd = DateTime.Now;
			TimeSpan tsDiff = oEnd - oStart;
			this.nTotalFindTime = tsDiff.TotalSeconds;

			return oData;
		}

		public object FindValue( int nRowIndex, string sColNameToReturn )
		{
			return this.FindValue( nRowIndex, sColNameToReturn, true );
		}

		/// <summary>
		/// Returns the cell straight from the object array and never consults
		/// bThrowErrorIfNotFound. A row outside the array makes the array access throw
		/// IndexOutOfRangeException.
		/// </summary>
		public object FindValue( int nRowIndex, string sColNameToReturn, bool bThrowErrorIfNotFound )
		{
			nCount++;
			
			DateTime oStart = DateTime.Now;

			object oData = null;
			int nToReturnColIndex = -1;

			nToReturnColIndex = this.GetColumnIndex( sColNameToReturn );
			if (nToReturnColIndex == -1)
			{
				throw new Exception( "Unable to find column <" + sColNameToReturn + "> in table <" + this.TableName + "> in Gob file." );
			}

			oData = m_oData[nRowIndex, nToReturnColIndex];
			
			DateTime oEnd = DateTime.Now;
			TimeSpan tsDiff = oEnd - oStart;
			this.nTotalFindTime = tsDiff.TotalSeconds;

			return oData;
		}



		/// <summary>
		/// Replaces CR, LF and NUL with their marker strings, so the result contains none of these
		/// characters; UnEscapeString maps the markers back.
		/// </summary>
		public string EscapeString( string sRecord )
		{
			string sEscaped = sRecord;

			sEscaped = sEscaped.Replace("\r", m_cCR_REPLACEMENT);
			sEscaped = sEscaped.Replace("\n", m_cLF_REPLACEMENT);
			sEscaped = sEscaped.Replace("\0", m_cNULL_REPLACEMENT);

			return sEscaped;
		}


		public string UnEscapeString( string sRecord )
		{
			string sEscaped = sRecord;

			sEscaped = sEscaped.Replace(m_cCR_REPLACEMENT, "\r");
			sEscaped = sEscaped.Replace(m_cLF_REPLACEMENT, "\n");
			sEscaped = sEscaped.Replace(m_cNULL_REPLACEMENT, "\0");

			return sEscaped;
		}

		/// <summary>
		/// Builds one record of 28 fields, each followed by m_cSEP: table, original file name,
		/// file, folder name, table type, four picture bounds, eight border keys, fill key, fill
		/// colour, four fill offsets, fill type, alpha colour, max sound instances, seconds between
		/// plays and the stretch flag. It also changes this object. Border and DataTable types lose
		/// their file, and every type but DataTable has its rows cleared, with columns kept, before
		/// writing.
		/// </summary>
		public string Serialize()
		{
			string sResult = "";

			//If this is a related file table, then 
			//remove the data and the file
			//to save memory
			if (this.TableType == enumTableType.Border || this.TableType == enumTableType.DataTable)
			{
				this.m_oFile = null;
			}
			if (this.TableType != enumTableType.DataTable) 
			{
				this.m_oDataTable.Clear();
			}

			sResult = EscapeString(DSMisc.Serialize( m_oDataTable )) + m_cSEP + 
				EscapeString(this.m_sOriginalFileName) + m_cSEP + 
				EscapeString(DSMisc.Serialize(m_oFile)) + m_cSEP + 
				EscapeString(this.m_sFolderName) + m_cSEP + 
				Convert.ToInt64(this.m_nTableType).ToString() + m_cSEP + 
				this.m_nRealPic_Left.ToString() + m_cSEP + 
				this.m_nRealPic_Top.ToString() + m_cSEP + 
				this.m_nRealPic_Right.ToString() + m_cSEP + 
				this.m_nRealPic_Bottom.ToString() + m_cSEP;
			
			// The border keys and every field after them are written unescaped.
			for (int i = 0; i <= 7; i++)
			{
				sResult += this.m_saBorderGraphicKey[i] + m_cSEP;
			}
			sResult += this.m_sBorderFill_GraphicKey + m_cSEP +
				this.m_nBorderFill_Color.ToString() + m_cSEP + 
				this.m_nBorderFillDiffPoint_Left.ToString() + m_cSEP + 
				this.m_nBorderFillDiffPoint_Top.ToString() + m_cSEP + 
				this.m_nBorderFillDiffPoint_Right.ToString() + m_cSEP + 
				this.m_nBorderFillDiffPoint_Bottom.ToString() + m_cSEP + 
				Convert.ToInt32(this.m_nBorderFill_Type).ToString() + m_cSEP + 
				this.m_nAlphaColor.ToString() + m_cSEP + 
				this.m_nMaxSoundInstances.ToString() + m_cSEP + 
				this.m_nSecondsBetweenPlays.ToString() + m_cSEP + 
				this.m_bBorderFill_Stretch.ToString() + m_cSEP;

			return sResult;
		}


		/// <summary>
		/// Rebuilds every field by position from a Serialize record and always returns an empty
		/// string. The first three fields are read from any record. More than 5 parts marks a newer
		/// record, while a shorter one gets a table type based on whether a file was present. The
		/// last three fields are read only when the split yields at least two more parts than the
		/// index; index 25, for example, needs 27 parts. Otherwise defaults are restored.
		/// </summary>
		public string DeSerialize(string sRecord)
		{
			string[] saRecord = null;

			saRecord = DSMisc.Split( sRecord, m_cSEP );
			m_oDataTable = (DataTable)DSMisc.DeSerialize( this.UnEscapeString(saRecord[0]) );

			m_sOriginalFileName = this.UnEscapeString( saRecord[1] );
			
			m_oFile = (MemoryStream)DSMisc.DeSerialize( this.UnEscapeString(saRecord[2]) );
			// Rebuilds the cache right after the table is replaced, so that GetData reads the
			// loaded rows.
			this.CreateObjAryFromDataTable();
			//Reset position in memory stream
			if (m_oFile != null) 
			{
				// Rewinds the stream so that readers start at its first byte.
				m_oFile.Seek(0, System.IO.SeekOrigin.Begin);
			}

			//Make sure we are not loading a v1.0 file here
			if (saRecord.Length > 5)
			{
				m_sFolderName = this.UnEscapeString( saRecord[3] );
				m_nTableType = (enumTableType)Convert.ToInt64( this.UnEscapeString( saRecord[4] ) );

				// These fields were written unescaped, so they are read as they stand. Convert
				// throws FormatException on a non-numeric field.
				m_nRealPic_Left = Convert.ToInt64( saRecord[5] );
				m_nRealPic_Top = Convert.ToInt64( saRecord[6] );
				m_nRealPic_Right = Convert.ToInt64( saRecord[7] );
				m_nRealPic_Bottom = Convert.ToInt64( saRecord[8] );
				for (int i = 0; i < 8; i++)
				{
					m_saBorderGraphicKey[i] = saRecord[9 + i];
				}
				
				m_sBorderFill_GraphicKey = saRecord[17];
				m_nBorderFill_Color = Convert.ToInt32( saRecord[18] );
				m_nBorderFillDiffPoint_Left = Convert.ToInt64( saRecord[19] );
				m_nBorderFillDiffPoint_Top = Convert.ToInt64( saRecord[20] );
				m_nBorderFillDiffPoint_Right = Convert.ToInt64( saRecord[21] );
				m_nBorderFillDiffPoint_Bottom = Convert.ToInt64( saRecord[22] );
				m_nBorderFill_Type = (enumBorderFillType)Convert.ToInt64( saRecord[23] );
				m_nAlphaColor = Convert.ToInt32( saRecord[24] );
			}
			else
			{
				// Older records have no type field: no file means a data-only table, and a file
				// means Other.
				if (this.m_oFile == null) 
				{
					m_nTableType = enumTableType.DataTable;
				}
				else
				{
					m_nTableType = enumTableType.Other;
				}
			}

			if (saRecord.Length > 26)
			{
				m_nMaxSoundInstances = Convert.ToInt64( saRecord[25] );
			}
			else
			{
				m_nMaxSoundInstances = -1;
			}

			if (saRecord.Length > 27)
			{
				m_nSecondsBetweenPlays = Convert.ToDouble( saRecord[26] );
			}
			else
			{
				m_nSecondsBetweenPlays = 0;
			}

			if (saRecord.Length > 28)
			{
				m_bBorderFill_Stretch = Convert.ToBoolean( saRecord[27] );
			}
			else
			{
				m_bBorderFill_Stretch = false;
			}
			
			return "";
		}

		/// <summary>
		/// Copies every cell of m_oDataTable into a fresh array sized rows by columns; an empty
		/// table gives a zero-length array. It is called after each change made through this class,
		/// which keeps the array and the table in step.
		/// </summary>
		private void CreateObjAryFromDataTable()
		{
			m_oData = new object[m_oDataTable.Rows.Count, m_oDataTable.Columns.Count];
			
			for (int i = 0; i < m_oDataTable.Rows.Count; i++) 
			{
				for (int j = 0; j < m_oDataTable.Columns.Count; j++) 
				{
					m_oData[i, j] = m_oDataTable.Rows[i][j];
				}
			}
		}

		public string TableName
		{
			get
			{
				return m_oDataTable.TableName;
			}
			set
			{
				m_oDataTable.TableName = value;
			}
		}

		public DataTable DataTable
		{
			get 
			{
				return m_oDataTable;
			}
			// Replacing the table rebuilds the object array. Edits made to the returned table do
			// not rebuild it until another call does.
			set
			{
				m_oDataTable = value;
				this.CreateObjAryFromDataTable();
			}
		}

		public MemoryStream File
		{
			get
			{
				return m_oFile;
			}
		}
		
		/// <summary>
		/// True whenever a file stream is held. Serialize drops the stream for Border and DataTable
		/// types, so after it they report false.
		/// </summary>
		public bool IsFile
		{
			get
			{
				return (m_oFile != null);
			}
		}

		public string OriginalFileName
		{
			get
			{
				return m_sOriginalFileName;
			}
			set
			{
				m_sOriginalFileName = value;
			}
		}

		/// <summary>
		/// Counts DataTable rows, which can differ from the object array rows after direct
		/// DataTable edits.
		/// </summary>
		public int RowCount
		{
			get
			{
				return m_oDataTable.Rows.Count;
			}
		}

		public string FolderName
		{
			get
			{
				return m_sFolderName;
			}
			set
			{
				m_sFolderName = value;
			}
		}

		public enumTableType TableType
		{
			get
			{
				return m_nTableType;
			}
			set
			{
				m_nTableType = value;
			}
		}

		public long RealPic_Left 
		{
			get
			{
				return m_nRealPic_Left;
			}
			set
			{
				m_nRealPic_Left = value;
			}
		}

		public long RealPic_Top 
		{
			get
			{
				return m_nRealPic_Top;
			}
			set
			{
				m_nRealPic_Top = value;
			}
		}

		public long RealPic_Right 
		{
			get
			{
				return m_nRealPic_Right;
			}
			set
			{
				m_nRealPic_Right = value;
			}
		}

		public long RealPic_Bottom 
		{
			get
			{
				return m_nRealPic_Bottom;
			}
			set
			{
				m_nRealPic_Bottom = value;
			}
		}

		public int AlphaColor 
		{
			get
			{
				return m_nAlphaColor;
			}
			set
			{
				m_nAlphaColor = value;
			}
		}

		/// <summary>
		/// Returns the live array, not a copy. A replacement array needs at least 8 elements
		/// because Serialize reads indices 0 to 7.
		/// </summary>
		public string[] BorderGraphicKey 
		{
			get
			{
				return m_saBorderGraphicKey;
			}
			set
			{
				m_saBorderGraphicKey = value;
			}
		}

		public enumBorderFillType BorderFillType 
		{
			get
			{
				return m_nBorderFill_Type;
			}
			set
			{
				m_nBorderFill_Type = value;
			}
		}

		public String BorderFillGraphicKey 
		{
			get
			{
				return m_sBorderFill_GraphicKey;
			}
			set
			{
				m_sBorderFill_GraphicKey = value;
			}
		}

		public int BorderFillColor 
		{
			get
			{
				return m_nBorderFill_Color;
			}
			set
			{
				m_nBorderFill_Color = value;
			}
		}

		/// <summary>
		/// Set to false after loading a record of 28 or fewer parts.
		/// </summary>
		public bool BorderFillStretch
		{
			get
			{
				return m_bBorderFill_Stretch;
			}
			set
			{
				m_bBorderFill_Stretch = value;
			}
		}

		public long BorderFillDiffPoint_Left 
		{
			get
			{
				return m_nBorderFillDiffPoint_Left;
			}
			set
			{
				m_nBorderFillDiffPoint_Left = value;
			}
		}

		public long BorderFillDiffPoint_Top 
		{
			get
			{
				return m_nBorderFillDiffPoint_Top;
			}
			set
			{
				m_nBorderFillDiffPoint_Top = value;
			}
		}

		public long BorderFillDiffPoint_Right 
		{
			get
			{
				return m_nBorderFillDiffPoint_Right;
			}
			set
			{
				m_nBorderFillDiffPoint_Right = value;
			}
		}

		public long BorderFillDiffPoint_Bottom 
		{
			get
			{
				return m_nBorderFillDiffPoint_Bottom;
			}
			set
			{
				m_nBorderFillDiffPoint_Bottom = value;
			}
		}

		/// <summary>
		/// Set to -1 after loading a record of 26 or fewer parts.
		/// </summary>
		public long MaxSoundInstances
		{
			get
			{
				return m_nMaxSoundInstances;
			}
			set
			{
				m_nMaxSoundInstances = value;
			}
		}

		/// <summary>
		/// Set to 0 after loading a record of 27 or fewer parts.
		/// </summary>
		public double SecondsBetweenPlays
		{
			get
			{
				return m_nSecondsBetweenPlays;
			}
			set
			{
				m_nSecondsBetweenPlays = value;
			}
		}

	}
}
