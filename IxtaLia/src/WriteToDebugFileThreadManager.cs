/*
 * Appends one debug line to a file on a background thread started by the constructor, so the
 * caller does not wait on file access. The constructor copies its arguments into fields and starts
 * the thread only when bWriteToFile is true. WriteToDebug opens the file for appending, adds an
 * optional timestamp and one tab per level, and writes the line. Any failure goes to
 * DSMisc.WriteToDebugFile with a FailedDebugWrites.log name instead of reaching the caller.
 */
using System;
using System.Data.OleDb;
using System.IO;

namespace IxtaLia
{
	public class WriteToDebugFileThreadManager
	{
		string m_sDebugFileName = "";
		bool m_bWriteToFile = false;
		bool m_bAddTimeStamp = false;
		long m_nLevel = 0;
		string m_sDebugMessage = "";

		public WriteToDebugFileThreadManager(string sDebugFileName, bool bWriteToFile, bool bAddTimeStamp, long nLevel, string sDebugMessage)
		{
			System.Threading.Thread oWriteToDebugThread = null;

			if (bWriteToFile)
			{
				m_sDebugFileName = sDebugFileName;
				m_bWriteToFile = bWriteToFile;
				m_bAddTimeStamp = bAddTimeStamp;
				m_nLevel = nLevel;
				m_sDebugMessage = sDebugMessage;

				oWriteToDebugThread = new System.Threading.Thread(new System.Threading.ThreadStart(WriteToDebug));
				// A background thread does not keep the process alive, so a line still pending at
				// exit may never be written.
				oWriteToDebugThread.IsBackground = true;
				oWriteToDebugThread.Start();
			}
		}

		private void WriteToDebug()
		{
			StreamWriter oStreamWriter = null;
			string sDebugMessage = "";
			bool bRetry = true;
			long nErrorCounter = 0;

			try
			{
				if (m_bWriteToFile)
				{
					// Several writer threads may append to the same file at once, so an
					// IOException from a locked file is retried after 50 ms. After about 22 failed
					// opens (about a second) the outer catch takes over.
					while (bRetry)
					{
						try
						{
							oStreamWriter = new StreamWriter(m_sDebugFileName, true);

							bRetry = false;
						}
						catch (System.IO.IOException e)
						{
							if (nErrorCounter++ > 20)
							{
								throw new System.Exception("IxtaLia.DSMisc.WriteToDebugFileThreadManager.WriteToDebugFile Failed.", e);
							}
							System.Threading.Thread.Sleep(50);
						}
					}

					if (m_bAddTimeStamp)
					{
						// hh is the 12-hour clock, followed by seven fractional-second digits.
						sDebugMessage = System.DateTime.Now.ToString("hh:mm:ss.fffffff") + " - ";
					}

					if (m_nLevel > 0)
					{
						for (int nCount = 0; nCount < m_nLevel; nCount++)
						{
							sDebugMessage = sDebugMessage + '\t';
						}
					}

					sDebugMessage = sDebugMessage + m_sDebugMessage;
					oStreamWriter.WriteLine(sDebugMessage);
					oStreamWriter.Close();
				}
			}
			catch
			{
				DSMisc.WriteToDebugFile(DSMisc.GetDevelopmentAppPath() + "FailedDebugWrites.log", "Failed writing to debug file <" + m_sDebugFileName + "> the message <" + sDebugMessage + ">.");
			}
		}
	}
}
