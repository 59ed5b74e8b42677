using System;
using System.Collections;


namespace IxtaLia 
{
    /// <summary>
    ///I wrote this to prevent some concurrency and sync problems i was having between
    /// thread with the purpose of badically queuing the directX threaded messages into
    /// a list so these events could be handled on the main thread. 
    /// <para />
    /// Overview:<p />
    /// 1) The DirectPlay.PlayerCreatedEventHandler, DirectPlay.HostMigratedEventHandler, 
    /// DirectPlay.SessionTerminatedHandler, DirectPlay.GameListUpdateHandler, and 
    /// DirectPlay.ConnectionHandler, had different paramaters than i wanted to 
    /// our event handler, thus i wrote these functions to buffer the events to the 
    /// base founctionality that had the disired paramaters. <p />
    /// 
    /// 
    /// This class buffers events created by DirectX.  All the events created are overridden by this class,
    /// and the event handler functionality is therefore modified.<p />
    /// This file also shows how to subclass DSNetworkWrapper. <para />
    /// </summary>
    public class DSNetworkBuffered : DSNetworkWrapper
	{
        #region Member Variables
        /// <summary>
        /// Queue shared between the DirectPlay callback threads that add events and the thread that
        /// drains it. Every access goes through lock(m_oEvents), and items come out in the order
        /// they were added.
        /// </summary>
        private ArrayList m_oEvents = new ArrayList(); //Stores an array of only top down events. Stores BufferedNetworkEvent(s)
        /// <summary>
        /// Starts true, so a wrapper that has neither hosted nor joined reports IAmTheHost as true.
        /// HostGame sets it to true and JoinGame sets it to false.
        /// </summary>
        private bool m_bIWillBeHostEventually = true; //this is just used in case a player becomes host without knowing it. If so i can just disregard Me.Host and do this.
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DSNetworkBuffered()
		{
		}

        /// <summary>
        /// Overloaded, HostGame Overriden public instancing. Bool m_bIWillBeHostEventually is set to true.
        /// </summary>
        /// <param name="oServiceProvider">ServiceProviderInformation oServiceProvider</param>
        /// <param name="oAppGuid">System.Guid oAppGuid</param>
        /// <param name="sSessionName">string sSessionName</param>
        /// <param name="sMyPlayerName">string sMyPlayerName</param>
        /// <param name="nPort">int nPort</param>
        public override void HostGame(Microsoft.DirectX.DirectPlay.ServiceProviderInformation oServiceProvider, System.Guid oAppGuid, string sSessionName, string sMyPlayerName, int nPort)
        {
            // Set before the base call so IAmTheHost is already true for any event raised while
            // the session is being created.
            m_bIWillBeHostEventually = true;
            base.HostGame(oServiceProvider, oAppGuid, sSessionName, sMyPlayerName, nPort); //do the base functionality
        }

        /// <summary>
        /// Overloaded, JoinGame Overriden public instancing. Bool m_bIWillBeHostEventually is set to false.
        /// </summary>
        /// <param name="oGame">FindHostsResponseInformation</param>
        /// <param name="sMyPlayerName">string sMyPlayerName</param>
        public override void JoinGame(FindHostsResponseInformation oGame, string sMyPlayerName)
        {
            // Set before the base call so a joining client doesn't count itself as host while the
            // join is still under way.
            m_bIWillBeHostEventually = false;
            base.JoinGame(oGame, sMyPlayerName);
        }

        # endregion
        



        #region Methods (public and protected)

        /// <summary>
        /// ProcessBufferedEvents() process's all the events in the buffer, and 
        /// clears the events from the buffer when finished.
        /// </summary>
        public virtual void ProccessBufferedEvents()
        {
        
            // ProccessBufferedEvents must run on the main thread. Each event is handed to the base
            // handler there, so game code never sees a DirectPlay thread.
            BufferedNetworkEvent oEvent = null;

            // Count is read without the lock only as a cheap loop test. It is checked again inside
            // the lock because another thread may change the queue between the two reads.
            while(m_oEvents.Count > 0)
            {
                lock(m_oEvents)
                {
                    if(m_oEvents.Count > 0)
                    {
                        oEvent = (BufferedNetworkEvent) m_oEvents[0];
                        // The event is removed while the lock is held, and it is handled after the
                        // lock is released. A base handler that takes long, or that raises a new
                        // event, therefore doesn't block the network threads that call AddEvent.
                        m_oEvents.RemoveAt(0);
                    }
                    else
                        break;
                }

                //Handle System Event...
                if(oEvent.nEvent == BufferedNetworkEventTypes.enumPlayerJoined)
                {
                    // The sender is passed as null because the original sender is not stored in
                    // the buffered event. Base handlers must not rely on it.
                    base.PlayerJoined(null, (Microsoft.DirectX.DirectPlay.PlayerCreatedEventArgs)oEvent.oVariables[0]);
                }
                else if(oEvent.nEvent == BufferedNetworkEventTypes.enumPlayerQuit)
                {
                    base.PlayerQuit(null, (Microsoft.DirectX.DirectPlay.PlayerDestroyedEventArgs)oEvent.oVariables[0]);
                }
                else if(oEvent.nEvent == BufferedNetworkEventTypes.enumHostMigrated)
                {
                    base.HostMigrated(null, (Microsoft.DirectX.DirectPlay.HostMigratedEventArgs)oEvent.oVariables[0]);
                }
                else if(oEvent.nEvent == BufferedNetworkEventTypes.enumDataReceived)
                {
                    // Slot 0 holds the sender id as a boxed int and slot 1 holds the packet that
                    // was already parsed. This matches the order DataReceived writes them in.
                    base.DataReceived((int)oEvent.oVariables[0], (DSNetworkPacket)oEvent.oVariables[1]);
                }
                else if(oEvent.nEvent == BufferedNetworkEventTypes.enumSessionTerminated)
                {
                    base.SessionTerminated(null, (Microsoft.DirectX.DirectPlay.SessionTerminatedEventArgs) oEvent.oVariables[0]);
                }
                else if(oEvent.nEvent == BufferedNetworkEventTypes.enumConnection)
                {
                    // The three slots must stay in the order Connection writes them: result code,
                    // description, success flag.
                    base.Connection((Microsoft.DirectX.DirectPlay.ResultCode)oEvent.oVariables[0], (string)oEvent.oVariables[1], (bool)oEvent.oVariables[2]);
                }
                else if(oEvent.nEvent == BufferedNetworkEventTypes.enumGameListUpdate)
                {
                    base.GameListUpdate((FindHostsResponseInformation)oEvent.oVariables[0]);
                }
                else if(oEvent.nEvent == BufferedNetworkEventTypes.enumCanceledGameSearch)
                {
                    // This event carries no values, so oVariables is allocated but never read.
                    base.CanceledGameSearch();
                }
            }
        }

        /// <summary>
        /// Virutal Overriden function to buffer the event.  The buffered event is
        /// handed to the base functionality by ProccessBufferedEvents.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void PlayerJoined(object sender, Microsoft.DirectX.DirectPlay.PlayerCreatedEventArgs e)
        {
            // Runs on a DirectPlay thread. It only queues the event args; the base handler runs
            // later from ProccessBufferedEvents.
            BufferedNetworkEvent oEvent = null;

            oEvent = GetNewEvent(BufferedNetworkEventTypes.enumPlayerJoined);
            oEvent.oVariables[0] = e;
            AddEvent(oEvent);
        }

        /// <summary>
        /// Virutal Overriden function to buffer the event.  The buffered event is
        /// handed to the base functionality by ProccessBufferedEvents.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void PlayerQuit(object sender, Microsoft.DirectX.DirectPlay.PlayerDestroyedEventArgs e)
        {
            BufferedNetworkEvent oEvent = null;

            oEvent = GetNewEvent(BufferedNetworkEventTypes.enumPlayerQuit);
            oEvent.oVariables[0] = e;
            AddEvent(oEvent);
        }

        /// <summary>
        /// Virutal Overriden function to buffer the event.  The buffered event is
        /// handed to the base functionality by ProccessBufferedEvents.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void HostMigrated(object sender, Microsoft.DirectX.DirectPlay.HostMigratedEventArgs e)
        {
            BufferedNetworkEvent oEvent = null;

            oEvent = GetNewEvent(BufferedNetworkEventTypes.enumHostMigrated);
            oEvent.oVariables[0] = e;
            AddEvent(oEvent);
        }
        
        /// <summary>
        /// Virutal Overriden function to buffer the event.  The buffered event is
        /// handed to the base functionality by ProccessBufferedEvents.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void DataReceived(object sender, Microsoft.DirectX.DirectPlay.ReceiveEventArgs e)
        {
            //cast and stuff this into DSNetworkPacket so we can process the actual msg 
            //easier, then load the Required items into a BufferedNetworkEvent object 
            //and store that in a buffer. Then let the application handle the even.
            DSNetworkPacket oPacket = null;
            // The packet is parsed here on the network thread, while e is still current. Only the
            // sender id and the parsed packet are queued, never e itself.
            BufferedNetworkEvent oEvent = null;

            oEvent = GetNewEvent(BufferedNetworkEventTypes.enumDataReceived);
            // Throws if the message doesn't parse. In that case nothing is queued for this
            // message.
            oPacket = new DSNetworkPacket(e);
            
            oEvent.oVariables[0] = e.Message.SenderID;  //sender id
            oEvent.oVariables[1] = oPacket; //parsed packet
            AddEvent(oEvent);
        }

        /// <summary>
        /// Virutal Overriden function to buffer the event.  The buffered event is
        /// handed to the base functionality by ProccessBufferedEvents.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void SessionTerminated(object sender, Microsoft.DirectX.DirectPlay.SessionTerminatedEventArgs e)
        {
            BufferedNetworkEvent oEvent = null;

            oEvent = GetNewEvent(BufferedNetworkEventTypes.enumSessionTerminated);
            oEvent.oVariables[0] = e;
            AddEvent(oEvent);
        }

		/// <summary>
		/// Virutal Overriden function to buffer the event.  The buffered event is
		/// handed to the base functionality by ProccessBufferedEvents.
		/// </summary>
		/// <param name="oCode"></param>
		/// <param name="sDescription"></param>
		/// <param name="bConnectionSuccessful"></param>
        public override void Connection(Microsoft.DirectX.DirectPlay.ResultCode oCode, string sDescription, bool bConnectionSuccessful)
        {
            // Connection arrives without DirectPlay event args, so its three values are boxed
            // separately into the object array.
            BufferedNetworkEvent oEvent = null;

            oEvent = GetNewEvent(BufferedNetworkEventTypes.enumConnection);
            oEvent.oVariables[0] = oCode;
            oEvent.oVariables[1] = sDescription;
            oEvent.oVariables[2] = bConnectionSuccessful;
            AddEvent(oEvent);
        }

        /// <summary>
        /// Virutal Overriden function to buffer the event.  The buffered event is
        /// handed to the base functionality by ProccessBufferedEvents.
        /// </summary>
        public override void GameListUpdate(FindHostsResponseInformation oGameInfo)
        {
            BufferedNetworkEvent oEvent = null;

            oEvent = GetNewEvent(BufferedNetworkEventTypes.enumGameListUpdate);   
            oEvent.oVariables[0] = oGameInfo;
            AddEvent(oEvent);
        }

        /// <summary>
        /// Virutal Overriden function to buffer the event.  The buffered event is
        /// handed to the base functionality by ProccessBufferedEvents.
        /// </summary>
        public override void CanceledGameSearch()
        {
            BufferedNetworkEvent oEvent = null;
			
            oEvent = GetNewEvent(BufferedNetworkEventTypes.enumCanceledGameSearch);
            AddEvent(oEvent);
        }                

        #endregion

        #region Methods (private)

        /// <summary>
        /// Create and return a new event.
        /// </summary>
        /// <returns></returns>
        private BufferedNetworkEvent GetNewEvent(BufferedNetworkEventTypes eType)
        {
            BufferedNetworkEvent oEvent = null;

            // Every event gets three slots, the most any type uses (Connection). A new event type
            // that needs more values must raise this size.
            oEvent = new BufferedNetworkEvent();
            oEvent.nEvent = eType;
            oEvent.oVariables = new object[3];

            return oEvent;
        }

        /// <summary>
        /// Thread safe method to add the event to the buffer.
        /// </summary>
        /// <param name="oNewEvent"></param>
        private void AddEvent(BufferedNetworkEvent oNewEvent)
        {
            // Same lock as the dequeue in ProccessBufferedEvents, so adding and removing never
            // overlap.
            lock(m_oEvents)
            {
                m_oEvents.Add(oNewEvent);
            }
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Returns true if theres a chance the client has been host migrated,
        /// otherwise it behaves the same.
        /// </summary>
        public override bool IAmTheHost
        {
            get 
            {
                // True when the player is already host, or is expected to become host. This covers
                // a host whose own player record is not yet flagged as host.
                if((Me != null && Me.IAmHost) || (m_bIWillBeHostEventually == true))
                    return true;
                
                return false;
            }
        }
        
        #endregion


	}
}
