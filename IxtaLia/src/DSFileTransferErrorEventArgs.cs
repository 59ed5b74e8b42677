/*
 * Carries the data for a failed file transfer event: transfer id, file name, progress reached, and
 * error text, all set by the constructor and changeable through setters.
 */
using System;


namespace IxtaLia
{
	public class DSFileTransferErrorEventArgs : System.EventArgs 
	{ 
		#region Class Variables
		private double m_nProgress; 
		private string m_sUniqueFileName;
		private long m_nTransferID;
		/// <summary>
		/// Error text describing why the transfer failed.
		/// </summary>
		private string m_sError;
		#endregion

		public DSFileTransferErrorEventArgs(long nTransferID, string sUniqueFileName, double nProgress, string sError) 
		{ 
			m_nTransferID = nTransferID;
			m_sUniqueFileName = sUniqueFileName;
			m_nProgress = nProgress; 
			m_sError = sError;
		}
		

		#region Getters/Setters

		public double Progress 
		{ 
			get{ return m_nProgress; }
			set { m_nProgress = value; }
		}

		public string UniqueFileName
		{ 
			get { return m_sUniqueFileName; }
			set { m_sUniqueFileName = value; }
		}

		public long TransferID
		{ 
			get { return m_nTransferID; }
			set { m_nTransferID = value; }
		}

		public string Error
		{
			get { return m_sError; }
			set { m_sError = value; }
		}
		#endregion
	}
}
