// Stand-in for Managed DirectX 1.1 DirectPlay (namespace Microsoft.DirectX.DirectPlay), holding only
// the members IxtaLia's DSNetworkWrapper calls. The Peer does the real work over TCP: the host
// listens on its port and relays between the players that joined it; every message is a
// length-prefixed frame, so sends are guaranteed and in order. A search that names no host asks
// the address in the environment variable DPLAY_SEARCH_HOST (127.0.0.1 when unset).
// Events are raised one at a time on the peer's own thread, as the real peer raises them on its
// worker threads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Microsoft.DirectX.DirectPlay
{
    public enum ResultCode
    {
        Success = 0, Aborted, CannotCancel, CannotCreateGroup, CannotCreatePlayer, ConnectionLost, DoesNotExist,
        HostRejectedConnection, HostTerminatedSession, NoConnection, NoHostPlayer, NoResponse, NotAllowed, NotHost,
        NotReady, PlayerAlreadyInGroup, PlayerLost, PlayerNotInGroup, PlayerNotReachable, SessionFull, TimedOut, UserCancel
    }

    [Flags] public enum SyncFlags { PeerInformation = 1 }
    [Flags] public enum ConnectFlags { OkToQueryForAddressing = 1 }
    [Flags] public enum SendFlags { Guaranteed = 1 }

    public struct ApplicationDescription
    {
        public Guid GuidApplication { get; set; }
        public string SessionName { get; set; }
        /// <summary>0 means no limit.</summary>
        public int MaxPlayers { get; set; }
        public int CurrentPlayers { get; internal set; }
    }

    public class Address
    {
        /// <summary>
        /// ServiceProviderTcpIp is internal in this stub, so callers can reach it only through
        /// GetServiceProviders. In the library, Address.ServiceProviderTcpIp is public.
        /// </summary>
        internal static readonly Guid ServiceProviderTcpIp = new Guid("6c7a0f20-54a1-4b8e-9d63-1f0a2c4e8b01");
        public static readonly Guid ServiceProviderModem = new Guid("6c7a0f20-54a1-4b8e-9d63-1f0a2c4e8b02");
        public static readonly Guid ServiceProviderBlueTooth = new Guid("6c7a0f20-54a1-4b8e-9d63-1f0a2c4e8b03");
        public static readonly Guid ServiceProviderSerial = new Guid("6c7a0f20-54a1-4b8e-9d63-1f0a2c4e8b04");

        public Guid ServiceProvider { get; set; }
        /// <summary>Null in a search means the host named by DPLAY_SEARCH_HOST.</summary>
        public string HostName { get; set; }
        public int Port { get; set; }
    }

    public struct PlayerInformation
    {
        public string Name { get; set; }
        public bool Host { get; internal set; }
        public bool Local { get; internal set; }
    }

    public struct ServiceProviderInformation
    {
        public Guid Guid { get; internal set; }
    }

    public class NetworkPacket : IDisposable
    {
        private MemoryStream m_oData = new MemoryStream();

        public NetworkPacket() { }
        internal NetworkPacket(byte[] baData) { m_oData = new MemoryStream(baData); }

        public void Write(string value)
        {
            BinaryWriter oWriter = new BinaryWriter(m_oData, Encoding.UTF8);
            oWriter.Write(value);
            oWriter.Flush();
        }

        public string ReadString() { return new BinaryReader(m_oData, Encoding.UTF8).ReadString(); }

        internal byte[] ToArray() { return m_oData.ToArray(); }

        public void Dispose() { m_oData.Dispose(); }
    }

    public struct PlayerCreatedMessage { public int PlayerID { get; internal set; } }
    public struct PlayerDestroyedMessage { public int PlayerID { get; internal set; } }
    public struct HostMigratedMessage { public int NewHostID { get; internal set; } }
    public struct ReceiveMessage
    {
        public int SenderID { get; internal set; }
        public NetworkPacket ReceiveData { get; internal set; }
    }
    public struct SessionTerminatedMessage { public ResultCode ResultCode { get; internal set; } }
    public struct ConnectCompleteMessage { public ResultCode ResultCode { get; internal set; } }
    public struct AsyncOperationCompleteMessage { public int AsyncOperationHandle { get; internal set; } }
    public struct FindHostResponseMessage
    {
        public ApplicationDescription ApplicationDescription { get; internal set; }
        public Address AddressDevice { get; internal set; }
        public Address AddressSender { get; internal set; }
        public int RoundTripLatencyMs { get; internal set; }
    }

    public class PlayerCreatedEventArgs : EventArgs { public PlayerCreatedMessage Message { get; internal set; } }
    public class PlayerDestroyedEventArgs : EventArgs { public PlayerDestroyedMessage Message { get; internal set; } }
    public class HostMigratedEventArgs : EventArgs { public HostMigratedMessage Message { get; internal set; } }
    public class ReceiveEventArgs : EventArgs { public ReceiveMessage Message { get; internal set; } }
    public class SessionTerminatedEventArgs : EventArgs { public SessionTerminatedMessage Message { get; internal set; } }
    public class ConnectCompleteEventArgs : EventArgs { public ConnectCompleteMessage Message { get; internal set; } }
    public class AsyncOperationCompleteEventArgs : EventArgs { public AsyncOperationCompleteMessage Message { get; internal set; } }
    public class FindHostResponseEventArgs : EventArgs { public FindHostResponseMessage Message { get; internal set; } }

    public delegate void PlayerCreatedEventHandler(object sender, PlayerCreatedEventArgs e);
    public delegate void PlayerDestroyedEventHandler(object sender, PlayerDestroyedEventArgs e);
    public delegate void HostMigratedEventHandler(object sender, HostMigratedEventArgs e);
    public delegate void ReceiveEventHandler(object sender, ReceiveEventArgs e);
    public delegate void SessionTerminatedEventHandler(object sender, SessionTerminatedEventArgs e);
    public delegate void ConnectCompleteEventHandler(object sender, ConnectCompleteEventArgs e);
    public delegate void AsyncOperationCompleteEventHandler(object sender, AsyncOperationCompleteEventArgs e);
    public delegate void FindHostResponseEventHandler(object sender, FindHostResponseEventArgs e);

    /// <summary>
    /// One peer of a session. Player ids are handed out by the host (itself first); 0 addresses
    /// every player, the sender included. The host never migrates, so HostMigrated is never raised.
    /// </summary>
    public class Peer : IDisposable
    {
        // Frame types: search query/answer, join/accept/reject, player added/removed, data, host ends.
        private const byte m_cQUERY = 1, m_cSESSION = 2, m_cJOIN = 3, m_cACCEPT = 4, m_cREJECT = 5,
                           m_cADDED = 6, m_cREMOVED = 7, m_cDATA = 8, m_cTERMINATE = 9;

        public event PlayerCreatedEventHandler PlayerCreated;
        public event PlayerDestroyedEventHandler PlayerDestroyed;
        public event HostMigratedEventHandler HostMigrated;
        public event ReceiveEventHandler Receive;
        public event SessionTerminatedEventHandler SessionTerminated;
        public event ConnectCompleteEventHandler ConnectComplete;
        public event AsyncOperationCompleteEventHandler AsyncOperationComplete;
        public event FindHostResponseEventHandler FindHostResponse;

        private readonly object m_oLock = new object();
        // Every player ever seen, kept after it leaves so late handlers can still read its name.
        private Dictionary<int, PlayerInformation> m_oPlayers = new Dictionary<int, PlayerInformation>();
        private HashSet<int> m_oMembers = new HashSet<int>();          // players in the session now
        private Dictionary<int, Link> m_oLinks = new Dictionary<int, Link>(); // host: one per joined player
        private Link m_oHostLink = null;                               // joined peer: the link to the host
        private TcpListener m_oListener = null;
        private Dictionary<int, ManualResetEvent> m_oSearches = new Dictionary<int, ManualResetEvent>();
        private Dictionary<int, TcpClient> m_oConnects = new Dictionary<int, TcpClient>();
        private ApplicationDescription m_oAppDesc;
        private string m_sOurName = "";
        private int m_nOurID = 0, m_nHostID = 0, m_nNextID = 1, m_nNextHandle = 1;
        private bool m_bDisposed = false;
        private BlockingCollection<Action> m_oEvents = new BlockingCollection<Action>();

        public Peer()
        {
            Start(delegate
            {
                foreach (Action oRaise in m_oEvents.GetConsumingEnumerable())
                {
                    if (oRaise == null) break;
                    try { if (!m_bDisposed) oRaise(); }
                    catch (Exception oExcept) { Trace.WriteLine("DirectPlay stand-in: event handler failed: " + oExcept); }
                }
            });
        }

        #region Session
        /// <summary>Starts a session on oDevice.Port and creates our own player as its host.</summary>
        public void Host(ApplicationDescription oAppDesc, Address oDevice)
        {
            TcpListener oListener = new TcpListener(IPAddress.Any, oDevice.Port);
            oListener.Start();
            lock (m_oLock)
            {
                m_oListener = oListener;
                m_oAppDesc = oAppDesc;
                m_nOurID = m_nHostID = m_nNextID++;
                AddPlayer(m_nOurID, m_sOurName, true);
            }
            Start(AcceptLoop);
        }

        /// <summary>
        /// Asks the host at oHostAddress for its session about once a second until cancelled. Each
        /// answer raises FindHostResponse.
        /// </summary>
        public void FindHosts(ApplicationDescription oAppDesc, Address oHostAddress, Address oDevice, out int asyncHandle)
        {
            ManualResetEvent oStop = new ManualResetEvent(false);
            // A null HostName makes this stub ask one fixed address. The library's TCP/IP provider
            // instead broadcasts the query on the local network. This stub also has no retry count
            // or timeout, so the search runs until it is cancelled or the peer is disposed.
            string sHost = oHostAddress.HostName ?? Environment.GetEnvironmentVariable("DPLAY_SEARCH_HOST") ?? "127.0.0.1";
            int nPort = oHostAddress.Port;
            lock (m_oLock) { asyncHandle = m_nNextHandle++; m_oSearches[asyncHandle] = oStop; }

            Start(delegate
            {
                do
                {
                    try
                    {
                        Stopwatch oWatch = Stopwatch.StartNew();
                        using (TcpClient oClient = new TcpClient())
                        {
                            oClient.Connect(sHost, nPort);
                            Link oLink = new Link(oClient);
                            oLink.Send(w => { w.Write(m_cQUERY); w.Write(oAppDesc.GuidApplication.ToString()); });
                            BinaryReader oAnswer = oLink.Read();
                            if (oAnswer == null || oAnswer.ReadByte() != m_cSESSION) continue;
                            ApplicationDescription oFound = new ApplicationDescription();
                            oFound.GuidApplication = new Guid(oAnswer.ReadString());
                            oFound.SessionName = oAnswer.ReadString();
                            oFound.CurrentPlayers = oAnswer.ReadInt32();
                            oFound.MaxPlayers = oAnswer.ReadInt32();
                            FindHostResponseMessage oMsg = new FindHostResponseMessage();
                            oMsg.ApplicationDescription = oFound;
                            oMsg.AddressSender = new Address { ServiceProvider = Address.ServiceProviderTcpIp, HostName = sHost, Port = nPort };
                            oMsg.AddressDevice = oDevice;
                            oMsg.RoundTripLatencyMs = (int)oWatch.ElapsedMilliseconds;
                            Raise(() => { if (FindHostResponse != null) FindHostResponse(this, new FindHostResponseEventArgs { Message = oMsg }); });
                        }
                    }
                    catch (SocketException) { }   // no host there (yet): ask again
                    catch (IOException) { }
                } while (!oStop.WaitOne(1000) && !m_bDisposed);
            });
        }

        /// <summary>
        /// Joins the session at hostAddress. ConnectComplete reports the result, after the
        /// PlayerCreated events of every player already there and of our own.
        /// </summary>
        public void Connect(ApplicationDescription applicationDescription, Address hostAddress, Address deviceInformation, NetworkPacket userConnectData, out int asyncHandle, ConnectFlags flags)
        {
            TcpClient oClient = new TcpClient();
            int nHandle;
            lock (m_oLock) { nHandle = m_nNextHandle++; m_oConnects[nHandle] = oClient; }
            asyncHandle = nHandle;

            Start(delegate
            {
                Link oLink = null;
                BinaryReader oAnswer = null;
                try
                {
                    oClient.Connect(hostAddress.HostName, hostAddress.Port);
                    oLink = new Link(oClient);
                    // The join frame carries only our name. userConnectData and flags are ignored,
                    // so the host never sees any connect data. DirectPlay, by contrast, passes
                    // connect data to the host.
                    oLink.Send(w => { w.Write(m_cJOIN); w.Write(m_sOurName ?? ""); });
                    oAnswer = oLink.Read();
                }
                catch (Exception) { }
                lock (m_oLock)
                {
                    if (!m_oConnects.Remove(nHandle)) { oClient.Close(); return; }   // cancelled
                    if (oAnswer == null || oAnswer.ReadByte() != m_cACCEPT)
                    {
                        ResultCode nCode = oAnswer == null ? ResultCode.NoConnection : (ResultCode)oAnswer.ReadInt32();
                        oClient.Close();
                        RaiseConnectComplete(nCode);
                        return;
                    }
                    m_oHostLink = oLink;
                    m_oAppDesc = applicationDescription;
                    m_nOurID = oAnswer.ReadInt32();
                    m_nHostID = oAnswer.ReadInt32();
                    for (int i = oAnswer.ReadInt32(); i > 0; i--)
                    {
                        int nID = oAnswer.ReadInt32();
                        AddPlayer(nID, oAnswer.ReadString(), nID == m_nHostID);
                    }
                    RaiseConnectComplete(ResultCode.Success);
                }
                HostLoop(oLink);
            });
        }

        /// <summary>Stops a running search or join. Finished operations are left alone.</summary>
        public void CancelAsyncOperation(int asyncHandle)
        {
            ManualResetEvent oStop;
            TcpClient oClient;
            lock (m_oLock)
            {
                if (m_oSearches.TryGetValue(asyncHandle, out oStop))
                {
                    m_oSearches.Remove(asyncHandle);
                    oStop.Set();
                }
                else if (m_oConnects.TryGetValue(asyncHandle, out oClient))
                {
                    m_oConnects.Remove(asyncHandle);
                    oClient.Close();
                    RaiseConnectComplete(ResultCode.UserCancel);
                }
                else
                    return;
                Raise(() => { if (AsyncOperationComplete != null) AsyncOperationComplete(this, new AsyncOperationCompleteEventArgs { Message = new AsyncOperationCompleteMessage { AsyncOperationHandle = asyncHandle } }); });
            }
        }

        /// <summary>
        /// Sends to one player, or to every player (us included) when playerID is 0. Returns 0,
        /// since sending is done before it returns.
        /// </summary>
        public int SendTo(int playerID, NetworkPacket sendData, int timeout, SendFlags flags)
        {
            // This stub ignores timeout and flags, and every send goes out as a TCP frame, so it
            // is always delivered. The library's SendTo honours the timeout and does not guarantee
            // delivery unless SendFlags.Guaranteed is given.
            byte[] baData = sendData.ToArray();
            lock (m_oLock)
            {
                if (m_oListener != null)
                    Route(m_nOurID, playerID, baData);
                else if (m_oHostLink != null)
                {
                    if (playerID == 0 || playerID == m_nOurID) RaiseReceive(m_nOurID, baData);
                    if (playerID != m_nOurID) m_oHostLink.Send(w => { w.Write(m_cDATA); w.Write(playerID); w.Write(baData.Length); w.Write(baData); });
                }
                else
                    throw new InvalidOperationException("DirectPlay: the peer is not in a session.");
            }
            return 0;
        }
        #endregion

        #region Players
        /// <summary>Sets our name. Set it before Host or Connect; it is not sent afterwards.</summary>
        public void SetPeerInformation(PlayerInformation playerInformation, SyncFlags flags)
        {
            lock (m_oLock)
            {
                m_sOurName = playerInformation.Name;
                if (m_nOurID != 0) AddPlayer(m_nOurID, m_sOurName, m_nOurID == m_nHostID);
            }
        }

        public PlayerInformation GetPeerInformation(int playerID)
        {
            PlayerInformation oInfo;
            lock (m_oLock)
                if (!m_oPlayers.TryGetValue(playerID, out oInfo))
                    throw new ArgumentException("DirectPlay: no player " + playerID + ".");
            oInfo.Local = playerID == m_nOurID;
            return oInfo;
        }

        public ServiceProviderInformation[] GetServiceProviders(bool enumAll)
        {
            // This stub ignores enumAll and always returns a single TCP/IP entry. The library
            // lists the service providers installed on the machine.
            return new ServiceProviderInformation[] { new ServiceProviderInformation { Guid = Address.ServiceProviderTcpIp } };
        }
        #endregion

        /// <summary>Leaves the session; a host ends it for everyone. No events are raised afterwards.</summary>
        public void Dispose()
        {
            lock (m_oLock)
            {
                if (m_bDisposed) return;
                m_bDisposed = true;
                if (m_oListener != null) m_oListener.Stop();
                foreach (Link oLink in m_oLinks.Values) { oLink.TrySend(w => w.Write(m_cTERMINATE)); oLink.Close(); }
                if (m_oHostLink != null) m_oHostLink.Close();
                foreach (ManualResetEvent oStop in m_oSearches.Values) oStop.Set();
                foreach (TcpClient oClient in m_oConnects.Values) oClient.Close();
                m_oSearches.Clear();
                m_oConnects.Clear();
            }
            m_oEvents.Add(null);
        }

        #region Host side
        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient oClient;
                try { oClient = m_oListener.AcceptTcpClient(); }
                catch (Exception) { return; }   // listener stopped
                Start(() => Serve(new Link(oClient)));
            }
        }

        /// <summary>Answers a search, or takes in a joining player and relays what it sends.</summary>
        private void Serve(Link oLink)
        {
            int nID = 0;
            try
            {
                BinaryReader oFrame = oLink.Read();
                if (oFrame == null) return;
                byte nType = oFrame.ReadByte();
                if (nType == m_cQUERY)
                {
                    if (new Guid(oFrame.ReadString()) == m_oAppDesc.GuidApplication)
                        lock (m_oLock)
                            oLink.Send(w => { w.Write(m_cSESSION); w.Write(m_oAppDesc.GuidApplication.ToString()); w.Write(m_oAppDesc.SessionName ?? ""); w.Write(m_oMembers.Count); w.Write(m_oAppDesc.MaxPlayers); });
                    return;
                }
                if (nType != m_cJOIN) return;
                string sName = oFrame.ReadString();
                lock (m_oLock)
                {
                    if (m_bDisposed) return;
                    if (m_oAppDesc.MaxPlayers > 0 && m_oMembers.Count >= m_oAppDesc.MaxPlayers)
                    {
                        oLink.Send(w => { w.Write(m_cREJECT); w.Write((int)ResultCode.SessionFull); });
                        return;
                    }
                    nID = m_nNextID++;
                    AddPlayer(nID, sName, false);
                    oLink.Send(w =>
                    {
                        w.Write(m_cACCEPT); w.Write(nID); w.Write(m_nHostID); w.Write(m_oMembers.Count);
                        foreach (int nMember in m_oMembers) { w.Write(nMember); w.Write(m_oPlayers[nMember].Name ?? ""); }
                    });
                    foreach (Link oOther in m_oLinks.Values)
                        oOther.TrySend(w => { w.Write(m_cADDED); w.Write(nID); w.Write(sName); });
                    m_oLinks[nID] = oLink;
                }
                while ((oFrame = oLink.Read()) != null)
                {
                    if (oFrame.ReadByte() != m_cDATA) continue;
                    int nTarget = oFrame.ReadInt32();
                    byte[] baData = oFrame.ReadBytes(oFrame.ReadInt32());
                    lock (m_oLock) Route(nID, nTarget, baData);
                }
            }
            catch (Exception) { }
            finally
            {
                oLink.Close();
                lock (m_oLock)
                {
                    if (nID != 0 && m_oLinks.Remove(nID) && !m_bDisposed)
                    {
                        RemovePlayer(nID);
                        foreach (Link oOther in m_oLinks.Values)
                            oOther.TrySend(w => { w.Write(m_cREMOVED); w.Write(nID); });
                    }
                }
            }
        }

        /// <summary>Host only, under m_oLock: delivers data from nSender to nTarget (0 = all).</summary>
        private void Route(int nSender, int nTarget, byte[] baData)
        {
            if (nTarget == 0 || nTarget == m_nOurID) RaiseReceive(nSender, baData);
            foreach (KeyValuePair<int, Link> oPair in m_oLinks)
                if ((nTarget == 0 && oPair.Key != nSender) || oPair.Key == nTarget)
                    oPair.Value.TrySend(w => { w.Write(m_cDATA); w.Write(nSender); w.Write(baData.Length); w.Write(baData); });
        }
        #endregion

        #region Joined side
        /// <summary>Reads what the host sends until the session ends or is lost.</summary>
        private void HostLoop(Link oLink)
        {
            ResultCode nReason = ResultCode.ConnectionLost;
            try
            {
                BinaryReader oFrame;
                while ((oFrame = oLink.Read()) != null)
                {
                    byte nType = oFrame.ReadByte();
                    lock (m_oLock)
                    {
                        if (nType == m_cADDED) { int nID = oFrame.ReadInt32(); AddPlayer(nID, oFrame.ReadString(), false); }
                        else if (nType == m_cREMOVED) RemovePlayer(oFrame.ReadInt32());
                        else if (nType == m_cDATA) { int nSender = oFrame.ReadInt32(); RaiseReceive(nSender, oFrame.ReadBytes(oFrame.ReadInt32())); }
                        else if (nType == m_cTERMINATE) nReason = ResultCode.HostTerminatedSession;
                    }
                }
            }
            catch (Exception) { }
            oLink.Close();
            lock (m_oLock)
            {
                if (m_bDisposed) return;
                m_oHostLink = null;
                foreach (int nID in new List<int>(m_oMembers))
                    if (nID != m_nOurID) RemovePlayer(nID);
                Raise(() => { if (SessionTerminated != null) SessionTerminated(this, new SessionTerminatedEventArgs { Message = new SessionTerminatedMessage { ResultCode = nReason } }); });
            }
        }
        #endregion

        #region Helpers (call under m_oLock)
        private void AddPlayer(int nID, string sName, bool bHost)
        {
            PlayerInformation oInfo = new PlayerInformation();
            oInfo.Name = sName;
            oInfo.Host = bHost;
            m_oPlayers[nID] = oInfo;
            if (m_oMembers.Add(nID))
                Raise(() => { if (PlayerCreated != null) PlayerCreated(this, new PlayerCreatedEventArgs { Message = new PlayerCreatedMessage { PlayerID = nID } }); });
        }

        private void RemovePlayer(int nID)
        {
            if (m_oMembers.Remove(nID))
                Raise(() => { if (PlayerDestroyed != null) PlayerDestroyed(this, new PlayerDestroyedEventArgs { Message = new PlayerDestroyedMessage { PlayerID = nID } }); });
        }

        private void RaiseReceive(int nSender, byte[] baData)
        {
            Raise(() => { if (Receive != null) Receive(this, new ReceiveEventArgs { Message = new ReceiveMessage { SenderID = nSender, ReceiveData = new NetworkPacket(baData) } }); });
        }

        private void RaiseConnectComplete(ResultCode nCode)
        {
            Raise(() => { if (ConnectComplete != null) ConnectComplete(this, new ConnectCompleteEventArgs { Message = new ConnectCompleteMessage { ResultCode = nCode } }); });
        }

        private void Raise(Action oRaise)
        {
            if (!m_bDisposed) m_oEvents.Add(oRaise);
        }

        private static void Start(ThreadStart oWork)
        {
            Thread oThread = new Thread(oWork);
            oThread.IsBackground = true;
            oThread.Start();
        }
        #endregion

        /// <summary>One TCP connection carrying length-prefixed frames.</summary>
        private class Link
        {
            private TcpClient m_oClient;
            private NetworkStream m_oStream;

            public Link(TcpClient oClient)
            {
                m_oClient = oClient;
                m_oClient.NoDelay = true;
                m_oStream = oClient.GetStream();
            }

            public void Send(Action<BinaryWriter> oFill)
            {
                MemoryStream oBody = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(oBody, Encoding.UTF8);
                oFill(oWriter);
                oWriter.Flush();
                byte[] baFrame = new byte[4 + oBody.Length];
                BitConverter.GetBytes((int)oBody.Length).CopyTo(baFrame, 0);
                oBody.ToArray().CopyTo(baFrame, 4);
                lock (this) m_oStream.Write(baFrame, 0, baFrame.Length);
            }

            /// <summary>Send to a player that may already be gone; its own reader notices that.</summary>
            public void TrySend(Action<BinaryWriter> oFill)
            {
                try { Send(oFill); } catch (Exception) { }
            }

            /// <summary>The next frame, or null once the other end has closed.</summary>
            public BinaryReader Read()
            {
                byte[] baLength = ReadExactly(4);
                if (baLength == null) return null;
                byte[] baBody = ReadExactly(BitConverter.ToInt32(baLength, 0));
                return baBody == null ? null : new BinaryReader(new MemoryStream(baBody), Encoding.UTF8);
            }

            private byte[] ReadExactly(int nCount)
            {
                byte[] baData = new byte[nCount];
                for (int nDone = 0, nRead; nDone < nCount; nDone += nRead)
                    if ((nRead = m_oStream.Read(baData, nDone, nCount - nDone)) <= 0) return null;
                return baData;
            }

            public void Close() { m_oClient.Close(); }
        }
    }
}
