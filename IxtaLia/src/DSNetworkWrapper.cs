/*
 * Wraps a DirectPlay peer so the game can host, search for, join and leave sessions, keep a keyed
 * list of players and exchange DSNetworkPacket messages without calling DirectPlay directly.
 * Initialize must run first: it creates the peer, hooks its events to the handlers below and
 * starts a background ping thread, and the other methods rely on m_oPeerObject being set.
 * DirectPlay events flow into the handlers, which update m_oPlayerList, m_oUs and
 * m_oPlayerWhoIsHost and then raise the registered callbacks. Outgoing traffic funnels through
 * SendMsg(target, packet), and ping request and reply packets are handled internally instead of
 * reaching the data callback.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Runtime;
using System.Threading;
using System.Timers;
using Microsoft.DirectX.DirectPlay;



namespace IxtaLia
{
    public class DSNetworkWrapper
    {
		
      #region Declarations

		#region Constants
        /// <summary>
        /// System message types for the built-in ping. A request is broadcast by PingAllPlayers
        /// carrying our socket ID, and a reply echoes that ID back so only the requester times it.
        /// They are compared with MsgType only when SystemMessage is set, so game messages can also
        /// use 0 and 1.
        /// </summary>
        private const long m_cPINGPACKETREQUEST = 0;
        private const long m_cPINGPACKETREPLY = 1;
		#endregion

		#region Events exposed to parent object
		/// <summary>
		/// Signatures of the callbacks the owner registers through the RegisterDelegate_ methods;
		/// each is raised from a DirectPlay event handler or from one of the wrapper's raise
		/// methods.
		/// </summary>
		public        delegate void CallbackCanceledGameSearch();
      public        delegate void CallbackConnection(Microsoft.DirectX.DirectPlay.ResultCode oCode, string sDescription, bool bConnectionSuccessful);
      public        delegate void CallbackDataReceived(DSNetworkPlayer oSendingPlayer, DSNetworkPacket oPacket);
      public        delegate void CallbackError(System.Exception oError);
      public        delegate void CallbackGameListUpdate(FindHostsResponseInformation dpGameInfo);
      public        delegate void CallbackHostMigrated(DSNetworkPlayer oNewHost);
      public        delegate void CallbackPlayerJoined(DSNetworkPlayer oPlayerJoined, bool bUs);
      public        delegate void CallbackPlayerQuit(DSNetworkPlayer oPlayerQuit);
      public        delegate void CallbackSessionTerminated(Microsoft.DirectX.DirectPlay.ResultCode nReason);
		private       delegate void PeerCloseCallback();
		#endregion

    #region Object Delegates
        /// <summary>
        /// Multicast callback slots, null until something registers; each raise site checks for
        /// null before invoking.
        /// </summary>
        private CallbackPlayerJoined				m_odDelegate_PlayerJoined = null;
        private CallbackPlayerQuit				   m_odDelegate_PlayerQuit = null;
        private CallbackHostMigrated				m_odDelegate_HostMigrated = null;
        private CallbackDataReceived				m_odDelegate_DataReceived = null;
        private CallbackSessionTerminated				m_odDelegate_SessionTerminated = null;
        private CallbackConnection				m_odDelegate_Connection = null;
        private CallbackGameListUpdate				m_odDelegate_GameListUpdate = null;
        private CallbackCanceledGameSearch				m_odDelegate_CanceledGameSearch = null;
        private CallbackError				m_odDelegate_Error = null;
    #endregion

		#region General
		/// <summary>
		/// Port handed to the connect wizard when Initialize creates it; changing it later does not
		/// reach a wizard that already exists.
		/// </summary>
		private int                         m_nDefaultPort = 2502;
      #endregion

    #region DirectPlay
		private System.Guid                         m_oAppGUID;
      private Microsoft.DirectX.DirectPlay.Peer m_oPeerObject = null;
      private ConnectWizard                  m_oConnectWizard = null;
      private Microsoft.DirectX.DirectPlay.ApplicationDescription m_oAppDesc;
      /// <summary>
      /// Players keyed by DirectPlay socket ID, filled by PlayerJoined and emptied by PlayerQuit
      /// and DeInitialize. The list object itself is the lock used by the ping round and the join
      /// and quit handlers.
      /// </summary>
      private DSSortedList               m_oPlayerList = new DSSortedList();
      /// <summary>
      /// Our own entry in m_oPlayerList, set when DirectPlay reports the local player; null until
      /// then, and reading its SocketID before that point throws.
      /// </summary>
      private DSNetworkPlayer            m_oUs = null;
      private DSNetworkPlayer            m_oPlayerWhoIsHost = null;
      /// <summary>
      /// Read by PingLoop on every cycle; zero means no ping rounds are sent.
      /// </summary>
      private double                        m_nSecondsBetweenPings = 0;
      /// <summary>
      /// Started by each call to the two-argument Initialize and runs PingLoop.
      /// </summary>
      private Thread                     m_oPingThread = null;

    #endregion
      

    #region More direct play

      private Microsoft.DirectX.DirectPlay.Address m_oOurAddress       = null;   // used to store our current listen information...

      private Microsoft.DirectX.DirectPlay.Address m_oSearchingHostAddress = null;   // IP Address we found, for display...
      /// <summary>
      /// Async handles returned by FindHosts and Connect; zero means none is outstanding, and the
      /// cancel methods skip a zero handle.
      /// </summary>
      private int                m_nFindHostHandle = 0;
      private int                m_nConnectHandle  = 0;
      private bool               m_bSearchingForGames = false;
      /// <summary>
      /// Polls m_bConnected while a join is pending.
      /// </summary>
      private System.Timers.Timer   m_oConnectingTimer = null;
		#endregion

      #region Utilities
		private bool m_bConnected                        = false; //were we connected to a game, or canceled out before hand
		#endregion
      #region Initlizer
		private bool m_bHasBeenInitialized               = false;
      #endregion
		#endregion

		#region Construction/destruction
      public DSNetworkWrapper()
		{
		}
		/// <summary>
		/// Disposes the peer and drops the wizard reference; IsInitialized reports false
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			if(m_oPeerObject != null) m_oPeerObject.Dispose();
         m_oPeerObject = null;
         if(m_oConnectWizard != null) m_oConnectWizard = null;
         m_oConnectWizard = null;
		}

		#region Setup

      /// <summary>
      /// Entry point used when the wizard should pick the connection. While m_bHasBeenInitialized
      /// is false it runs the wizard overload; otherwise it returns true without touching the peer.
      /// A failure in the inner call arrives wrapped twice with the same message.
      /// </summary>
      public bool Initialize(System.Guid oAppGUID)
		{
         bool bReturn = false;

         try{
            if(m_bHasBeenInitialized == false)
   				bReturn = Initialize(oAppGUID, true);  //initialize, but go connect to a game with the wizard
            else
               bReturn = true;

            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.Initialize Failed.", oExcept);
			}
			return(bReturn);
		}



      /// <summary>
      /// Creates the peer, subscribes each DirectPlay event the wrapper handles, optionally runs
      /// the connect wizard and then starts the ping thread. The return value reflects only the
      /// wizard: true when it is skipped or StartWizard succeeds. The ping thread starts in both
      /// cases, even when the wizard returns false.
      /// </summary>
      public bool Initialize(System.Guid oAppGUID, bool bUseWizard)
		{
         bool bReturn = false;

         try{
            m_oAppGUID          = oAppGUID;
            m_oPeerObject       = new Microsoft.DirectX.DirectPlay.Peer();

            // Handlers are attached before the wizard or any Host or Connect call, so
            // player-created events for the session, including our own, reach PlayerJoined and set
            // m_oUs.
            m_oPeerObject.PlayerCreated      += new PlayerCreatedEventHandler(PlayerJoined);
            m_oPeerObject.PlayerDestroyed    += new PlayerDestroyedEventHandler(PlayerQuit);
            m_oPeerObject.HostMigrated       += new HostMigratedEventHandler(HostMigrated);
            m_oPeerObject.Receive            += new ReceiveEventHandler(DataReceived);
            m_oPeerObject.SessionTerminated  += new SessionTerminatedEventHandler(SessionTerminated);
            m_oPeerObject.FindHostResponse   += new FindHostResponseEventHandler(FindHostResponseMessage);
            // AsyncOperationComplete is routed to CancelAsync, which only reacts to the find-hosts
            // handle.
            m_oPeerObject.AsyncOperationComplete += new AsyncOperationCompleteEventHandler(CancelAsync);
            m_oPeerObject.ConnectComplete    += new ConnectCompleteEventHandler(ConnectResult);



           if (bUseWizard)
           {
               // The wizard shares our peer object, so a session it connects raises events in the
               // same handlers.
               m_oConnectWizard				= new ConnectWizard(m_oPeerObject, m_oAppGUID, "Chat Peer");
               m_oConnectWizard.DefaultPort	= m_nDefaultPort;
               if (m_oConnectWizard.StartWizard())
               {
                  bReturn = true;
               }
               else
               {
                  bReturn = false;
               }
           }else{
             bReturn = true;
           }

          
            m_oPingThread          = new Thread(new System.Threading.ThreadStart(this.PingLoop));
            // Background, so the endless PingLoop does not keep the process alive once the
            // foreground threads end.
            m_oPingThread.IsBackground = true;
            m_oPingThread.Start();
            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.Initialize Failed.", oExcept);
			}
			return(bReturn);
		}

		/// <summary>
		/// Drops the peer and wizard references and clears the player list. IsInitialized then
		/// reports false, so SendMsg throws and PingAllPlayers does nothing until Initialize runs
		/// again; only Dispose calls Dispose on the peer.
		/// </summary>
		public void DeInitialize()
		{
			try{
            m_oPeerObject   = null;
            m_oConnectWizard  = null;

            m_oPlayerList.Clear();

            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.DeInitialize Failed.", oExcept);
			}
		}

      #endregion

      #region Network Utilities

      /// <summary>
      /// Returns m_oUs.IAmHost. This throws if read before the local player's join event has set
      /// m_oUs.
      /// </summary>
      public virtual bool IAmTheHost
      {
        get
        {
          return (m_oUs.IAmHost == true);
        }
      }

      /// <summary>
      /// Starts an asynchronous connect to a host reported by FindGames. The outcome arrives later
      /// through ConnectResult and the Connection callback, not as a return value, and the handle
      /// is kept so CancelGameJoin can abort the attempt.
      /// </summary>
      public virtual void JoinGame(FindHostsResponseInformation oGame, string sMyPlayerName)
      {
          PlayerInformation player             = new PlayerInformation();
          player.Name                = sMyPlayerName;   //callback from network tells us the new host name as soon as this sets..
          m_oPeerObject.SetPeerInformation(player, SyncFlags.PeerInformation);
          // OkToQueryForAddressing lets DirectPlay ask the user for addressing details missing
          // from the found host's addresses.
          m_oPeerObject.Connect(oGame.ApplicationDesc, oGame.sender, oGame.device, null, out m_nConnectHandle, ConnectFlags.OkToQueryForAddressing);


          // start a timer to tell us when we are connected...
          m_oConnectingTimer = new System.Timers.Timer(100);
          // Each tick runs on a thread-pool thread and checks m_bConnected, which ConnectResult
          // sets; the timer is stopped and released once the connect has succeeded.
          m_oConnectingTimer.Elapsed += new ElapsedEventHandler(this.ConnectingTimer);
          m_oConnectingTimer.Start();
      }


      /// <summary>
      /// Sets our name before hosting so our own join carries it, then starts the session on nPort.
      /// </summary>
      public virtual void HostGame(Microsoft.DirectX.DirectPlay.ServiceProviderInformation oServiceProvider, System.Guid oAppGuid, string sSessionName, string sMyPlayerName, int nPort)
      {
          PlayerInformation player             = new PlayerInformation();
          player.Name                = sMyPlayerName;
          m_oPeerObject.SetPeerInformation(player, SyncFlags.PeerInformation);

          // The session is described only by application GUID and session name; other
          // ApplicationDescription fields keep their defaults.
          m_oAppDesc                 = new ApplicationDescription();
          m_oAppDesc.GuidApplication = oAppGuid;
          m_oAppDesc.SessionName     = sSessionName;
          // The listening address is stored in m_oOurAddress so the Address property reports where
          // we host.
          m_oOurAddress              = new Address();
          m_oOurAddress.ServiceProvider = oServiceProvider.Guid;
          m_oOurAddress.Port         = nPort;
          m_oPeerObject.Host(m_oAppDesc, m_oOurAddress);
      }

      /// <summary>
      /// Searches for games of our application on nPort until CancelGameSearch. Every answer goes to
      /// GameListUpdate.
      /// </summary>
      public void FindGames(Microsoft.DirectX.DirectPlay.ServiceProviderInformation oServiceProvider, int nPort)
      {
          ApplicationDescription oAppDesc  = new ApplicationDescription();
          oAppDesc.GuidApplication   = m_oAppGUID;
          // Here m_oOurAddress is the local device address with only the provider set, while
          // m_oSearchingHostAddress names the provider and port to probe; both are replaced on
          // each search.
          m_oOurAddress              = new Address();
          m_oOurAddress.ServiceProvider = oServiceProvider.Guid;
          m_oSearchingHostAddress    = new Address();
          m_oSearchingHostAddress.ServiceProvider = oServiceProvider.Guid;
          m_oSearchingHostAddress.Port = nPort;
          // The search runs asynchronously: responses arrive through FindHostResponseMessage, and
          // its cancellation or end through CancelAsync.
          m_oPeerObject.FindHosts(oAppDesc, m_oSearchingHostAddress, m_oOurAddress, out m_nFindHostHandle);
          m_bSearchingForGames       = true;
      }


      /// <summary>
      /// Requests cancellation only when a search is running and has a handle. The flag clears at
      /// once, but the CanceledGameSearch callback fires later, from CancelAsync, when DirectPlay
      /// reports the operation complete.
      /// </summary>
      public void CancelGameSearch()
		{
            if ((m_bSearchingForGames == true) && (m_nFindHostHandle != 0))
         {
            m_oPeerObject.CancelAsyncOperation(m_nFindHostHandle);
            m_bSearchingForGames = false;
         }
      }


      /// <summary>
      /// Cancels a pending connect. m_nConnectHandle is not reset here, so a later call passes the
      /// same handle again.
      /// </summary>
      public void CancelGameJoin()
      {
         if (m_nConnectHandle != 0)
         {
            m_oPeerObject.CancelAsyncOperation(m_nConnectHandle);
         }
      }

      /// <summary>
      /// Starts one ping round: every known player gets the same start counter and a zeroed stop
      /// counter, then a single request carrying our socket ID is broadcast. Replies are timed in
      /// DataReceived. It does nothing before our own player exists or after DeInitialize.
      /// </summary>
      public void PingAllPlayers()
      {
         DSNetworkPacket  oPacket   = null;
         DSNetworkPlayer  oPlayer   = null;
      long             nTime     =0;


         if (m_oUs != null && m_oPlayerList != null && IsInitialized)
         {
            nTime = DSMisc.GetQueryPerformanceCounter();
            // Locked because PlayerJoined and PlayerQuit change the list from DirectPlay's threads
            // while this loop indexes it.
            lock(m_oPlayerList)
               for(int i = 0; i < m_oPlayerList.Count ; i++)  //clear out all the ping counters...
               {
                  oPlayer                  = (DSNetworkPlayer) m_oPlayerList.GetByIndex(i);
                  oPlayer.PingStartCounter = nTime;
                  oPlayer.PingStopCounter  = 0;
               }
            // The socket ID travels as a string parameter; peers echo it in their replies so each
            // peer can tell replies to its own pings from those to others.
            oPacket                                = new DSNetworkPacket(m_cPINGPACKETREQUEST, m_oUs.SocketID.ToString());
            oPacket.SystemMessage                  = true;
            this.SendMsg(oPacket);

         }
      }

      /// <summary>
      /// Body of the ping thread; it never returns. With SecondsBetweenPings at zero it re-checks
      /// every 10 seconds without pinging; otherwise it sleeps that long and pings, so 2.5 gives a
      /// 2500 ms sleep. A failed round is reported and the loop carries on.
      /// </summary>
      public void PingLoop()
      {
         while(true)
         {
            if(m_nSecondsBetweenPings == 0)
            {
              System.Threading.Thread.Sleep(10000);
            }
            else
            {
               // The cast truncates toward zero, so 0.0005 seconds gives 0.5 ms and a 0 ms sleep.
               System.Threading.Thread.Sleep((int) (m_nSecondsBetweenPings*1000));
               try{
                  PingAllPlayers();
               }catch(System.Exception oExcept){
                  if(m_odDelegate_Error == null)
                     DSMisc.ShowErrors(new System.Exception("IxtaLia.Network.PingLoop Failed.", oExcept));
                  else
                     m_odDelegate_Error(new System.Exception("IxtaLia.Network.PingLoop Failed.", oExcept));
               }
            }
         }
      }

      public Microsoft.DirectX.DirectPlay.ServiceProviderInformation[] GetServiceProviders()
      {
         // With false, DirectPlay lists only providers available on this machine rather than every
         // registered one.
         return m_oPeerObject.GetServiceProviders(false);
      }

      /// <summary>
      /// Matches sGUID against each provider's Guid.ToString(), which is lowercase with hyphens and
      /// no braces, so the text must be in that form. When nothing matches it returns a new empty
      /// ServiceProviderInformation rather than null, so callers should check its Guid.
      /// </summary>
      public Microsoft.DirectX.DirectPlay.ServiceProviderInformation FindServiceProvider(string sGUID)
      {
         Microsoft.DirectX.DirectPlay.ServiceProviderInformation[] oProviders = this.GetServiceProviders();
         Microsoft.DirectX.DirectPlay.ServiceProviderInformation oFound = new Microsoft.DirectX.DirectPlay.ServiceProviderInformation();

         foreach(Microsoft.DirectX.DirectPlay.ServiceProviderInformation oLoop in oProviders)
         {
            if(oLoop.Guid.ToString().CompareTo(sGUID) == 0)
            {
               oFound = oLoop;
               break;
            }
         }

         return oFound;
      }

      /// <summary>
      /// True for every provider except modem, Bluetooth and serial, so network providers and any
      /// GUID not listed here are treated as needing a port.
      /// </summary>
      public static bool ProviderRequiresPort(System.Guid provider)
      {
         return(   provider != Microsoft.DirectX.DirectPlay.Address.ServiceProviderModem && 
                  provider != Microsoft.DirectX.DirectPlay.Address.ServiceProviderBlueTooth && 
                  provider != Microsoft.DirectX.DirectPlay.Address.ServiceProviderSerial);
      }

      /// <summary>
      /// Copies each host response into a FindHostsResponseInformation and passes it on. A host
      /// that answers several times produces several updates, each stamped with
      /// Environment.TickCount milliseconds, which a receiver can compare to find stale entries.
      /// </summary>
      private void FindHostResponseMessage(object sender, Microsoft.DirectX.DirectPlay.FindHostResponseEventArgs dpMessage)
      {
         FindHostsResponseInformation info = new FindHostsResponseInformation();

         info.ApplicationDesc = dpMessage.Message.ApplicationDescription;
         info.device = dpMessage.Message.AddressDevice;
         info.sender = dpMessage.Message.AddressSender;
         info.RoundTripLatencyMs = dpMessage.Message.RoundTripLatencyMs;
         info.LastFoundTime = Environment.TickCount;
         GameListUpdate(info);
      }


      /// <summary>
      /// Only the find-hosts handle is recognised; other completions are ignored here, since a
      /// connect reports through ConnectComplete. Afterwards the handle is zero, so
      /// CancelGameSearch does nothing until FindGames runs again.
      /// </summary>
      private void CancelAsync(object sender,  Microsoft.DirectX.DirectPlay.AsyncOperationCompleteEventArgs e)
      {
         if (e.Message.AsyncOperationHandle == m_nFindHostHandle)
         {
                 // We canceled the find, so stop looking
            m_bSearchingForGames = false;
         m_nFindHostHandle    = 0;
         CanceledGameSearch();
         }
      }

      private void ConnectResult(object sender, Microsoft.DirectX.DirectPlay.ConnectCompleteEventArgs e)
      {
         // Any result other than Success clears m_bConnected.
         m_bConnected = (e.Message.ResultCode == ResultCode.Success)?true:false;

         Connection(e.Message.ResultCode, MSDXPlayResultCodeToString(e.Message.ResultCode), m_bConnected);
      }

      /// <summary>
      /// Maps the result codes listed below to their names; any other code yields an empty string.
      /// </summary>
      private static string MSDXPlayResultCodeToString(Microsoft.DirectX.DirectPlay.ResultCode oCode)
      {
         string sReturn = "";

         if(oCode == ResultCode.ConnectionLost)
            sReturn = "ConnectionLost";
         else if(oCode == ResultCode.UserCancel)
            sReturn = "UserCancel";
         else if(oCode == ResultCode.TimedOut)
            sReturn = "TimedOut";
         else if(oCode == ResultCode.SessionFull)
            sReturn = "SessionFull";
         else if(oCode == ResultCode.PlayerNotReachable)
            sReturn = "PlayerNotReachable";
         else if(oCode == ResultCode.PlayerNotInGroup)
            sReturn = "PlayerNotInGroup";
         else if(oCode == ResultCode.PlayerLost)
            sReturn = "PlayerLost";
         else if(oCode == ResultCode.PlayerAlreadyInGroup)
            sReturn = "PlayerAlreadyInGroup";
         else if(oCode == ResultCode.NotReady)
            sReturn = "NotReady";
         else if(oCode == ResultCode.NotHost)
            sReturn = "NotHost";
         else if(oCode == ResultCode.NotAllowed)
            sReturn = "NotAllowed";
         else if(oCode == ResultCode.NoResponse)
            sReturn = "NoResponse";
         else if(oCode == ResultCode.NoHostPlayer)
            sReturn = "NoHostPlayer";
         else if(oCode == ResultCode.NoConnection)
            sReturn = "NoConnection";
         else if(oCode == ResultCode.HostTerminatedSession)
            sReturn = "HostTerminatedSession";
         else if(oCode == ResultCode.HostRejectedConnection)
            sReturn = "HostRejectedConnection";
         else if(oCode == ResultCode.DoesNotExist)
            sReturn = "DoesNotExist";
         else if(oCode == ResultCode.CannotCreatePlayer)
            sReturn = "CannotCreatePlayer";
         else if(oCode == ResultCode.CannotCreateGroup)
            sReturn = "CannotCreateGroup";
         else if(oCode == ResultCode.CannotCancel)
            sReturn = "CannotCancel";
         else if(oCode == ResultCode.Aborted)
            sReturn = "Aborted";
         else if(oCode == ResultCode.Success)
            sReturn = "Success";
         return sReturn;
      }

      /// <summary>
      /// Nothing happens until the timer exists and the connect has succeeded.
      /// </summary>
      private void ConnectingTimer(object sender, System.Timers.ElapsedEventArgs e)
      {
         if(m_oConnectingTimer != null)
            if(m_bConnected == true)
         {
            m_oConnectingTimer.Stop();
            m_oConnectingTimer = null;
         }
      }

		#endregion

      #region Peer State/Main Methods

		/// <summary>
		/// The single send path every overload uses. A null target sends to player ID 0, which
		/// DirectPlay treats as all players, so this is how broadcasts go out; otherwise the
		/// target's socket ID is used. Sends are guaranteed and a timeout of 0 means none. Each
		/// failure, including the not-initialized check, surfaces wrapped as SendMsg Failed.
		/// </summary>
		public void SendMsg(DSNetworkPlayer oTargetPlayer, DSNetworkPacket oPacket)
		{
			try{
				if (IsInitialized == false)
						throw new System.Exception("No network connections were found.  Peer object is closed.");
               
            if (oTargetPlayer == null)
               m_oPeerObject.SendTo(0, oPacket.GetPacket(),0,SendFlags.Guaranteed);
            else
               m_oPeerObject.SendTo((int) oTargetPlayer.SocketID, oPacket.GetPacket(),0,SendFlags.Guaranteed);
            
            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
		}

      /// <summary>
      /// Broadcast form: passes a null target.
      /// </summary>
      public void SendMsg(DSNetworkPacket oPacket)
      {
        SendMsg(null, oPacket);
      }


		/// <summary>
		/// These overloads only build a packet with zero to five string parameters and broadcast
		/// it. Because they call a SendMsg that already wraps, their failures come back wrapped
		/// twice.
		/// </summary>
		public void SendMsg(long nMsgType)
		{
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket = new DSNetworkPacket(nMsgType);
            SendMsg(oPacket);
            

            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
		}
		public void SendMsg(long nMsgType, string sParam1)
		{
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1);
            SendMsg(oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
		}



		public void SendMsg(long nMsgType, string sParam1, string sParam2)
		{
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1, sParam2);
            SendMsg(oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
		}

		public void SendMsg(long nMsgType, string sParam1, string sParam2, string sParam3)
		{
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1, sParam2, sParam3);
            SendMsg(oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
		}

		public void SendMsg(long nMsgType, string sParam1, string sParam2, string sParam3, string sParam4)
		{
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1, sParam2, sParam3, sParam4);
            SendMsg(oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
		}

		public void SendMsg(long nMsgType, string sParam1, string sParam2, string sParam3, string sParam4, string sParam5)
		{
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1, sParam2, sParam3, sParam4, sParam5);
            SendMsg(oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
		}

		/// <summary>
		/// Targeted variants; a null player still broadcasts.
		/// </summary>
		public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType)
		{
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType);
            SendMsg(oTargetPlayer, oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
		}

		public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, string sParam1)
		{
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1);
            SendMsg(oTargetPlayer, oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
		}

      public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, string sParam1, string sParam2)
      {
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1, sParam2);
            SendMsg(oTargetPlayer, oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
      }

      public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, string sParam1, string sParam2, string sParam3)
      {
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1, sParam2, sParam3);
            SendMsg(oTargetPlayer, oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
      }

      public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, string sParam1, string sParam2, string sParam3, string sParam4)
      {
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1, sParam2, sParam3, sParam4);
            SendMsg(oTargetPlayer, oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
      }

      public void SendMsg(DSNetworkPlayer oTargetPlayer, long nMsgType, string sParam1, string sParam2, string sParam3, string sParam4, string sParam5)
      {
         DSNetworkPacket oPacket = null;
         
			try{

            oPacket       = new DSNetworkPacket(nMsgType, sParam1, sParam2, sParam3, sParam4, sParam5);
            SendMsg(oTargetPlayer, oPacket);



            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.SendMsg Failed.", oExcept);
			}
      }


      /// <summary>
      /// Looks up by socket ID in m_oPlayerList and returns whatever GetByKey gives; it takes no
      /// lock on the list.
      /// </summary>
      public DSNetworkPlayer GetPlayer(long nSocketID)
      {
         DSNetworkPlayer oReturn = null;
         
			try{

            oReturn      = (DSNetworkPlayer) m_oPlayerList.GetByKey(nSocketID);
            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.GetPlayer Failed.", oExcept);
			}
         return oReturn;
      }

      /// <summary>
      /// Throws NullReferenceException until our own join has set m_oUs.
      /// </summary>
      public long LocalSocketID
      {
        get{return m_oUs.SocketID;}
      }

      /// <summary>
      /// Sets IAmHost on each player to whether it matches nSocketID, so at most one holds it.
      /// m_oPlayerWhoIsHost changes only when a match exists; an unknown ID clears every flag but
      /// keeps the old reference.
      /// </summary>
      private void UpdateHost(long nSocketID)
      {
        try{

         foreach(DSNetworkPlayer oLoop in m_oPlayerList.GetValueList())
         {
            oLoop.IAmHost = oLoop.SocketID == nSocketID;
            if(oLoop.IAmHost == true)
               m_oPlayerWhoIsHost = oLoop;
         }
          //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Network.UpdateHost Failed.", oExcept);
			}
      }

      /// <summary>
      /// Exposes the raw peer for calls the wrapper does not cover; null when not initialized.
      /// </summary>
      public Microsoft.DirectX.DirectPlay.Peer Peer
      {
         get{return m_oPeerObject;}
      }

      public DSNetworkPlayer Me
      {
         get {return m_oUs;}
      }

		#endregion

      #region Event Handlers
		/// <summary>
		/// Builds a DSNetworkPlayer from DirectPlay's peer information and adds it under the list
		/// lock. m_oUs is set before the callback so handlers can use LocalSocketID, but
		/// m_oPlayerWhoIsHost is set after it, so a callback for a joining host still sees the
		/// previous host there. Errors are reported rather than thrown back into DirectPlay.
		/// </summary>
		public virtual void PlayerJoined(object sender, PlayerCreatedEventArgs e)
		{
			PlayerInformation PlayerInfo;
         DSNetworkPlayer     oNewPlayer = null;
         
			try{
				PlayerInfo = m_oPeerObject.GetPeerInformation(e.Message.PlayerID);

            oNewPlayer           = new DSNetworkPlayer();
            oNewPlayer.SocketID  = e.Message.PlayerID;
            oNewPlayer.Name       = PlayerInfo.Name;
            oNewPlayer.IAmHost    = PlayerInfo.Host;
            oNewPlayer.IsMe       = PlayerInfo.Local;
            lock(m_oPlayerList)
					m_oPlayerList.Add(oNewPlayer.SocketID, oNewPlayer);
            

            if(PlayerInfo.Local == true)
               m_oUs = oNewPlayer;
           
            if(m_odDelegate_PlayerJoined!=null) 
               m_odDelegate_PlayerJoined(oNewPlayer, PlayerInfo.Local);
         
            if(oNewPlayer.IAmHost == true)
               m_oPlayerWhoIsHost = oNewPlayer;

			}catch(System.Exception oExcept){
            if(m_odDelegate_Error == null)
   				  DSMisc.ShowErrors(new System.Exception("IxtaLia.Network.PlayerJoined Failed.", oExcept));
            else
               m_odDelegate_Error(new System.Exception("IxtaLia.Network.PlayerJoined Failed.", oExcept));
			}
		}

		/// <summary>
		/// Removes the player under the lock and passes the removed object to the callback, so
		/// handlers can still read its name. If the lookup yields null, reading its SocketID throws
		/// and the error path reports it.
		/// </summary>
		public virtual void PlayerQuit(object sender, PlayerDestroyedEventArgs e)
		{
         DSNetworkPlayer    oPlayer = null;
         try{
        lock(m_oPlayerList)
				{
               oPlayer = GetPlayer(e.Message.PlayerID);
               m_oPlayerList.Remove(oPlayer.SocketID);
           }
           if(m_odDelegate_PlayerQuit!=null) 
               m_odDelegate_PlayerQuit(oPlayer);
			}catch(System.Exception oExcept){
            if(m_odDelegate_Error == null)
				   DSMisc.ShowErrors(new System.Exception("IxtaLia.Network.PlayerQuit Failed.", oExcept));
            else
               m_odDelegate_Error(new System.Exception("IxtaLia.Network.PlayerQuit Failed.", oExcept));
			}
		}
		/// <summary>
		/// Flags are updated before the lookup and callback, so the handler sees IAmTheHost and
		/// PlayerWhoIsHost already reflecting the new host.
		/// </summary>
		public virtual void HostMigrated(object sender, HostMigratedEventArgs e)
		{
         DSNetworkPlayer    oPlayer = null;

			try{
            UpdateHost(e.Message.NewHostID);
            oPlayer = GetPlayer(e.Message.NewHostID);

            if(m_odDelegate_HostMigrated!=null) 
               m_odDelegate_HostMigrated(oPlayer);

			}catch(System.Exception oExcept){
            if(m_odDelegate_Error == null)
   				DSMisc.ShowErrors(new System.Exception("IxtaLia.Network.HostMigrated Failed.", oExcept));
            else
               m_odDelegate_Error(new System.Exception("IxtaLia.Network.HostMigrated Failed.", oExcept));
			}
		}

      /// <summary>
      /// Dispatch for each incoming packet; packets from our own socket ID are dropped. A ping
      /// request is answered with a broadcast reply carrying the requester's ID, and a reply is
      /// timed only when that ID is ours. Other packets go to the data callback with the sender.
      /// Before our own join sets m_oUs, the first check throws and the packet is reported as an
      /// error.
      /// </summary>
      public virtual void DataReceived(int nSenderSocketID, DSNetworkPacket oPacket)
		{
			DSNetworkPlayer oPlayer;
         DSNetworkPacket oReply;

			try{
            if (nSenderSocketID != m_oUs.SocketID)
            {
					oPlayer   = GetPlayer(nSenderSocketID);
               if(oPacket.SystemMessage == true)
               {
                  if(oPacket.MsgType == m_cPINGPACKETREQUEST)
                  {
                     // The reply is broadcast rather than sent to the requester, so every peer
                     // sees it and the ID check below filters it.
                     oReply = new DSNetworkPacket(m_cPINGPACKETREPLY, oPacket.GetParamater(0));
                     oReply.SystemMessage = true;
                     this.SendMsg(oReply);
                  }
                  else if (oPacket.MsgType == m_cPINGPACKETREPLY)
                  {
                     if(Convert.ToInt32(oPacket.GetParamater(0)) == m_oUs.SocketID)
                     {
                        if(oPlayer != null)
                        {
                           oPlayer.PingStopCounter   = DSMisc.GetQueryPerformanceCounter();
                           oPlayer.LastPingTime      = DateTime.Now;
                           // Elapsed ticks divided by ticks per second give seconds: with start
                           // 1,000,000, stop 1,050,000 and frequency 10,000,000 the round trip is
                           // 0.005 s. PingAllPlayers sets one start value for all players, so each
                           // time runs from the same broadcast.
                           oPlayer.LastPingInSeconds = ((double)(oPlayer.PingStopCounter - oPlayer.PingStartCounter)/(double) DSMisc.GetQueryPerformanceFrequency());
                        }
                     }
                  }
               }
               else
               {
                  if(m_odDelegate_DataReceived!=null) 
                     m_odDelegate_DataReceived(oPlayer, oPacket);
               }
				}
			}catch(System.Exception oExcept){
            if(m_odDelegate_Error == null)
				   DSMisc.ShowErrors(new System.Exception("IxtaLia.Network.DataReceived Failed.", oExcept));
            else
               m_odDelegate_Error(new System.Exception("IxtaLia.Network.DataReceived Failed.", oExcept));
			}
		}

      /// <summary>
      /// DirectPlay Receive handler: wraps the event in a packet, dispatches it, then disposes
      /// DirectPlay's receive buffer only after dispatch returns, so the handlers run while it is
      /// still valid.
      /// </summary>
      public virtual void DataReceived(object sender, Microsoft.DirectX.DirectPlay.ReceiveEventArgs e)
      {
         DSNetworkPacket oPacket = null;
         
         
         oPacket = new DSNetworkPacket(e);
         DataReceived(e.Message.SenderID, oPacket);
         e.Message.ReceiveData.Dispose();
      }

		/// <summary>
		/// Forwards DirectPlay's reason code; the peer, the player list and m_oUs are left as they
		/// are.
		/// </summary>
		public virtual void SessionTerminated(object sender, SessionTerminatedEventArgs e)
		{
			try{
            if(m_odDelegate_SessionTerminated!=null) 
   				m_odDelegate_SessionTerminated(e.Message.ResultCode);

			}catch(System.Exception oExcept){
            if(m_odDelegate_Error == null)
   				DSMisc.ShowErrors(new System.Exception("IxtaLia.Network.SessionTerminated Failed.", oExcept));
            else
               m_odDelegate_Error(new System.Exception("IxtaLia.Network.SessionTerminated Failed.", oExcept));
			}
		}

      /// <summary>
      /// Virtual raise methods that a subclass can override to act on the event; each invokes the
      /// registered callback only when one exists.
      /// </summary>
      public virtual void Connection(Microsoft.DirectX.DirectPlay.ResultCode oCode, string sDescription, bool bConnectionSuccessful)
      {
         if(m_odDelegate_Connection!=null) 
	         m_odDelegate_Connection(oCode, sDescription, bConnectionSuccessful);
      }

      public virtual void GameListUpdate(FindHostsResponseInformation oGameInfo)
      {
         if(m_odDelegate_GameListUpdate!=null) 
	         m_odDelegate_GameListUpdate(oGameInfo);
      }

      public virtual void CanceledGameSearch()
      {
         if(m_odDelegate_CanceledGameSearch!=null) 
	         m_odDelegate_CanceledGameSearch();
      }
		#endregion

      #region Register Events
      /// <summary>
      /// Registration uses +=, so several subscribers combine and are called in the order added;
      /// registering the same method twice calls it twice.
      /// </summary>
      public void RegisterDelegate_PlayerJoined(CallbackPlayerJoined odPlayerJoined)
      {
			try{
            m_odDelegate_PlayerJoined += odPlayerJoined;
            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.GameEngine.RegisterDelegate_PlayerJoined Failed.", oExcept);
			}
      }

      public void RegisterDelegate_PlayerQuit(CallbackPlayerQuit odPlayerQuit)
      {
			try{
            m_odDelegate_PlayerQuit += odPlayerQuit;
            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.GameEngine.RegisterDelegate_PlayerQuit Failed.", oExcept);
			}
      }

      public void RegisterDelegate_HostMigrated(CallbackHostMigrated odHostMigrated)
      {
			try{
            m_odDelegate_HostMigrated += odHostMigrated;

            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.GameEngine.RegisterDelegate_HostMigrated Failed.", oExcept);
			}
      }

      public void RegisterDelegate_DataReceived(CallbackDataReceived odDataReceived)
      {
			try{
            m_odDelegate_DataReceived += odDataReceived;
            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.GameEngine.RegisterDelegate_DataReceived Failed.", oExcept);
			}
      }

      public void RegisterDelegate_SessionTerminated(CallbackSessionTerminated odSessionTerminated)
      {
			try{
            m_odDelegate_SessionTerminated += odSessionTerminated;
            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.GameEngine.RegisterDelegate_SessionTerminated Failed.", oExcept);
			}
      }


      public void RegisterDelegate_Connection(CallbackConnection odConnection)
      {
         m_odDelegate_Connection += odConnection;
      }

      public void RegisterDelegate_Error(CallbackError odError)
      {
			try{
            m_odDelegate_Error += odError;
            //*** throws hard exception
			}catch(System.Exception oExcept){
				throw new System.Exception("IxtaLia.Input.RegisterDelegate_Error Failed.", oExcept);
			}
      }

      public void RegisterDelegate_GameListUpdate(CallbackGameListUpdate odGameListUpdate)
      {
         m_odDelegate_GameListUpdate += odGameListUpdate;
      }

      public void RegisterDelegate_CanceledGameSearch(CallbackCanceledGameSearch odCanceledGameSearch)
      {
         m_odDelegate_CanceledGameSearch += odCanceledGameSearch;
      }

      #endregion

      #region Properties

      /// <summary>
      /// Read only when Initialize builds the wizard, so it must be set before Initialize to have
      /// an effect.
      /// </summary>
      public int DefaultPort
      {
         get{return m_nDefaultPort;}
         set{m_nDefaultPort = value;}
      }

      /// <summary>
      /// True exactly while a peer object exists: Initialize sets it, and Dispose and DeInitialize
      /// clear it.
      /// </summary>
      public bool IsInitialized
      {
         get{return m_oPeerObject == null?false:true;}
      }

      /// <summary>
      /// The live list, not a copy; it is also the lock object used inside the wrapper, so callers
      /// enumerating it should lock on it too.
      /// </summary>
      public DSSortedList Players
      {
         get{return m_oPlayerList;}
      }

      /// <summary>
      /// Whichever address HostGame or FindGames last built; null before either runs.
      /// </summary>
      public Microsoft.DirectX.DirectPlay.Address Address
      {
         get{return m_oOurAddress;}
      }

      public bool SearchingForGames
      {
         get{return m_bSearchingForGames;}
      }

      /// <summary>
      /// Takes effect at PingLoop's next cycle, so a change made during a long sleep waits for that
      /// sleep to end.
      /// </summary>
      public double SecondsBetweenPings
      {
         get{return m_nSecondsBetweenPings;}
         set{m_nSecondsBetweenPings = value;}
      }

      /// <summary>
      /// Last player marked as host by PlayerJoined or UpdateHost; PlayerQuit does not clear it.
      /// </summary>
      public DSNetworkPlayer PlayerWhoIsHost
      {
         get{return m_oPlayerWhoIsHost;}
      }




      #endregion
		#endregion
	}
}
