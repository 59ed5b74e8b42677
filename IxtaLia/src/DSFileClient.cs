using System;
using System.Collections;

namespace IxtaLia
{
	/// <summary>
	/// This class is used to transfer a file to and from a remote
	/// file server.
	/// </summary>
	public class DSFileClient
	{
		/// <summary>
		/// Fires when a file transfer has successfully started.
		/// </summary>
		public event EventHandler FileTransferStarted;

		/// <summary>
		/// Fires when a file transfer has updated its progress.
		/// </summary>
		public event EventHandler FileTransferUpdate;

		/// <summary>
		/// Fires when a file transfer has ompleted.
		/// </summary>
		public event EventHandler FileTransferCompleted;

		/// <summary>
		/// Fires when a file transfer has a critical problem and
		/// can't complete.
		/// </summary>
		public event EventHandler FileTransferFailed;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DSFileClient()
		{
			m_oFileTransferThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.FileTransferLoop));
			m_oFileTransferThread.IsBackground = true;
			m_oFileTransferThread.Start();
		}
		~DSFileClient()
		{
			Dispose();
		}
		public void Dispose()
		{
			m_bShuttingDown = true;
			if(m_oFileTransferThread != null)
				m_oFileTransferThread = null;

			if(m_oClientChannel != null)
			{
				try
				{
					//This may crash if someone is already disconnected and the
					//program is closing immediately.
					System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(m_oClientChannel);
				}
				catch{}
				m_oFileTransferThread = null;
			}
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
		/// Raises the FileTransferFAILED event.
		/// </summary>
		protected void RaiseFileTransferFailedEvent(long nTransferID, string sUniqueFileName, double nProgress, string sFailureMessage)
		{
			DSFileTransferErrorEventArgs oEvent = null;
			if(FileTransferFailed != null)
			{
				oEvent = new DSFileTransferErrorEventArgs(nTransferID,sUniqueFileName,nProgress,sFailureMessage);
				FileTransferFailed(null,oEvent);
			}
		}
		/// <summary>
		/// Controls all file transfers in the file transfer queue.  This is
		/// spawned on a different thread.  The file server does not do an asyc
		/// I/O but is instead single threaded.  That means the client can sit
		/// and wait for a large file to be requested and sent.
		/// </summary>
		private void FileTransferLoop()
		{
			bool			bError = false;
			DSFileTransfer	oTransfer = null;
			double			fProgress = 0.0;
			byte[]			oaBytes = null;
			ArrayList		oClonedArray = null;

			try
			{
				while(!m_bShuttingDown)
				{
					//There's nothing to do but wait.  So do it.
					if(m_oFileTransfersInProgress.Count == 0)
						System.Threading.Thread.Sleep(1000);
					else
					{
						lock(m_oFileTransfersInProgress)
						{
							oClonedArray = (ArrayList)m_oFileTransfersInProgress.Clone();
						}
						for(int x=0;x<oClonedArray.Count && !m_bShuttingDown;x++)
						{
							if(x>=oClonedArray.Count)
								break;

							oTransfer = (DSFileTransfer)oClonedArray[x];

							//Just in case something nasty happens!
							bError = false;
							try
							{
								oaBytes = m_oFileServer.GetFileChunk(oTransfer.UniqueFileTransferID,oTransfer.UniqueFileName,oTransfer.CurrentPosition);
								//A chunk that cannot be written (a full disk, a locked file) fails its transfer as one that cannot be read does; the others go on.
								oTransfer.WriteFileChunk(oaBytes);
								fProgress = oTransfer.Progress;
								if(fProgress >= 1.0)
									oTransfer.FileTransferComplete();
							}
							catch(Exception oEx)
							{
								bError = true;
								try { oTransfer.FileTransferComplete(); } catch {}	//Closes the file; its flush can fail as the write did.
								RaiseFileTransferFailedEvent(oTransfer.UniqueFileTransferID,oTransfer.UniqueFileName,oTransfer.Progress,oEx.Message);

								lock(m_oFileTransfersInProgress)
								{
									m_oFileTransfersInProgress.Remove(oTransfer);
								}
							}
							if(!bError)
							{
								if(fProgress >= 1.0)
								{
									RaiseFileTransferCompletedEvent(oTransfer.UniqueFileTransferID,oTransfer.UniqueFileName,1.0);
									lock(m_oFileTransfersInProgress)
									{
										m_oFileTransfersInProgress.Remove(oTransfer);
									}
								}
								else
									RaiseFileTransferUpdateEvent(oTransfer.UniqueFileTransferID,oTransfer.UniqueFileName,fProgress);
							}
						}
						oClonedArray = null;
					}
				}
			}
			catch(System.Threading.ThreadAbortException){}	//Mono aborts background threads at exit.
			catch(Exception oEx)
			{
				throw new Exception("File server Error.",oEx);
			}
		}

		/// <summary>
		/// Connects the file client to the file server at an ip address
		/// and port.
		/// </summary>
		/// <param name="sServerIP">IP address of the server.</param>
		/// <param name="nServerPort">IP port.</param>
		public void ConnectToFileServer(string sServerIP, long nServerPort)
		{
			System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider	oServerProvider = null;
			System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider	oClientProvider = null;
			System.Collections.IDictionary										oProperties = null;

			oProperties = new System.Collections.Hashtable();
			oProperties["port"] = 0;	//No need to bind for client!
			oProperties["name"] = "Primary File Client Channel";
			oServerProvider = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
			oServerProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
			//Get the first channel that is registered with the same port.
			m_oClientChannel = DSMisc.GetRegisteredChannel((string)oProperties["name"]);
			if(m_oClientChannel == null)
			{
				m_oClientChannel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(oProperties,oClientProvider,oServerProvider);
				System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(m_oClientChannel);
			}

			m_oFileServer = (DSFileServer)Activator.GetObject(typeof(DSFileServer),"tcp://" + sServerIP  + ":" + nServerPort.ToString() + "/" + "DSFileServer(" + nServerPort.ToString() + ")");
		}

		/// <summary>
		/// Gets all files available on the server.  The server will return
		/// an ArrayList of DSSharedFile OBJECTS.  These objects are marshaled
		/// from the file server and should NOT be confused with the DSSharedFile
		/// objects in the file server.
		/// </summary>
		public ArrayList GetFileList()
		{
			if(m_oFileServer == null)
				throw new Exception("There is not currently a file server connection.");

			return (m_oFileServer.SharedFileList);
		}
		/// <summary>
		/// Starts a file transfer.
		/// </summary>
		/// <param name="sUniqueFileName">The ID of the shared file.</param>
		/// <param name="sDestinationPath">The destination file name to store the file in.</param>
		public void	StartFileTransfer(string sUniqueFileName, string sDestinationPath)
		{
			DSSharedFile	oSharedFile = null;
			DSFileTransfer	oNewTransfer = null;

			if(m_oFileServer == null)
				throw new Exception("There is not currently a file server connection.");

			oNewTransfer = new DSFileTransfer();
			oNewTransfer.UniqueFileName = sUniqueFileName;
			oNewTransfer.DestinationPath = sDestinationPath;

			oSharedFile = m_oFileServer.GetSharedFile(sUniqueFileName);
			if(oSharedFile == null)
				throw new Exception("DSFileServer.StartFileTransfer Error:  Unable to find file <" + sUniqueFileName + ">.");
			oNewTransfer.EndFileSize = oSharedFile.FileSize;
			oNewTransfer.CreateDestinationFile();

			oNewTransfer.UniqueFileTransferID = m_oFileServer.StartFileTransfer(sUniqueFileName);
			lock(m_oFileTransfersInProgress)
			{
				m_oFileTransfersInProgress.Add(oNewTransfer);
			}
			RaiseFileTransferStartedEvent(oNewTransfer.UniqueFileTransferID,sUniqueFileName,0.0);
		}

		/// <summary>
		/// An array list containing all file transfers in progress.
		/// </summary>
		public ArrayList FileTransfersInprogress
		{
			get { return m_oFileTransfersInProgress; }
		}
		/// <summary>
		/// A convenience property that detects if your transfer list is empty.
		/// </summary>
		public bool IsAFileTransfersInProgress
		{
			get
			{
				DSFileTransfer	oTransfer = null;
				//Basic is always faster
				if(m_oFileTransfersInProgress.Count == 0)
					return false;
				if(m_oFileTransfersInProgress.Count == 1)
				{
					oTransfer = (DSFileTransfer)m_oFileTransfersInProgress[0];
					return(oTransfer.Progress < 1.0);
				}
				return true;
			}
		}

		private bool							m_bShuttingDown = false;
		private System.Threading.Thread			m_oFileTransferThread = null;
		private ArrayList						m_oFileTransfersInProgress = new ArrayList();
		private DSFileServer					m_oFileServer = null;
		private System.Runtime.Remoting.Channels.Tcp.TcpChannel	m_oClientChannel = null;
	}
}
