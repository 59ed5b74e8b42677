/*
 * Tests the engine's buffered network layer alone, with two instances in one process on a fresh
 * loopback port: hosting, finding and joining, messages each way, either side quitting, pinging,
 * search cancel and the wizard setup. Each test gets a new host and joiner initialized with one
 * GUID per run, and delegates collect errors, found sessions and the joiner's connection results.
 * Delegate calls are collected as Pump processes each side's buffered events, failing after ten
 * seconds. HostAndJoin is the setup most tests share, and Dispose releases both sides.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IxtaLia;
using Microsoft.DirectX.DirectPlay;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Two engine network peers on 127.0.0.1: one hosts, the other finds and joins its game. The
    /// test thread plays the game thread and pumps ProccessBufferedEvents, as DSGameEngine does.
    /// </summary>
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// Made once per run; every instance here initializes and hosts with it, so they all belong
        /// to one application.
        /// </summary>
        private static readonly Guid m_oAppGuid = Guid.NewGuid();
        /// <summary>
        /// A port that was free moments before, one per test instance.
        /// </summary>
        private readonly int m_nPort = TestSupport.FreePort();
        private readonly DSNetworkBuffered m_oHost = new DSNetworkBuffered();
        private readonly DSNetworkBuffered m_oJoiner = new DSNetworkBuffered();
        /// <summary>
        /// Errors from both sides; several tests end by asserting it is empty.
        /// </summary>
        private readonly List<Exception> m_oErrors = new List<Exception>();
        private readonly List<FindHostsResponseInformation> m_oGames = new List<FindHostsResponseInformation>();
        /// <summary>
        /// The joiner's connection results, as "description:ok".
        /// </summary>
        private readonly List<string> m_oConnections = new List<string>();

        public NetworkTests()
        {
            foreach (DSNetworkBuffered oNet in new[] { m_oHost, m_oJoiner })
            {
                oNet.Initialize(m_oAppGuid, false);
                oNet.RegisterDelegate_Error(oError => m_oErrors.Add(oError));
            }
            m_oJoiner.RegisterDelegate_GameListUpdate(oGame => m_oGames.Add(oGame));
            m_oJoiner.RegisterDelegate_Connection((nCode, sDescription, bOk) => m_oConnections.Add(sDescription + ":" + bOk));
        }

        public void Dispose()
        {
            m_oHost.Dispose();
            m_oJoiner.Dispose();
        }

        private void Pump(Func<bool> oDone)
        {
            DateTime dtGiveUp = DateTime.Now.AddSeconds(10);
            while (!oDone())
            {
                Assert.True(DateTime.Now < dtGiveUp, "timed out");
                // Both sides are processed on each pass, since a join needs events handled on
                // each.
                m_oHost.ProccessBufferedEvents();
                m_oJoiner.ProccessBufferedEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Hosts, finds the game, joins it, and waits until each side lists both players.</summary>
        private void HostAndJoin()
        {
            m_oHost.HostGame(m_oHost.GetServiceProviders()[0], m_oAppGuid, "Test Session", "Hoster", m_nPort);
            // The joiner searches the port the host listens on, and the search is cancelled before
            // joining the first session found.
            m_oJoiner.FindGames(m_oJoiner.GetServiceProviders()[0], m_nPort);
            Pump(() => m_oGames.Count > 0);
            m_oJoiner.CancelGameSearch();
            m_oJoiner.JoinGame(m_oGames[0], "Joiner");
            // Ready once the joiner has a connection result and both sides list two players.
            Pump(() => m_oConnections.Count > 0 && m_oHost.Players.Count == 2 && m_oJoiner.Players.Count == 2);
        }

        /// <summary>
        /// With two players this is the other side; it is null when none is listed.
        /// </summary>
        private static DSNetworkPlayer Other(DSNetworkWrapper oNet)
        {
            foreach (DSNetworkPlayer oPlayer in oNet.Players.GetValueList())
                if (!oPlayer.IsMe) return oPlayer;
            return null;
        }

        [Fact]
        public void JoinerFindsTheHostedGameJoinsItAndEachSeesTheOther()
        {
            HostAndJoin();

            Assert.Equal("Test Session", m_oGames[0].ApplicationDesc.SessionName);
            // The session was found before the join, when only the host was in it.
            Assert.Equal(1, m_oGames[0].ApplicationDesc.CurrentPlayers);
            Assert.Equal(new[] { "Success:True" }, m_oConnections);
            Assert.True(m_oHost.IAmTheHost);
            Assert.False(m_oJoiner.IAmTheHost);
            Assert.Equal("Joiner", Other(m_oHost).Name);
            Assert.False(Other(m_oHost).IAmHost);
            Assert.Equal("Hoster", Other(m_oJoiner).Name);
            Assert.True(Other(m_oJoiner).IAmHost);
            // PlayerWhoIsHost is the same player object the Players list holds.
            Assert.Same(Other(m_oJoiner), m_oJoiner.PlayerWhoIsHost);
            Assert.Empty(m_oErrors);
        }

        [Fact]
        public void SendMsgFromEachSideArrivesAtTheOtherWithItsTypeAndParameters()
        {
            List<string> oAtHost = new List<string>(), oAtJoiner = new List<string>();
            // Handlers are registered before joining so no message is missed; the host's reads two
            // parameters and the joiner's one, matching the messages sent below.
            m_oHost.RegisterDelegate_DataReceived((oFrom, oPacket) => oAtHost.Add(oFrom.Name + " " + oPacket.MsgType + " " + oPacket.GetParamater(0) + " " + oPacket.GetParamater(1)));
            m_oJoiner.RegisterDelegate_DataReceived((oFrom, oPacket) => oAtJoiner.Add(oFrom.Name + " " + oPacket.MsgType + " " + oPacket.GetParamater(0)));
            HostAndJoin();

            // Without a player the message goes to the other side; with one it targets that
            // player.
            m_oJoiner.SendMsg(7, "a", "b");
            m_oHost.SendMsg(Other(m_oHost), 9, "x");
            Pump(() => oAtHost.Count > 0 && oAtJoiner.Count > 0);

            Assert.Equal(new[] { "Joiner 7 a b" }, oAtHost);
            Assert.Equal(new[] { "Hoster 9 x" }, oAtJoiner);
            Assert.Empty(m_oErrors);
        }

        [Fact]
        public void WhenTheJoinerQuitsTheHostGetsPlayerQuit()
        {
            List<string> oQuit = new List<string>();
            m_oHost.RegisterDelegate_PlayerQuit(oPlayer => oQuit.Add(oPlayer.Name));
            HostAndJoin();

            // Disposing the joiner makes the host report it quit and drop to one player.
            m_oJoiner.Dispose();
            Pump(() => oQuit.Count > 0);

            Assert.Equal(new[] { "Joiner" }, oQuit);
            Assert.Equal(1, m_oHost.Players.Count);
        }

        [Fact]
        public void WhenTheHostQuitsTheJoinerLosesItAndTheSession()
        {
            List<string> oQuit = new List<string>();
            List<ResultCode> oEnded = new List<ResultCode>();
            m_oJoiner.RegisterDelegate_PlayerQuit(oPlayer => oQuit.Add(oPlayer.Name));
            m_oJoiner.RegisterDelegate_SessionTerminated(nReason => oEnded.Add(nReason));
            HostAndJoin();

            // The joiner gets PlayerQuit for the host and exactly one SessionTerminated with
            // HostTerminatedSession.
            m_oHost.Dispose();
            Pump(() => oEnded.Count > 0);

            Assert.Equal(new[] { "Hoster" }, oQuit);
            Assert.Equal(ResultCode.HostTerminatedSession, Assert.Single(oEnded));
        }

        [Fact]
        public void PingThatCannotBeSentGoesToTheErrorDelegateAndPingingEndsWithDeInitialize()
        {
            DSNetworkBuffered oPinger = new DSNetworkBuffered();
            List<Exception> oPingErrors = new List<Exception>();
            // The ping interval is set before Initialize.
            oPinger.SecondsBetweenPings = 0.05;
            oPinger.Initialize(m_oAppGuid, false);
            // The list is locked on every add and read, since the pinger's errors are added and
            // checked from different code paths.
            oPinger.RegisterDelegate_Error(oError => { lock (oPingErrors) oPingErrors.Add(oError); });
            try
            {
                m_oHost.HostGame(m_oHost.GetServiceProviders()[0], m_oAppGuid, "Test Session", "Hoster", m_nPort);
                m_oJoiner.FindGames(m_oJoiner.GetServiceProviders()[0], m_nPort);
                Pump(() => m_oGames.Count > 0);
                m_oJoiner.CancelGameSearch();
                oPinger.JoinGame(m_oGames[0], "Pinger");
                // The pinger is not one of the pair Pump processes, so the condition processes its
                // events itself.
                Pump(() => { oPinger.ProccessBufferedEvents(); return oPinger.Players.Count == 2; });

                m_oHost.Dispose();   // the pinger's sends fail from here on
                Pump(() => { lock (oPingErrors) return oPingErrors.Count > 0; });
                Assert.Equal("IxtaLia.Network.PingLoop Failed.", oPingErrors[0].Message);

                // After DeInitialize, 100 ms lets a ping already under way report; the list is
                // cleared, and 300 ms, six intervals, without a new error shows the pinging has
                // stopped.
                oPinger.DeInitialize();
                Thread.Sleep(100);
                lock (oPingErrors) oPingErrors.Clear();
                Thread.Sleep(300);
                lock (oPingErrors) Assert.Empty(oPingErrors);
            }
            finally
            {
                oPinger.Dispose();
            }
        }

        [Fact]
        public void CancelGameSearchEndsTheSearch()
        {
            bool bCanceled = false;
            m_oJoiner.RegisterDelegate_CanceledGameSearch(() => bCanceled = true);
            m_oJoiner.FindGames(m_oJoiner.GetServiceProviders()[0], m_nPort);
            // The search counts as running straight after FindGames.
            Assert.True(m_oJoiner.SearchingForGames);

            m_oJoiner.CancelGameSearch();
            // Cancelling fires the CanceledGameSearch delegate and ends the search with no session
            // found, as nothing hosts here.
            Pump(() => bCanceled);

            Assert.False(m_oJoiner.SearchingForGames);
            Assert.Empty(m_oGames);
        }

        [Fact]
        public void InitializeWithTheWizardLeavesASessionOthersFind()
        {
            DSNetworkBuffered oWizardHost = new DSNetworkBuffered();
            // The port is set before Initialize so the joiner's search on m_nPort finds this
            // session.
            oWizardHost.DefaultPort = m_nPort;
            try
            {
                // The one-argument Initialize runs the wizard, which leaves a session named "Chat
                // Peer" that others can find.
                Assert.True(oWizardHost.Initialize(m_oAppGuid));
                m_oJoiner.FindGames(m_oJoiner.GetServiceProviders()[0], m_nPort);
                Pump(() => m_oGames.Count > 0);
                Assert.Equal("Chat Peer", m_oGames[0].ApplicationDesc.SessionName);
            }
            finally
            {
                oWizardHost.Dispose();
            }
        }
    }
}
