/*
 * Carries the data for a file transfer event, namely transfer id, file name and progress, set by
 * the constructor and changeable through setters.
 */
using System;


namespace IxtaLia
{
	/// <summary>
	/// Marked serializable, so formatters can serialize instances.
	/// </summary>
	[Serializable]
	public class DSFileTransferEventArgs : System.EventArgs 
	{ 
		#region Class Variables
		private double m_nProgress; 
		private string m_sUniqueFileName;
		private long m_nTransferID;
		#endregion

		public DSFileTransferEventArgs(long nTransferID, string sUniqueFileName, double nProgress) 
		{ 
			m_nTransferID = nTransferID;
			m_sUniqueFileName = sUniqueFileName;
			m_nProgress = nProgress; 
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
		#endregion
	}
}
