/*
 * Runs one user-list exchange with a remote IdentificationBuoy on a background thread that starts
 * in the constructor. The thread gets a TCP remoting proxy, pushes the local users to the peer,
 * pulls the peer's users into the local buoy, and marks the peer Online. Callers poll UpdateDone,
 * ConnectedSuccessfully and FailureMessage, which the worker writes without locking.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Permissions;
namespace IxtaLia
{
	public class IDBuoyUpdateThread
	{
		#region Class Variables
		private User m_oConnectTo = null;
		private IdentificationBuoy m_oBuoy = null;
		private Thread m_oUpdateNetworkTieIn = null;
		private bool m_bUpdateDone = false;
		private bool m_bConnectedSuccessfully = false;
		public string m_sFailureMessage = "";
		#endregion

		public IDBuoyUpdateThread(IdentificationBuoy oBuoy, User oConnectTo)
		{
			m_oConnectTo = oConnectTo;
			m_oBuoy = oBuoy;
			// The thread starts here, so constructing the object begins the exchange, and being a
			// background thread it does not keep the process alive.
			m_oUpdateNetworkTieIn = new Thread(new ThreadStart(UpdateNetworkTieIn));
			m_oUpdateNetworkTieIn.IsBackground = true;
			m_oUpdateNetworkTieIn.Start();
		}


		private void UpdateNetworkTieIn()
		{
			IdentificationBuoy oMarshalledProxy = null;
			try
			{
				m_oConnectTo.TimeILastTriedToConnectedToThem = DateTime.Now;
				oMarshalledProxy = (IdentificationBuoy)Activator.GetObject(typeof(IdentificationBuoy),
				"tcp://" + m_oConnectTo.IP + ":" + m_oConnectTo.Port.ToString() + "/IdentificationBuoy");
				
				//update my users
				oMarshalledProxy.UpdateUserList(m_oBuoy.Users, m_oBuoy.MyUser);
				//update net users
				m_oBuoy.UpdateUserList(oMarshalledProxy.Users, m_oConnectTo);

				oMarshalledProxy = null;
				
				m_bConnectedSuccessfully = true;
				// Set only after both list exchanges finished without an exception.
				m_oConnectTo.Status = enumStatus.Online;
			}
			catch (Exception ex)
			{
				m_sFailureMessage = ex.Message;
				// The texts below are Windows' English ones; the types cover them in any language, and Mono's
				// unreachable peer, which comes as a SocketException or a RemotingException such as "Connection refused".
				if ((ex is SocketException) || (ex is System.Runtime.Remoting.RemotingException) || (ex is ThreadAbortException) ||
					(ex.Message == "A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond") ||
					(ex.Message == "No connection could be made because the target machine actively refused it") ||
					(ex.Message == "Thread was being aborted.") ||
					(ex.Message == "Underlying socket was closed.") ||
					(ex.Message == "An existing connection was forcibly closed by the remote host"))
				{
					// Only these connection-type failures mark the peer Offline and stamp its info
					// time; other exceptions leave Status as it was.
					m_oConnectTo.Status = enumStatus.Offline;
					m_oConnectTo.TimeOfLatestInfo = DateTime.Now;
				}
				// Any other failure ends this attempt too: FailureMessage tells it, and ConnectedSuccessfully stays false.
			}
			// When the thread is aborted, the runtime rethrows the abort at the end of the catch
			// block, so this line is not reached in that case.
			m_bUpdateDone = true;
		}

		/// <summary>
		/// Aborts the worker whether or not the exchange has finished.
		/// </summary>
		public void Dispose()
		{
			m_oUpdateNetworkTieIn.Abort();
			m_oUpdateNetworkTieIn = null;
		}

		#region Getters/Setters

		public bool UpdateDone
		{
			get { return m_bUpdateDone; }
		}

		public bool ConnectedSuccessfully
		{
			get { return m_bConnectedSuccessfully; }
		}

		public User ConnectTo
		{
			get { return m_oConnectTo; }
		}

		public string FailureMessage
		{
			get { return m_sFailureMessage; }
			set { m_sFailureMessage = value; }
		}
		#endregion
	}
}
