using System;
using System.IO;

/// Class to record the debug output messages to a circular buffer.
namespace IxtaLia {
	/// <summary>
	/// DSMemoryDebugFile class.  This class is used to store a circular buffer of output
	/// debug messages.  You can use the instance to write messages to a buffer in RAM, which
	/// BribeBex outputs to the debug window.  The writing to memory speeds up the current
	/// running program tremendously by preventing any disk I/O during the program.  The developer
	/// can also dump the contents of the memory buffer to a file at a specific point in their code
	/// so that the most recent 10000 messages will be written to disk.
	/// </summary>
	[Serializable]
	public class DSMemoryDebugFile {
		//Private methods and properties		
		private const int					m_cMAXLINES = 10000;
		/// <summary>
		/// These three arrays are parallel: one index holds the text, indent and time of a single
		/// message. m_nNextIndex is the slot the next message overwrites. m_bHaveCycled turns true
		/// once every slot has been written at least once.
		/// </summary>
		private string[]					m_saText = null;
		private long[]						m_naIndents = null;
		private DateTime[]					m_daTime = null;
		private int							m_nNextIndex = 0;
		private bool						m_bHaveCycled = false;

		//Public Methods and Properties
		/// <summary>
		/// Default constructor.  Simple creates an empty memory buffer.
		/// </summary>
		public DSMemoryDebugFile() {
			// Clear allocates the arrays, so every instance starts with an empty buffer.
			Clear();
		}	

		/// <summary>
		/// Clears all of the debug messages from the memory buffer.  This call does not dump
		/// the contents of the memory buffer to a file.
		/// </summary>
		public void Clear() {
			m_saText = new string[m_cMAXLINES];
			m_naIndents = new long[m_cMAXLINES];
			m_daTime = new DateTime[m_cMAXLINES];
			m_nNextIndex = 0;
			m_bHaveCycled = false;
		} // Clear
	
		/// <summary>
		/// Writes a message into the memory buffer to be dumped to a file later.  This method
		/// always writes the debug message into the buffer.  The default indent level is 0.
		/// </summary>
		/// <param name="sDebugMessage">The string for the debug messages.  This should be some
		/// text that is useful in analyzing the course of events for your program.</param>
		public void WriteToDebugFile(string sDebugMessage) {
			try {
				WriteToDebugFile(true, true, 0, sDebugMessage);
			} 
			catch (Exception excep) {
				throw new Exception("IxtaLia.DSMemoryDebugFile.WriteToDebugFile Failed.", excep);
			} 			
		}	// WriteToDebugFile	
	
		/// <summary>
		/// Writes a message into the memory buffer to be dumped to a file later.  This method
		/// allows you some control as to when the message should actually be written to the buffer.
		/// The default indent level is 0.
		/// </summary>
		/// <param name="bWriteToFile">Indicates whether to ignore this command.</param>
		/// <param name="sDebugMessage">The string for the debug messages.  This should be some
		/// text that is useful in analyzing the course of events for your program.</param>
		public void WriteToDebugFile(bool bWriteToFile, string sDebugMessage) {
			try {
				WriteToDebugFile(bWriteToFile, true, 0, sDebugMessage);
			} 
			catch (Exception excep) {
				throw new Exception("IxtaLia.DSMemoryDebugFile.WriteToDebugFile Failed.", excep);
			} 			
		}	// WriteToDebugFile

		/// <summary>
		/// Writes a message into the memory buffer to be dumped to a file later.  This method
		/// allows you some fine grained control as to when the message should actually be written
		/// to the buffer the indent level to include when writing the message.
		/// </summary>
		/// <param name="bWriteToFile">Indicates whether to ignore this command.</param>
		/// <param name="nLevel">The indent level for this message.</param>
		/// <param name="sDebugMessage">The string for the debug messages.  This should be some
		/// text that is useful in analyzing the course of events for your program.</param>
		public void WriteToDebugFile(bool bWriteToFile, long nLevel, string sDebugMessage) {
			try {
				WriteToDebugFile(bWriteToFile, true, nLevel, sDebugMessage);
			} 
			catch (Exception excep) {
				throw new Exception("IxtaLia.DSMemoryDebugFile.WriteToDebugFile Failed.", excep);
			} 			
		}	// WriteToDebugFile

		/// <summary>
		/// Writes a message into the memory buffer to be dumped to a file later.  This method
		/// allows you some fine grained control as to when the message should actually be written
		/// to the buffer, the indent level to include when writing the message and whether to
		/// also write the current time as part of the message.
		/// </summary>
		/// <param name="bWriteToFile">Indicates whether to ignore this command.</param>
		/// <param name="bAddTimeStamp">Indicates whether to include the current time as part
		/// of the message written to the buffer.</param>
		/// <param name="nLevel">The indent level for this message.</param>
		/// <param name="sDebugMessage">The string for the debug messages.  This should be some
		/// text that is useful in analyzing the course of events for your program.</param>
		public void WriteToDebugFile(bool bWriteToFile, bool bAddTimeStamp, long nLevel, string sDebugMessage) {
			try {
				if(bWriteToFile) {
					// The lock keeps the three array writes and the index update together when
					// several threads log at once.
					lock(this) {
						//Write the text
						if(bAddTimeStamp)
							m_daTime[m_nNextIndex] = DateTime.Now;
						else
							m_daTime[m_nNextIndex] = DateTime.MinValue;

						m_naIndents[m_nNextIndex] = nLevel;

						m_saText[m_nNextIndex] = sDebugMessage;

						//Update the next index
						m_nNextIndex++;

						// This is the wrap-around. The 10000th message lands in slot 9999, the
						// index returns to 0, and the next write replaces the oldest message.
						if(m_nNextIndex >= m_cMAXLINES) {
							m_nNextIndex = 0;
							m_bHaveCycled = true;
						}
					}
				}
			} 
			catch (Exception excep) {
				throw new Exception("IxtaLia.DSMemoryDebugFile.WriteToDebugFile Failed.", excep);
			} 			
		}	// WriteToDebugFile		
	
		/// <summary>
		/// Writes all of the contents of the memory buffer to a file.  This method always writes
		/// all of the messages in the memory buffer experating unwritten sections of the
		/// memory buffer.  The messages are written in the order in which they are written to the
		/// memory buffer.  This command does not have any effect if the logging has been disabled.
		/// </summary>
		/// <param name="sFileName">The name of the file that should be written.</param>
		public void DumpToFile(string sFileName) {
			StreamWriter	oStream = null;

			try {
				// The file is opened for appending and created if absent, so repeated dumps
				// accumulate. An empty buffer still opens the file and writes nothing.
				oStream = new StreamWriter(sFileName, true);

				// When the buffer has wrapped, the oldest message sits at m_nNextIndex, so that
				// tail is written before slots 0 to m_nNextIndex-1. After 10003 writes the index
				// is 3, so slots 3 through 9999 are written, then 0 through 2. The writers' lock
				// keeps messages logged meanwhile from moving the index or slots mid-dump.
				lock(this) {
					if(m_bHaveCycled) {
						for(int nLoop=m_nNextIndex; nLoop<m_cMAXLINES; nLoop++) {
							WriteMessageToFile(nLoop, oStream);
						} // for
					}
					
					for(int nLoop=0; nLoop<m_nNextIndex; nLoop++) {
						WriteMessageToFile(nLoop, oStream);
					} // for
				}

				oStream.Close();
			} 
			catch (Exception excep) {
				// The file is released even when a write failed; closing flushes, which can fail the same way.
				try { if(oStream != null) oStream.Close(); } catch {}
				throw new Exception("IxtaLia.DSMemoryDebugFile.DumpToFile Failed.", excep);
			} 
		} // DumpToFile

		private void WriteMessageToFile(int nIndex, StreamWriter oStream) {
			// Each line is the time followed by " - ", then one tab per indent level, then the
			// text. A null message adds nothing, which leaves a line with only the prefix.
			string	sOutLine = "";
			
			//First write the time, if a time exists for that line.
			if(m_daTime[nIndex] != DateTime.MinValue) {
				// Only the time of day is written, with a 12-hour hour field and seven
				// fractional-second digits.
				sOutLine = m_daTime[nIndex].ToString("hh:mm:ss.fffffff") + " - ";
			}
			
			//Write the indents if any exist
			if(m_naIndents[nIndex] > 0) {
				for(int nLoop=0; nLoop<m_naIndents[nIndex]; nLoop++) {
					sOutLine += "\t";
				} // for
			}

			//Write the message
			sOutLine += m_saText[nIndex];

			//Write a new line
			oStream.WriteLine(sOutLine);
		} // WriteMessageToFile
	}
}
