using System;
using System.IO;
using System.Windows.Forms;




namespace IxtaLia
{
	/// <summary>Handles the reading and saving of the ini file.
	/// </summary>
	public class DSINIFile
	{
		/// <summary>
		/// The first line of a file must equal one of these two headers exactly, or OpenINIFile
		/// throws. Saving always writes the v1.1 header.
		/// </summary>
		private const string	m_cVERSION_10 = "IxtaLia INI v1.0";
		private const string	m_cVERSION_11 = "IxtaLia INI v1.1";

		/// <summary>
		/// Root cluster. Each entry maps a key either to a string or to a DSSortedList of named
		/// sub-clusters, and reading and saving rely on those two shapes only.
		/// </summary>
		private DSSortedList	m_oValues = new DSSortedList();
		private string			m_sFileName = "";
		
		
		
		/// <summary>Constructor.
		/// </summary>
		public DSINIFile()
		{
		}




		/// <summary>Gets whether the string is defined.
		/// </summary>
		/// <returns>Returns true if the key is defined.</returns>
		public bool IsKeyDefined( string sKey )
		{	
			bool	bRetVal = false;

			bRetVal = IsKeyDefined( m_oValues, sKey );

			return bRetVal;
		}







		/// <summary>Gets whether the string is defined.
		/// </summary>
		/// <returns>Returns true if the key is defined in the cluster.</returns>
		public bool IsKeyDefined( DSSortedList oCluster, string sKey )
		{	
			bool	bRetVal = false;

			bRetVal = oCluster.ContainsKey( sKey );

			return bRetVal;
		}








		/// <summary>Adds the key.
		/// </summary>
		public void AddKey( string sKey, string sValue )
		{
			AddKey( m_oValues, sKey, sValue );
		}







		/// <summary>Adds the key.
		/// </summary>
		public void AddKey( DSSortedList oStartingCluster, string sKey, string sValue )
		{
			// Removing first leaves the key holding only sValue, even if it held a value or a
			// cluster before.
			if ( IsKeyDefined( oStartingCluster, sKey ) )
			{
				RemoveKey( oStartingCluster, sKey );
			}

			oStartingCluster.Add( sKey, sValue );
		}








		/// <summary>Adds a cluster.
		/// </summary>
		/// <returns>Returns the new cluster</returns>
		public DSSortedList AddCluster( string sClusterKey )
		{
			return	AddCluster( m_oValues, sClusterKey );
		}




		
		
		
		/// <summary>Adds a cluster.
		/// </summary>
		/// <returns>Returns the new cluster</returns>
		public DSSortedList AddCluster( DSSortedList oStartingCluster, string sClusterKey )
		{
			DSSortedList	oRetVal = new DSSortedList();

			// Save treats every non-string entry as a list of named clusters. Each entry added to
			// the returned list must itself be a DSSortedList, or SaveINIFile fails on the cast.
			oStartingCluster.Add( sClusterKey, oRetVal );

			return oRetVal;
		}

	





		/// <summary>Removes the key.
		/// </summary>
		public void RemoveKey( string sKey )
		{
			RemoveKey( m_oValues, sKey );
		}





		/// <summary>Removes the key.
		/// </summary>
		public void RemoveKey( DSSortedList oStartingCluster, string sKey )
		{
			if ( IsKeyDefined( oStartingCluster, sKey ) )
			{
				oStartingCluster.Remove( sKey );
			}
		}



		
		
		
		/// <summary>Gets the value representing the key.
		/// </summary>
		/// <returns>Returns the string, or "" if no key is defined</returns>
		public string	GetValueForKey( string sKey )
		{
			string	sRetVal = "";

			sRetVal = GetValueForKey( sKey, "" );

			return sRetVal;
		}





		/// <summary>Gets the value representing the key.
		/// </summary>
		/// <returns>Returns the string, or "" if no key is defined</returns>
		public string	GetValueForKey( string sKey, string sValueIfKeyNotFound )
		{
			string	sRetVal = "";

			if ( IsKeyDefined( sKey ) )
			{
				// The cast throws if the key holds a cluster rather than a string.
				sRetVal = (string)m_oValues.GetByKey( sKey );
			}
			else
			{
				sRetVal = sValueIfKeyNotFound;
			}

			return sRetVal;
		}





		/// <summary>Gets the value representing the key.
		/// </summary>
		/// <returns>Returns the string, or "" if no key is defined</returns>
		public string	GetValueForKey( DSSortedList oStartingCluster, string sKey )
		{
			string	sRetVal = "";

			sRetVal = GetValueForKey( oStartingCluster, sKey, "" );

			return sRetVal;
		}




		/// <summary>Gets the value representing the key.
		/// </summary>
		/// <returns>Returns the string, or "" if no key is defined</returns>
		public string	GetValueForKey( DSSortedList oStartingCluster, string sKey, string sValueIfKeyNotFound )
		{
			string	sRetVal = "";

			if ( IsKeyDefined( oStartingCluster, sKey ) )
			{
				sRetVal = (string)oStartingCluster.GetByKey( sKey );
			}
			else
			{
				sRetVal = sValueIfKeyNotFound;
			}

			return sRetVal;
		}







		/// <summary>Gets a cluster representing the key.
		/// </summary>
		/// <returns>Returns the cluster</returns>
		public DSSortedList	GetClusterForKey( string sClusterGroup, string sClusterKey )
		{
			DSSortedList	oClusterGroup = null;
			DSSortedList	oClusterWithKey = null;

			// The lookup goes two levels deep, matching the key -> {name -> cluster} shape the
			// reader builds. A missing group throws, while a missing key inside it returns null.
			oClusterGroup = GetClusterForKey( m_oValues, sClusterGroup );

			if ( oClusterGroup != null )
			{
				oClusterWithKey = GetClusterForKey( oClusterGroup, sClusterKey );
			}
			else
			{
				throw new Exception( "No cluster found for key <" + sClusterKey + ">." );
			}

			return oClusterWithKey;
		}




		/// <summary>Gets a cluster representing the key.
		/// </summary>
		/// <returns>Returns the cluster</returns>
		public DSSortedList	GetClusterForKey( string sClusterKey )
		{
			Object			oThing = null;
			DSSortedList	oRetVal = null;

			if ( IsKeyDefined( m_oValues, sClusterKey ) )
			{
				oThing = m_oValues.GetByKey( sClusterKey );

				// Anything other than a string is taken to be a cluster. An absent key returns
				// null rather than throwing.
				if ( oThing.GetType().ToString() != "System.String" )
				{
					oRetVal = (DSSortedList)oThing;
				}
				else
				{
					throw new Exception( "Key <" + sClusterKey + "> returned an object of type <" +
											oThing.GetType().ToString() + "> not a cluster type." );
				}
			}

			return oRetVal;
		}




		/// <summary>Gets a cluster representing the key.
		/// </summary>
		/// <returns>Returns the cluster</returns>
		public DSSortedList	GetClusterForKey( DSSortedList oStartingCluster, string sClusterKey )
		{
			Object			oThing = null;
			DSSortedList	oRetVal = null;

			if ( IsKeyDefined( oStartingCluster, sClusterKey ) )
			{
				oThing = oStartingCluster.GetByKey( sClusterKey );

				if ( oThing.GetType().ToString() != "System.String" )
				{
					oRetVal = (DSSortedList)oThing;
				}
				else
				{
					throw new Exception( "Key <" + sClusterKey + "> returned an object of type <" +
						oThing.GetType().ToString() + "> not a cluster type." );
				}
			}

			return oRetVal;
		}







		/// <summary>Opens the ini file and reads it.
		/// </summary>
		public void OpenINIFile( string sFileName )
		{
			this.OpenINIFile( sFileName, true );
		}






		/// <summary>Opens the ini file and reads it.
		/// </summary>
		public void OpenINIFile( string sFileName, bool bCreateFileIfNotFound )
		{
			StreamReader	fileStream = null;
			String sLine;
			
			try
			{
				m_sFileName = sFileName;

				// Values are cleared before the file is opened. A missing file therefore leaves an
				// empty set with the name kept, and a later SaveINIFile() creates the file.
				m_oValues.Clear();

				fileStream = new StreamReader( sFileName );
			
				sLine = fileStream.ReadLine();

				// An empty file gives a null first line, which throws here with an exception the
				// handler below does not catch.
				if ( sLine.Equals( m_cVERSION_10 ) )
				{
					ReadINIFile_v10( fileStream );
				}
				else if ( sLine.Equals( m_cVERSION_11 ) )
				{
					ReadINIFile_v11( fileStream );
				}
				else
				{
					throw new Exception( "File is not a ini file" );
				}

				fileStream.Close();
			}

			catch ( FileNotFoundException exc )
			{
				// Only a missing file is tolerated. Other errors, such as a missing directory or a
				// bad header, always propagate.
				if ( ! bCreateFileIfNotFound )
				{
					throw new FileNotFoundException( "Unable to find INI file <" + m_sFileName + ">", exc );
				}
			}
		}





		/// <summary>Reads the text of the ini file.
		/// </summary>
		private void ReadINIFile_v10( StreamReader oStream )
		{
			string	sLine = "";
			string[]	stValues = null;

			// Version 1.0 is flat: each line is key,value, with no comments, clusters, trimming or
			// unescaping.
			sLine = oStream.ReadLine();

			while ( sLine != null )
			{
				stValues = DSMisc.Split( sLine, "," );

				m_oValues.Add( stValues[0], stValues[1] );

				sLine = oStream.ReadLine();
			};

			oStream.Close();
		}
	



		
	
	
		/// <summary>Reads the text of the ini file using the version 1.1 algorythm..
		/// </summary>
		private void ReadINIFile_v11( StreamReader oStream )
		{
			// This is the top-level read. bInCluster false means blank lines are skipped instead
			// of ending the read, and the whole file becomes the new root.
			m_oValues = LoadClusterRecursively( oStream, null, false );
		}




		/// <summary>Reads a cluster.
		/// </summary>
		public DSSortedList LoadClusterRecursively( StreamReader oStream, DSSortedList oStartingCluster, bool bInCluster )
		{
			DSSortedList	oCluster = new DSSortedList();
			DSSortedList	oClusterLoaded = null;
			DSSortedList	oClusterValueExists = null;

			int		nIndex = -1;

			string 	sLine = "";
			string 	sClusterName = "";
			string	sFormattedKey = "";
			string[]	stValues = null;


			if ( oStartingCluster != null )
			{
				oCluster = oStartingCluster;
			}
			
			sLine = oStream.ReadLine();

			
			
			while ( sLine != null )
			{
				stValues = DSMisc.Split( sLine, "," );
			
				// Lines starting with // are comments, such as the one SaveINIFile writes under
				// the header.
				if ( sLine.Length > 1 && sLine.Substring( 0, 2 ) == "//" )
				{
					//Just ignore the comment line
				}
				else if ( sLine.Length > 0 && stValues.Length >= 2 )
				{
					// A value wrapped in brackets, as in Ship,[Alpha], opens a cluster. The
					// opening bracket is checked after trimming but the closing one is not, so
					// spaces after ] make the line a plain value.
					if ( this.FormatKey( stValues[1] ).Length > 0 && this.FormatKey( stValues[1] ).Substring( 0, 1 ) == "[" &&
						stValues[1].Substring( stValues[1].Length - 1, 1 ) == "]" )
					{
						// Several headers with the same key collect under that key as one list of
						// named clusters. For example, Ship,[Alpha] and Ship,[Beta] give Ship ->
						// {Alpha, Beta}.
						nIndex = oCluster.IndexOfKey( FormatKey( UnEscape( stValues[0] ) ) );

						//Check if there is already a cluster with that name
						if ( nIndex == -1 )
						{
							//Nope, just create one
							oClusterValueExists = new DSSortedList();
						}
						else
						{
							//Yep, lets add to it
							oClusterValueExists = (DSSortedList)( oCluster.GetByIndex( nIndex ) );
	
							//Remove the cluster so it can be added again with any changes
							oCluster.RemoveAt( nIndex );
						}

						
						//We are in a cluster so figure out what cluster it is and load it
						oClusterLoaded = LoadClusterRecursively( oStream, null, true );
						
						// The recursive read above has already consumed the child lines and the
						// blank line that ended them, so this level resumes after the cluster.
						sClusterName = FormatKey( stValues[1] );
						// Strips the brackets: "[Alpha]" becomes "Alpha".
						sClusterName = sClusterName.Substring( 1, sClusterName.Length - 2 );
						sClusterName = UnEscape( sClusterName );

						oClusterValueExists.Add( sClusterName, oClusterLoaded );

						sFormattedKey = stValues[0];
						
						sFormattedKey = UnEscape( sFormattedKey );

						// The list is re-added after the earlier RemoveAt, so it now holds the new
						// cluster as well. Tabs are removed from the key, as on plain pairs.
						oCluster.Add( FormatKey( sFormattedKey.Replace("\t", "") ), oClusterValueExists );
					}
					else
					{
						// Only the key is trimmed and the value keeps its spaces, so "a , b"
						// stores key "a" with value " b".
						sFormattedKey = UnEscape( stValues[1] );

						oCluster.Add( FormatKey( UnEscape( stValues[0] ).Replace("\t", "") ), sFormattedKey );
					}
				}
				else
				{
					//We are finished with the old cluster
					if ( bInCluster )
					{
						// A blank line, or a line without a comma, ends a nested cluster. At the
						// top level such lines are skipped.
						break;
					}
				}

				sLine = oStream.ReadLine();
			};

			return oCluster;
		}





		/// <summary>Formats the key.
		/// </summary>
		private string FormatKey( string sKey )
		{
			string	sRetVal = "";

			// Trim already removes outer tabs; the Replace also removes tabs inside the key.
			sRetVal = sKey.Trim();
			sRetVal = sRetVal.Replace( "\t", "" );

			return sRetVal;
		}





		/// <summary>Saves the master ini file.
		/// </summary>
		public void SaveINIFile( string sFileName )
		{
			m_sFileName = sFileName;

			SaveINIFile();
		}
		






		/// <summary>Saves the master ini file.
		/// </summary>
		public void SaveINIFile()
		{
			StreamWriter	fileStream = null;

			try
			{
				// false overwrites any existing file.
				fileStream = new StreamWriter( m_sFileName, false );
			}
			catch
			{
				//Be tolerant
				//Give windows a chance to catch up with the file
				Application.DoEvents();

				// One retry is made after half a second; a second failure is wrapped and thrown.
				System.Threading.Thread.Sleep( 500 );

				try
				{
					fileStream = new StreamWriter( m_sFileName, false );
				}
				catch ( Exception exc )
				{
					throw new Exception( "SaveINIFile Failed.", exc );
				}
			}

			fileStream.WriteLine( m_cVERSION_11 );
			// The reader skips this as a comment line, and the blank line after it is skipped at
			// the top level.
			fileStream.WriteLine( "//Blank lines terminate clusters ([]).  This makes these files very space sensitive.  Be careful when you edit them." );
			fileStream.WriteLine( "" );
			SaveINIFile( m_oValues, fileStream, 0 );
			
			fileStream.Close();
		}





		/// <summary>Saves a cluster to the given file.
		/// </summary>
		private void SaveINIFile( DSSortedList oCluster, StreamWriter oStream, long nTabsIn )
		{
			string			sClusterKey = "";
			string			sKey = "";
			string			sValue = "";
		
			Object			oThing = null;
			DSSortedList	oComplicatedThing = null;
			DSSortedList	oInsideCluster = null;

			//This is done in 2 passes to ensure that the only complicated clusters get written after all the normal key pairs
			for ( int n = 0; n < 2; n++ )
			{
				// The blank line between pairs and clusters is written only at the top level.
				// Inside a nested cluster, a blank line would end that cluster when read back.
				if ( nTabsIn == 0 && n == 1 )
				{
					oStream.WriteLine( "" );
				}

				//As the list gets bigger, this routine will take longer
				for ( int i = 0; i < oCluster.Count; i++ )
				{
					sKey = (string)oCluster.GetKey( i );
					oThing = oCluster.GetByIndex( i );

					sKey = Escape( sKey );


					//Pass 1, write out just the simple key pairs							
					if ( oThing.GetType().ToString() == "System.String" && n == 0 )
					{
						sValue = (string)oThing;
						sValue = Escape( sValue );
						
						// Each nesting level adds one tab of indentation, and the reader strips
						// tabs from keys.
						oStream.WriteLine( DSMisc.Repeat( "\t", nTabsIn ) + sKey + "," + sValue );
					}


					//Pass 2, write out just the complicated clusters
					else if ( oThing.GetType().ToString() != "System.String" && n == 1 )
					{
						oComplicatedThing = (DSSortedList)oThing;

						for ( int ii = 0; ii < oComplicatedThing.Count; ii++ )
						{
							oInsideCluster = (DSSortedList)oComplicatedThing.GetByIndex( ii );
							sClusterKey = (string)oComplicatedThing.GetKey( ii );
							sClusterKey = Escape( sClusterKey );

							// Each named sub-cluster gets its own header line. A key holding
							// several clusters is therefore written as several key,[name] lines,
							// which the reader merges back.
							oStream.WriteLine( DSMisc.Repeat( "\t", nTabsIn ) + sKey + ",[" + sClusterKey + "]" );


							SaveINIFile( oInsideCluster, oStream, nTabsIn + 1 );
							// This blank line ends the nested cluster when it is read back.
							// Without it, the following lines would be read into it.
							oStream.WriteLine( "" );
						}
					}
				}
			}
		}





		/// <summary>Escapes the key for file io.
		/// </summary>
		private string Escape( string sValue )
		{
			string	sRetVal = sValue;

			// These markers must match UnEscape exactly, including the closing } on some of them.
			// Text that already contains a marker comes back as the escaped character on reading.
			sRetVal = sRetVal.Replace( "[", "(Escpd_LBrckt)" );
			sRetVal = sRetVal.Replace( "]", "(Escpd_RBrckt)" );
			sRetVal = sRetVal.Replace( ",", "(Escpd_Comma}" );
			sRetVal = sRetVal.Replace( "\n", "(Escpd_CR}" );
			sRetVal = sRetVal.Replace( "\r", "(Escpd_LF}" );

			return sRetVal;
		}





		/// <summary>Unescapes the key for file io.
		/// </summary>
		private string UnEscape( string sValue )
		{
			string	sRetVal = sValue;

			sRetVal = sRetVal.Replace( "(Escpd_LBrckt)", "[" );
			sRetVal = sRetVal.Replace( "(Escpd_RBrckt)", "]" );
			sRetVal = sRetVal.Replace( "(Escpd_Comma}", "," );
			sRetVal = sRetVal.Replace( "(Escpd_CR}", "\n" );
			sRetVal = sRetVal.Replace( "(Escpd_LF}", "\r" );

			return sRetVal;
		}




		
		
		
		/// <summary>Gets the version of the ini routines
		/// </summary>
		public string Version
		{
			get
			{
				// Always reports v1.1, the format SaveINIFile writes, even after a v1.0 file was
				// read.
				return m_cVERSION_11;
			}
		}

		
		/// <summary>Gets the file name
		/// </summary>
		public string FileName
		{
			get
			{
				return m_sFileName;
			}
			set
			{
				// Changes only where the next SaveINIFile() writes; nothing is reloaded.
				m_sFileName = value;
			}
		}


	}
}
