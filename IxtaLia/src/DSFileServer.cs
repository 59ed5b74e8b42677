using System;
using System.IO;
using System.Collections;

namespace IxtaLia
{
	/// <summary>
	/// The remote class that serves files to users.  The server "shares" access
	/// to a pile of files and shows a list of those files' unique ID names
	/// to the client since path names can be different.
	/// </summary>
	public class DSFileServer : System.MarshalByRefObject
	{
		private const int FILE_CHUNK_SIZE = 1024;

		/// <summary>
		/// Gets fired when a file transfer has started for a client.
		/// </summary>
		public event EventHandler FileTransferStarted;

		/// <summary>
		/// Gets fired when a file transfer progresses for a client.
		/// </summary>
		public event EventHandler FileTransferUpdate;

		/// <summary>
		/// Gets fired when a file transfer has completed for a client.
		/// </summary>
		public event EventHandler FileTransferCompleted;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DSFileServer()
		{
		}
		/// <summary>
		/// Raises the FileTransferStarted event.
		/// </summary>
		protected void RaiseFileTransferStartedEvent(long nTransferID, string sUniqueFileName, double nProgress)
		{
			DSFileTransferEventArgs oEvent = null;
			if(FileTransferStarted != null)
			{
				oEvent = new DSFileTransferEventArgs(nTransferID,sUniqueFileName,nProgress);
				FileTransferStarted(null,oEvent);
			}
		}
		/// <summary>
		/// Raises the FileTransferUpdate event.
		/// </summary>
		protected void RaiseFileTransferUpdateEvent(long nTransferID, string sUniqueFileName, double nProgress)
		{
			DSFileTransferEventArgs oEvent = null;
			if(FileTransferUpdate != null)
			{
				oEvent = new DSFileTransferEventArgs(nTransferID,sUniqueFileName,nProgress);
				FileTransferUpdate(null,oEvent);
			}
		}
		/// <summary>
		/// Raises the FileTransferCompleted event.
		/// </summary>
		protected void RaiseFileTransferCompletedEvent(long nTransferID, string sUniqueFileName, double nProgress)
		{
			DSFileTransferEventArgs oEvent = null;
			if(FileTransferCompleted != null)
			{
				oEvent = new DSFileTransferEventArgs(nTransferID,sUniqueFileName,nProgress);
				FileTransferCompleted(null,oEvent);
			}
		}

		/// <summary>
		/// Overrides the marsheling system for this object to have an infinite
		/// life so that it won't go ude fomr the client calling it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
		/// <summary>
		/// This starts the remote file server.
		/// </summary>
		/// <param name="sServerIP">The servers IP address to listen to.</param>
		/// <param name="nServerPort">The port to listen too.</param>
		/// <remarks>
		/// Currently the IP address is ignored and the server is just listening to everything.
		/// </remarks>
		public void	StartFileServer(string sServerIP, long nServerPort)
		{
			System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider	oServerProvider = null;
			System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider	oClientProvider = null;
			System.Collections.IDictionary										oProperties = null;

			oProperties = new System.Collections.Hashtable();
			oProperties["port"] = nServerPort;
			oProperties["name"] = "Primary File Server Channel (" + nServerPort.ToString() + ")";
			oServerProvider = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
			oServerProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
			//Get the first channel that is registered with the same port.
			m_oServerChannel = DSMisc.GetRegisteredChannel((string)oProperties["name"]);
			if(m_oServerChannel == null)
			{
				m_oServerChannel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(oProperties,oClientProvider,oServerProvider);
				System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(m_oServerChannel);
			}

			// Marshal alone publishes this instance; Mono refuses a URI that is also registered as a well-known type.
			System.Runtime.Remoting.RemotingServices.Marshal(this,"DSFileServer(" + nServerPort.ToString()+ ")");
		}
		public void	StopFileServer()
		{
			DSSharedFile	oSharedFile = null;

			if(m_oServerChannel != null)
			{
				System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(m_oServerChannel);
				m_oServerChannel = null;

				//clear all the shared file.
				while(m_oSharedFiles.Count > 0)
				{
					oSharedFile = (DSSharedFile)m_oSharedFiles[0];
					oSharedFile.ReleaseFileDetails();
					m_oSharedFiles.RemoveAt(0);
				}
			}
		}
		/// <summary>
		/// This allows a file to be copied to other computers.  This is not recommended
		/// for large files due to the current single threaded file server.
		/// </summary>
		/// <param name="sPathToFile">A full path to the file name.</param>
		/// <param name="sUniqueFileName">A short unique name that will be used to reference the file.</param>
		/// <param name="sFileDescription">A description for the file.</param>
		public void HostFile(string sPathToFile, string sUniqueFileName, string sFileDescription)
		{
			DSSharedFile	oSharedFile = null;

			oSharedFile = new DSSharedFile();
			oSharedFile.FilePath = sPathToFile;
			oSharedFile.UniqueFileName = sUniqueFileName;
			oSharedFile.FileDescription = sFileDescription;
			oSharedFile.GetFileDetails();
			m_oSharedFiles.Add(oSharedFile);
		}
		/// <summary>
		/// Stops the hosting different file by ID.
		/// </summary>
		/// <param name="sUniqueFileName">The shared ID.</param>
		public void	StopHostingFile(string sUniqueFileName)
		{
			DSSharedFile	oSharedFile = null;

			for(int x=0;x<m_oSharedFiles.Count;x++)
			{
				if(x>=m_oSharedFiles.Count)
					return;
				
				oSharedFile = (DSSharedFile)m_oSharedFiles[x];
				if(oSharedFile.UniqueFileName == sUniqueFileName)
				{
					oSharedFile.ReleaseFileDetails();
					m_oSharedFiles.RemoveAt(x);
				}
			}
		}
		/// <summary>
		/// Signals the start a file transfer.
		/// </summary>
		/// <param name="sUniqueFileName">The file to start transferring.</param>
		/// <returns>A unique ID for the transfer.</returns>
		public long StartFileTransfer(string sUniqueFileName)
		{
			RaiseFileTransferStartedEvent(m_nNextUniqueFileTransferID,sUniqueFileName,0);
			return m_nNextUniqueFileTransferID++;
		}
		/// <summary>
		/// Gets a shared file.
		/// </summary>
		public DSSharedFile GetSharedFile(string sUniqueFileName)
		{
			DSSharedFile	oSharedFile = null;
			DSSharedFile	oTmpSharedFile = null;
			
			for(int x=0;x<m_oSharedFiles.Count;x++)
			{
				oTmpSharedFile = (DSSharedFile)m_oSharedFiles[x];
				if(oTmpSharedFile.UniqueFileName == sUniqueFileName)
				{
					oSharedFile = oTmpSharedFile;
					break;
				}
			}

			return oSharedFile;
		}
		/// <summary>
		/// Gets a chunk of file from a shared file.
		/// </summary>
		/// <param name="nUniqueTransferID">The ID of the transfer.</param>
		/// <param name="sUniqueFileName">The file to start transferring.</param>
		/// <param name="nCurrentPosition">The starting point to read from in bytes.</param>
		/// <returns>A default size of bytes.</returns>
		public byte[] GetFileChunk(long nUniqueTransferID, string sUniqueFileName, int nCurrentPosition)
		{
			byte[]			oaBytes = null;
			double			fProgress = 0.0;
			DSSharedFile	oSharedFile = null;

			oSharedFile = GetSharedFile(sUniqueFileName);
			if(oSharedFile != null)
			{
				//Return the transfer chunk.
				oaBytes = oSharedFile.GetFileChunk(nCurrentPosition,FILE_CHUNK_SIZE);

				//Update server progress information.
				oSharedFile.UpdateTransferProgress(nUniqueTransferID,nCurrentPosition + oaBytes.Length);

				//Fire the events if needed.
				fProgress = (double)(nCurrentPosition + oaBytes.Length) / (double)oSharedFile.FileSize;
				if(fProgress >= 1.0)
					RaiseFileTransferCompletedEvent(nUniqueTransferID,sUniqueFileName,fProgress);
				else
					RaiseFileTransferUpdateEvent(nUniqueTransferID,sUniqueFileName,fProgress);
			}
			else
				throw new System.Exception("A client has requested the file <" + sUniqueFileName + "> but that file is not currently being served.");

			return oaBytes;
		}

		/// <summary>
		/// An array of shared files.  Each element is of type DSSharedFile.
		/// </summary>
		public ArrayList SharedFileList
		{
			get
			{
				ArrayList	oClonedEntries = null;

				lock(m_oSharedFiles)
				{
					oClonedEntries = (ArrayList)m_oSharedFiles.Clone();
				}

				return oClonedEntries;
			}
		}

		public ArrayList	m_oSharedFiles = new ArrayList();
		private long		m_nNextUniqueFileTransferID = 1;

		System.Runtime.Remoting.Channels.Tcp.TcpChannel	m_oServerChannel = null;
	}

	#region DSSharedFile class
	/// <summary>
	/// A shared file is a file that is being shared and serviced by
	/// a DSFileServer class.  Shared files also maintain the progress
	/// of each file tranfer.
	/// </summary>
	[Serializable]
	public class DSSharedFile
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DSSharedFile()
		{
		}
		/// <summary>
		/// Opens a shared file lock so that chunks of bytes can
		/// be read at useful times.  This also gets the file size.
		/// </summary>
		public void GetFileDetails()
		{
			FileInfo	oFileInfo = null;
			try
			{
				m_oFileStream = new FileStream(m_sFilePath,FileMode.Open,FileAccess.Read);
				oFileInfo = new FileInfo(m_sFilePath);
				m_nFileSize = oFileInfo.Length;
			}
			catch(FileNotFoundException oEx)
			{
				throw new FileNotFoundException("Unable to open file <" + m_sFilePath + "> or unable to lock file for the file server.",oEx);
			}
		}
		/// <summary>
		/// Closes a shared file stream so that others can use the file.
		/// </summary>
		public void ReleaseFileDetails()
		{
			if(m_oFileStream != null)
			{
				m_oFileStream.Close();
				m_oFileStream = null;
			}
		}
		/// <summary>
		/// Updates the transfer progress according to the internal list
		/// of active transfer progress information.
		/// </summary>
		public void UpdateTransferProgress(long nUniqueTransferID, int nCurrentPosition)
		{
			int					nItemIndex = 0;
			DSFileTransfer		oItem = null;

			lock(m_oTransfersInProgress)
			{
				nItemIndex = m_oTransfersInProgress.IndexOfKey(nUniqueTransferID);
				if(nItemIndex != -1)
				{
					oItem = (DSFileTransfer)m_oTransfersInProgress.GetByIndex(nItemIndex);
				}
				else
				{
					oItem = new DSFileTransfer();
					oItem.UniqueFileTransferID = nUniqueTransferID;
					oItem.EndFileSize = m_nFileSize;
					m_oTransfersInProgress.Add(nUniqueTransferID,oItem);
				}
				oItem.CurrentPosition = nCurrentPosition;

				if(oItem.CurrentPosition == oItem.EndFileSize)
					m_oTransfersInProgress.Remove(nUniqueTransferID);
			}
		}
		/// <summary>
		/// Gets a chunk of file according to the shared file.
		/// </summary>
		public byte[] GetFileChunk(int nCurrentPosition, int nAmountToGrab)
		{
			int		nRetVal = 0;
			byte[]	oaBytes = new Byte[nAmountToGrab];
			byte[]	oaNewBytes = null;

			//Remoting calls from several clients run at once; each seek must be followed by its own read.
			lock(m_oFileStream)
			{
				m_oFileStream.Seek(nCurrentPosition,SeekOrigin.Begin);
				nRetVal = m_oFileStream.Read(oaBytes,0,oaBytes.Length);
			}
			if(nRetVal < nAmountToGrab)
			{
				oaNewBytes = new byte[nRetVal];
				for(int x = 0;x<nRetVal;x++)
					oaNewBytes[x] = oaBytes[x];
				oaBytes = oaNewBytes;
			}

			return oaBytes;
		}

		#region member accessors
		public long FileSize
		{
			get { return m_nFileSize; }
			set { m_nFileSize = value; }
		}
		public string FilePath
		{
			get { return m_sFilePath; }
			set { m_sFilePath = value; }
		}
		public string FileDescription
		{
			get { return m_sFileDescription; }
			set { m_sFileDescription = value; }
		}
		public string UniqueFileName
		{
			get { return m_sUniqueFileName; }
			set { m_sUniqueFileName = value; }
		}
		public SortedList TransfersInProgress
		{
			get
			{
				SortedList	oClonedEntries = null;

				lock(m_oTransfersInProgress)
				{
					oClonedEntries = (SortedList)m_oTransfersInProgress.Clone();
				}

				return oClonedEntries;
			}
		}
		#endregion member accessors

		private long		m_nFileSize = 0;
		private FileStream	m_oFileStream = null;
		private string		m_sFilePath = "";
		private string		m_sUniqueFileName = "";
		private string		m_sFileDescription = "";
		private SortedList	m_oTransfersInProgress = new SortedList();
	}
	#endregion DSSharedFile class

	#region DSFileTransfer class
	/// <summary>
	/// A simple helper class for tracking the when a shared file's
	/// transfer progresses.
	/// </summary>
	[Serializable]
	public class DSFileTransfer
	{
		public DSFileTransfer()
		{
		}
		/// <summary>
		/// This gets called by the current file client object that
		/// needs to receive a copy of a shared file.
		/// </summary>
		public void CreateDestinationFile()
		{
			m_oFileStream = new FileStream(m_sDestinationPath,FileMode.Create,FileAccess.Write);
		}
		/// <summary>
		/// Called after a chunk of file data has been received from the
		/// server.  This writes the file data to the destination stream.
		/// </summary>
		public void WriteFileChunk(byte[] oaBytes)
		{
			m_oFileStream.Write(oaBytes,0,oaBytes.Length);
			m_nCurrentPosition += oaBytes.Length;
		}
		/// <summary>
		/// Closes the destination file.
		/// </summary>
		public void FileTransferComplete()
		{
			m_oFileStream.Close();
		}
		#region Member accessors
		public long UniqueFileTransferID
		{
			get { return m_nUniqueFileTransferID; }
			set { m_nUniqueFileTransferID = value; }
		}
		public int CurrentPosition
		{
			get { return m_nCurrentPosition; }
			set { m_nCurrentPosition = value; }
		}
		public string UniqueFileName
		{
			get { return m_sUniqueFileName; }
			set { m_sUniqueFileName = value; }
		}
		public string DestinationPath
		{
			get { return m_sDestinationPath; }
			set { m_sDestinationPath = value; }
		}
		public long EndFileSize
		{
			get { return m_nEndFileSize; }
			set { m_nEndFileSize = value; }
		}
		/// <summary>
		/// Returns a progress from 0-1.0.  (1.0 is 100% complete)
		/// </summary>
		public double Progress
		{
			get
			{
				return (double)m_nCurrentPosition / (double)m_nEndFileSize;
			}
		}
		#endregion Member accessors

		private FileStream	m_oFileStream = null;
		private long		m_nUniqueFileTransferID = -1;
		private int			m_nCurrentPosition = 0;
		private string		m_sUniqueFileName = "";
		private string		m_sDestinationPath = "";
		private long		m_nEndFileSize = 0;
	}
	#endregion DSFileTransfer class
}
