/*
 * Tests the application's network play over loopback against a second engine peer that the test
 * drives itself, covering hosting, joining, session loss, island and attack messages, teams and
 * resource transfers. The constructor builds the application only on the first test and reuses it
 * afterwards, shows the main menu if it is missing, and gives DirectPlay a fresh port. Every wait
 * goes through Pump, which alternates the peer's buffered events with a full application frame
 * until a condition holds or ten seconds pass. Packets reaching the peer collect in a list that
 * ArrivedAtPeer searches, and SendFromPeer runs a few frames after sending so the app has handled
 * the packet before the assertions that follow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IxtaLia;
using MetalMarines;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Xunit;

/// <summary>
/// Network play (issue 9) on 127.0.0.1: the application on one side, and on the other a plain
/// engine peer standing in for the second machine, which sends what the game's own classes
/// serialise. (Game.App is static, so one process holds one application's game.)
/// </summary>
public class NetworkGameTests : Tests.GameDriver, IDisposable
{
	/// <summary>
	/// The peer initializes and hosts with this fixed GUID in every test.
	/// </summary>
	private static readonly Guid m_oAppGuid = new Guid("a1cc4ea3-c89f-4a40-966f-5ee20ffb369b");
	/// <summary>
	/// xUnit builds a new instance for every test, so the application lives in this static field
	/// and only the first constructor creates it.
	/// </summary>
	private static MetalMarines.MetalMarines s_oApp = null;
	private readonly DSNetworkBuffered m_oPeer = new DSNetworkBuffered();
	/// <summary>
	/// Packets the peer received, in arrival order; the DataReceived delegate adds to it while Pump
	/// processes the peer's events. Nothing clears it except a test that does so explicitly.
	/// </summary>
	private readonly List<DSNetworkPacket> m_oAtPeer = new List<DSNetworkPacket>();
	/// <summary>
	/// Sessions the peer's search found; StartHostedGame joins the first one.
	/// </summary>
	private readonly List<FindHostsResponseInformation> m_oGames = new List<FindHostsResponseInformation>();
	/// <summary>
	/// The peer's own copy of the game, built from the FullGameRefresh in StartHostedGame; it stays
	/// null in tests where the peer hosts.
	/// </summary>
	private Game m_oPeerGame = null;

	public NetworkGameTests()
	{
		if (s_oApp == null)
		{
			// A temporary INI that holds only its header line, so every run starts from the same
			// settings.
			string sINIFileName = Path.GetTempFileName();

			File.WriteAllText(sINIFileName, "IxtaLia INI v1.1\n");
			s_oApp = NewApp(sINIFileName);
			// Space skips the splash, as SkipTheSplash does.
			s_oApp.OnKeyboardKeyDown(Key.Space, new bool[256]);
		}
		m_oApp = s_oApp;
		// Three two-second frames, network included, give the app time to reach its menu before
		// the check below.
		for (int i = 0; i < 3; i++)
			Frame(2);
		if (Forms.GetForm("MainMenuForm") == null)
			m_oApp.ShowMainMenu();
		// Each test hosts and searches on a port that was free moments before, rather than one an
		// earlier test's session used.
		m_oApp.DSGameEngine.DirectPlay.DefaultPort = Tests.TestSupport.FreePort();

		m_oPeer.Initialize(m_oAppGuid, false);
		// Both delegates run when Pump processes the peer's buffered events, so the lists change
		// only on the test thread.
		m_oPeer.RegisterDelegate_DataReceived((oFrom, oPacket) => m_oAtPeer.Add(oPacket));
		m_oPeer.RegisterDelegate_GameListUpdate(oGame => m_oGames.Add(oGame));
	}

	public void Dispose()
	{
		// The peer goes first, which ends its session before the app leaves any game still
		// running.
		m_oPeer.Dispose();
		if (m_oApp.GameState == enumStates.InGame)
			ToMainMenu();
		// A zero-length network frame lets the app handle the peer's disposal and the return to
		// the menu before the next test starts.
		m_oApp.OnNetworkFrameMove(m_oApp, new DSGameEngineArgs(0, m_nAppTime));
		// Later tests wait for LobbyForm to appear or look up NetworkMenuForm controls, so a form
		// left over from this test would satisfy those checks too early.
		foreach (string sForm in new string[] { "NetworkMenuForm", "LobbyForm" })
			Forms.Remove(sForm);
	}

	#region Helpers
	// One frame the way DSGameEngine.Run moves it: network events, the forms, then the application.
	protected override void Frame(double nElapsedTime)
	{
		// Buffered network events are handled first, so packets that have arrived take effect in
		// this frame. The base frame then advances m_nAppTime, and the network frame move sees the
		// advanced time.
		m_oApp.DSGameEngine.DirectPlay.ProccessBufferedEvents();
		base.Frame(nElapsedTime);
		m_oApp.OnNetworkFrameMove(m_oApp, new DSGameEngineArgs(nElapsedTime, m_nAppTime));
	}

	private void Pump(Func<bool> oDone)
	{
		// The condition is checked before each pass, so one that already holds returns at once
		// without running a frame. Otherwise each pass processes the peer, runs a 0.01 s app frame
		// and sleeps 10 ms, and the Assert fails the test once ten seconds are gone.
		DateTime dtGiveUp = DateTime.Now.AddSeconds(10);
		while (!oDone())
		{
			Assert.True(DateTime.Now < dtGiveUp, "timed out");
			m_oPeer.ProccessBufferedEvents();
			Frame(0.01);
			Thread.Sleep(10);
		}
	}

	private void ToMainMenu()
	{
		// Escape opens ResumeMenuForm, whose main-menu button takes the app out of the game.
		m_oApp.OnKeyboardKeyDown(Key.Escape, new bool[256]);
		ClickButton("ResumeMenuForm", "btn2MainMenu");
	}

	private DSNetworkPacket ArrivedAtPeer(enumNetMsg nMsg)
	{
		DSNetworkPacket oFound = null;

		// Find returns the first matching packet in arrival order, so an older packet of the same
		// type satisfies this. Tests that need a newer one clear m_oAtPeer first.
		Pump(() => (oFound = m_oAtPeer.Find(o => o.MsgType == (long)nMsg)) != null);
		return oFound;
	}

	private void SendFromPeer(enumNetMsg nMsg, params string[] saParams)
	{
		int nPending = 0;

		m_oPeer.SendMsg(new DSNetworkPacket((long)nMsg, saParams));
		// The app's own frame hands the packet over; wait until its buffer is empty again.
		Thread.Sleep(100);
		// The checks run with nPending at 0, 1, 2 and 3 and are false, then 4 > 3 ends the loop,
		// so exactly four frames run after the 100 ms wait.
		Pump(() => nPending++ > 3);
	}

	/// <summary>
	/// The app hosts through its network menu, the peer finds and joins the game, the host
	/// starts it (with a computer player, whose AI the app runs, if asked); the peer builds its
	/// copy of the game from what it was sent.
	/// </summary>
	private void StartHostedGame(bool bWithComputer = false)
	{
		// Hosting from the network menu uses DirectPlay's DefaultPort, which is the port the peer
		// searches on below.
		m_oApp.ShowNetworkMenu();
		ClickButton("NetworkMenuForm", "btn1Host");
		m_oPeer.FindGames(m_oPeer.GetServiceProviders()[0], m_oApp.DSGameEngine.DirectPlay.DefaultPort);
		Pump(() => m_oGames.Count > 0);
		// The search is stopped before joining the first session found.
		m_oPeer.CancelGameSearch();
		m_oPeer.JoinGame(m_oGames[0], "Peer");
		// Both sides must list two players before the lobby's buttons are used.
		Pump(() => m_oApp.DSGameEngine.DirectPlay.Players.Count == 2 && m_oPeer.Players.Count == 2);
		if (bWithComputer)
			ClickButton("LobbyForm", "btn1AddComputer");
		ClickButton("LobbyForm", "btn2Start");
		m_oPeerGame = new Game();
		// Parameter 0 of FullGameRefresh is the whole serialized game.
		m_oPeerGame.DeSerialize(ArrivedAtPeer(enumNetMsg.FullGameRefresh).GetParamater(0));
	}

	private Island MyIsland
	{
		// The island the app plays as its own.
		get { return m_oApp.GetMyIsland().Island; }
	}

	// The peer's island, as the app holds it and as the peer holds it.
	private Island PeerIsland
	{
		get { return m_oApp.Game.GetIslandBySocketID(m_oPeer.LocalSocketID); }
	}

	private Island PeersOwnIsland
	{
		get { return m_oPeerGame.GetIslandBySocketID(m_oPeer.LocalSocketID); }
	}
	#endregion

	[Fact]
	public void HostJoinStart_EachPlayerGetsAnIslandOwnedByItsSocket()
	{
		List<string> oLobby = new List<string>();

		StartHostedGame();

		// StartGame is the first packet the peer received, ahead of the FullGameRefresh that
		// StartHostedGame waited for.
		Assert.Equal((long)enumNetMsg.StartGame, m_oAtPeer[0].MsgType);
		Assert.Equal(enumStates.InGame, m_oApp.GameState);
		Assert.Equal(2, m_oPeerGame.Islands.Count);
		// Each copy of the game ties an island to its owner's socket: the host's island in the
		// peer's copy has the same GlobalID as the app's own island.
		Assert.Equal(MyIsland.GlobalID, m_oPeerGame.GetIslandBySocketID(m_oApp.DSGameEngine.DirectPlay.LocalSocketID).GlobalID);
		Assert.NotNull(PeersOwnIsland);
		Assert.NotEqual(MyIsland.GlobalID, PeersOwnIsland.GlobalID);
		Assert.NotNull(m_oApp.GetIsland(PeerIsland.GlobalID));
		Assert.NotNull(Forms.GetForm(Game.m_cFRM_BASEPLACE));
	}

	[Fact]
	public void Joining_TheAppFindsTheGameJoinsAndTakesTheIslandItsSocketOwns()
	{
		Game oHostGame = new Game();
		DSSortedList oIslands = null;

		// The peer hosts on the app's DefaultPort, so the app's Find searches where the session
		// is.
		m_oPeer.HostGame(m_oPeer.GetServiceProviders()[0], m_oAppGuid, "Peer's game", "Peer", m_oApp.DSGameEngine.DirectPlay.DefaultPort);
		m_oApp.ShowNetworkMenu();
		ClickButton("NetworkMenuForm", "btn2Find");
		// The first join button appears once a found session is listed.
		Pump(() => Forms.GetForm("NetworkMenuForm").GetControl("btnJoin1") != null);
		ClickButton("NetworkMenuForm", "btnJoin1");
		Pump(() => Forms.GetForm("LobbyForm") != null && m_oPeer.Players.Count == 2);
		// A joiner's lobby has no Start button.
		Assert.Null(Forms.GetForm("LobbyForm").GetControl("btn2Start"));

		// The peer's game is built from the campaign islands: the first island goes to the peer's
		// socket and the second to the app's.
		oIslands = Island.LoadIslandFile(oHostGame, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Campaign.islands"));
		((Island)oIslands.GetByIndex(0)).OwnerSocketID = m_oPeer.LocalSocketID;
		((Island)oIslands.GetByIndex(1)).OwnerSocketID = m_oApp.DSGameEngine.DirectPlay.LocalSocketID;
		oHostGame.AddIsland((Island)oIslands.GetByIndex(0));
		oHostGame.AddIsland((Island)oIslands.GetByIndex(1));
		// StartGame comes before FullGameRefresh, the same order the host test checks at the peer.
		SendFromPeer(enumNetMsg.StartGame);
		SendFromPeer(enumNetMsg.FullGameRefresh, oHostGame.Serialize());

		Assert.Equal(enumStates.InGame, m_oApp.GameState);
		// The app takes as its own the island whose OwnerSocketID matches its socket, which is the
		// second island here.
		Assert.Equal(((Island)oIslands.GetByIndex(1)).GlobalID, m_oApp.MyIslandsGlobalID);
		Assert.Equal(2, m_oApp.Game.Islands.Count);
	}

	[Fact]
	public void HostEndsTheSession_TheJoinerGoesBackToTheMenu()
	{
		// The join test serves as setup, which leaves the peer as host of a running game.
		Joining_TheAppFindsTheGameJoinsAndTakesTheIslandItsSocketOwns();

		// When the host goes, the app must drop the game and DirectPlay and return to its main
		// menu.
		m_oPeer.Dispose();
		Pump(() => m_oApp.GameState == enumStates.MainMenu);

		Assert.Null(m_oApp.Game);
		Assert.False(m_oApp.DSGameEngine.DirectPlay.IsInitialized);
		Assert.NotNull(Forms.GetForm("MainMenuForm"));
	}

	[Fact]
	public void HostGoneBeforeTheSessionsEndIsHandedOver_TheDueIslandRefreshIsDroppedAndTheMenuFollows()
	{
		Joining_TheAppFindsTheGameJoinsAndTakesTheIslandItsSocketOwns();
		// The host's player is looked up while it still exists, so the loop below can send to it.
		DSNetworkPlayer oHost = m_oApp.DSGameEngine.DirectPlay.GetPlayer(m_oPeer.LocalSocketID);
		DateTime dtGiveUp = DateTime.Now.AddSeconds(10);

		// DirectPlay loses the host on its own thread; the app hears of it at its next frame.
		m_oPeer.Dispose();
		// Record.Exception returns null while the send still works, so the loop ends at the first
		// send that throws, once DirectPlay has dropped the host.
		while (Record.Exception(() => m_oApp.DSGameEngine.DirectPlay.SendMsg(oHost, 0)) == null)
		{
			Assert.True(DateTime.Now < dtGiveUp, "timed out");
			Thread.Sleep(10);
		}
		// With two seconds elapsed, an island refresh falls due in this network frame although the
		// host is gone. The test passes only if the app still reaches the main menu.
		m_oApp.OnNetworkFrameMove(m_oApp, new DSGameEngineArgs(2, m_nAppTime));
		Pump(() => m_oApp.GameState == enumStates.MainMenu);
	}

	[Fact]
	public void WonNetworkGame_OffersTheMainMenu_WhichTheHostEndingTheSessionLeavesWorking()
	{
		Joining_TheAppFindsTheGameJoinsAndTakesTheIslandItsSocketOwns();
		// Every island counts as having placed its bases, and a base is put on this island, so the
		// next frame ends the level with the level-over form.
		foreach (Island oIsland in m_oApp.Game.Islands.GetValueList())
			oIsland.BasesPlaced = true;
		MyIsland.SetSquare(Game.m_cGOB_BASE_KEY, 6, 6);
		Frame(0.01);
		Assert.NotNull(Forms.GetForm("LevelOverForm").GetControl("btn1MainMenu"));

		m_oPeer.Dispose();
		Pump(() => m_oApp.GameState == enumStates.MainMenu);
		// After the session ends, the main menu's network button must still open the network menu,
		// with no level-over form left behind.
		ClickButton("MainMenuForm", "btn2NetworkGame");

		Assert.Null(Forms.GetForm("LevelOverForm"));
		Assert.NotNull(Forms.GetForm("NetworkMenuForm"));
	}

	[Fact]
	public void PlayerQuits_TheirIslandIsRemoved()
	{
		StartHostedGame();
		string sPeerIsland = PeerIsland.GlobalID;

		m_oPeer.Dispose();
		// When the peer leaves, the app's game loses the peer's island, leaving one.
		Pump(() => m_oApp.Game.Islands.Count == 1);

		Assert.Null(m_oApp.Game.GetIsland(sPeerIsland));
		// The island is gone both from the game and from the app's own lookup.
		Assert.Null(m_oApp.GetIsland(sPeerIsland));
	}

	[Fact]
	public void IslandRefresh_BuildingsTravelBothWays()
	{
		StartHostedGame();

		MyIsland.SetSquare(Game.m_cGOB_BASE_KEY, 6, 6);
		m_oApp.SendIslandUpdate(MyIsland);
		// IslandRefresh carries the island's GlobalID in parameter 0 and its serialized form in
		// parameter 1, which the peer applies to its copy.
		m_oPeerGame.GetIsland(MyIsland.GlobalID).DeSerialize(ArrivedAtPeer(enumNetMsg.IslandRefresh).GetParamater(1));
		PeersOwnIsland.SetSquare(Game.m_cGOB_BASE_KEY, 7, 5);
		// The peer answers in the same layout for its own island.
		SendFromPeer(enumNetMsg.IslandRefresh, PeersOwnIsland.GlobalID, PeersOwnIsland.Serialize(true));

		Assert.Equal(Game.m_cGOB_BASE_KEY, m_oPeerGame.GetIsland(MyIsland.GlobalID).GetSquare(6, 6).GobBuildingKey);
		Assert.Equal(Game.m_cGOB_BASE_KEY, PeerIsland.GetSquare(7, 5).GobBuildingKey);
	}

	[Fact]
	public void AFinishedBuilding_ReachesTheOthersWithTheNextRefresh()
	{
		StartHostedGame();
		MyIsland.SetSquare(Game.m_cGOB_BASE_KEY, 6, 6);
		// Clearing the list makes ArrivedAtPeer wait for a refresh sent after the building
		// finished, not an earlier one.
		m_oApp.Game.Debug_InstantBuild = true;
		m_oAtPeer.Clear();

		// A 2.5 s frame passes the two-second refresh mark, so the finished building goes out with
		// the periodic refresh.
		Frame(2.5);
		m_oPeerGame.GetIsland(MyIsland.GlobalID).DeSerialize(ArrivedAtPeer(enumNetMsg.IslandRefresh).GetParamater(1));

		Assert.Equal(enumSquareStatus.Built, m_oPeerGame.GetIsland(MyIsland.GlobalID).GetSquare(6, 6).SquareStatus);
	}

	[Fact]
	public void MissleAttack_SentAndReceivedGoesIntoTheMissileList()
	{
		MissleAttack oMissle = new MissleAttack();
		StartHostedGame();

		// The app sends the serialized missile unchanged as parameter 0.
		m_oApp.SendMMMsg(enumNetMsg.MissleAttack, oMissle.Serialize());
		Assert.Equal(oMissle.Serialize(), ArrivedAtPeer(enumNetMsg.MissleAttack).GetParamater(0));
		// The same missile is then retargeted at the app's island and sent from the peer; the app
		// files it in MissleAttacks under its GlobalID.
		oMissle.SourceIslandGlobalID = PeerIsland.GlobalID;
		oMissle.TargetIslandGlobalID = MyIsland.GlobalID;
		oMissle.TargetX = 6;
		oMissle.TargetY = 6;
		SendFromPeer(enumNetMsg.MissleAttack, oMissle.Serialize());

		Assert.Equal(MyIsland.GlobalID, ((MissleAttack)m_oApp.Game.MissleAttacks.GetByKey(oMissle.GlobalID)).TargetIslandGlobalID);
	}

	[Fact]
	public void MissilesLandingInOneTick_OnlyTheIslandsThisMachineRunsAreSentFromHere()
	{
		int nPending = 0;
		StartHostedGame(true);
		// The computer player's island is the one with a non-empty AIOwnerGlobalID.
		Island oComputers = m_oApp.Game.Islands.GetValueList().Cast<Island>().First(o => o.AIOwnerGlobalID != "");

		// Missiles land on the computer's island, whose AI this machine runs, then in the same
		// tick on the peer's island, which only the peer sends.
		foreach (Island oTarget in new Island[] { oComputers, oComputers, PeerIsland })
		{
			MissleAttack oMissle = new MissleAttack();
			// Keys count up from the list's current size, so the three missiles get distinct IDs.
			oMissle.GlobalID = (m_oApp.Game.MissleAttacks.Count + 1).ToString();
			oMissle.SourceIslandGlobalID = MyIsland.GlobalID;
			oMissle.TargetIslandGlobalID = oTarget.GlobalID;
			oMissle.TargetX = 6;
			oMissle.TargetY = 6;
			m_oApp.Game.MissleAttacks.Add(oMissle.GlobalID, oMissle);
		}
		// Two five-second frames let all three missiles land.
		Frame(5);
		Frame(5);
		// This waits for a three-parameter refresh of the computer's island, which this machine
		// sends because it runs that AI.
		Pump(() => m_oAtPeer.Exists(o => o.MsgType == (long)enumNetMsg.IslandRefresh && o.ParamaterCount == 3 && o.GetParamater(0) == oComputers.GlobalID));
		// The extra wait and four frames, counted as in SendFromPeer, let any late refresh arrive
		// before the check that none was sent for the peer's island.
		Thread.Sleep(100);
		Pump(() => nPending++ > 3);

		Assert.Equal(0, m_oApp.Game.MissleAttacks.Count);
		Assert.DoesNotContain(m_oAtPeer, o => o.MsgType == (long)enumNetMsg.IslandRefresh && o.GetParamater(0) == PeerIsland.GlobalID);
	}

	[Fact]
	public void MMAttackAndMMReturnHome_AddUpdateThenEndTheAttack()
	{
		MMAttack oAttack = new MMAttack();
		StartHostedGame();
		// A base on the peer's island at 7,5 is the attack's source square.
		PeerIsland.SetSquare(Game.m_cGOB_BASE_KEY, 7, 5);
		oAttack.SourceIslandGlobalID = PeerIsland.GlobalID;
		oAttack.SourceX = 7;
		oAttack.SourceY = 5;
		oAttack.TargetIslandGlobalID = MyIsland.GlobalID;
		oAttack.MMStrength = 10;

		// A second MMAttack with the same GlobalID updates the stored attack rather than adding
		// one: strength 10, then 4, leaves one entry with 4.
		SendFromPeer(enumNetMsg.MMAttack, oAttack.Serialize());
		oAttack.MMStrength = 4;
		SendFromPeer(enumNetMsg.MMAttack, oAttack.Serialize());
		Assert.Equal(1, m_oApp.Game.MetalMarineAttacks.Count);
		Assert.Equal(4, ((MMAttack)m_oApp.Game.MetalMarineAttacks.GetByKey(oAttack.GlobalID)).MMStrength);
		// The target's owner sends its update every two seconds of the game's clock (Game.Advance).
		typeof(DSGameEngine).GetField("m_dAppTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(m_oApp.DSGameEngine, 3d);
		Frame(0.01);
		// The update's parameter 0 begins with the attack's GlobalID, so only that prefix is
		// compared.
		Assert.Equal(oAttack.GlobalID, ArrivedAtPeer(enumNetMsg.MMAttack).GetParamater(0).Substring(0, oAttack.GlobalID.Length));

		m_oApp.SendMMHome(oAttack, true);
		Assert.Equal(oAttack.GlobalID, ArrivedAtPeer(enumNetMsg.MMReturnHome).GetParamater(0));
		// The peer's MMReturnHome removes the attack, and the source square is no longer armed.
		SendFromPeer(enumNetMsg.MMReturnHome, oAttack.GlobalID, false.ToString());
		Assert.Equal(0, m_oApp.Game.MetalMarineAttacks.Count);
		Assert.False(PeerIsland.GetSquare(7, 5).Armed);
	}

	[Fact]
	public void CreateTeamThroughItsForm_ThenAJoinIsApprovedAndTheMemberPaysFromTheTeam()
	{
		StartHostedGame();
		m_oApp.ShowTeamScreen();
		Frame(0.01);
		// Create Team opens the create form, and Create returns to the team form with this
		// island's TeamSetup made and sent out in a refresh.
		ClickButton(Game.m_cFRM_TEAMDERIVED, "cmdCreateTeam");
		Assert.True(Forms.GetForm(Game.m_cFRM_CREATETEAM).Visible);
		ClickButton(Game.m_cFRM_CREATETEAM, "cmdCreate");
		Assert.True(Forms.GetForm(Game.m_cFRM_TEAMDERIVED).Visible);
		Assert.NotNull(MyIsland.TeamSetup);
		m_oPeerGame.GetIsland(MyIsland.GlobalID).DeSerialize(ArrivedAtPeer(enumNetMsg.IslandRefresh).GetParamater(1));
		Assert.NotNull(m_oPeerGame.GetIsland(MyIsland.GlobalID).TeamSetup);

		// The peer asks to join the app's team and shares 100 credits a minute, sent as its own
		// island refresh.
		PeersOwnIsland.GlobalIDOfPlayerWhoseTeamImOn = MyIsland.GlobalID;
		PeersOwnIsland.CreditsSharedPerMinute = 100;
		SendFromPeer(enumNetMsg.IslandRefresh, PeersOwnIsland.GlobalID, PeersOwnIsland.Serialize(true));
		// The leader picks the pending member's row in the team list (its bullet column), then Approve.
		DSForm oTeamForm = Forms.GetForm(Game.m_cFRM_TEAMDERIVED);
		// At most 40 clicks, at y 100 through 295 in steps of 5; the loop stops at the first one
		// that enables Approve.
		for (int nY = 100; nY < 300 && !oTeamForm.GetControl("cmdApprove").Enabled; nY += 5)
			Click(new Point(oTeamForm.Location.X + 172, oTeamForm.Location.Y + nY), 0);
		Assert.True(oTeamForm.GetControl("cmdApprove").Enabled);
		ClickButton(Game.m_cFRM_TEAMDERIVED, "cmdApprove");
		Assert.Equal(PeerIsland.GlobalID, ArrivedAtPeer(enumNetMsg.ApprovePlayer).GetParamater(0));
		Assert.True(PeerIsland.TeamJoinApproved);

		// The team pays what this island lacks, and the teammate hears what it gave.
		MyIsland.Credits = 0;
		PeerIsland.Credits = 500;
		m_oApp.Game.PayCredits(MyIsland, 40);
		DSNetworkPacket oTaking = ArrivedAtPeer(enumNetMsg.TakingResources);
		Assert.Equal(PeerIsland.GlobalID, oTaking.GetParamater(0));
		Assert.Equal(40, Convert.ToDouble(oTaking.GetParamater(1)));

		// A teammate gives no more than what is left of its share this minute: 60 of its 100
		// credits, and no fuel, as it shares none.
		m_oApp.Game.PayCredits(MyIsland, 150);
		// 500 − 40 − 60 = 400 left on the teammate.
		Assert.Equal(400, PeerIsland.Credits);
		MyIsland.Fuel = 0;
		PeerIsland.Fuel = 100;
		m_oApp.Game.PayFuel(MyIsland, 30);
		Assert.Equal(100, PeerIsland.Fuel);
	}

	[Fact]
	public void KickFromTeamAndDisbandTeam_TheMemberLeavesAndTellsTheOthers()
	{
		StartHostedGame();
		// The app's island is made an approved member of the peer's team.
		PeerIsland.TeamSetup = new TeamSetup();
		MyIsland.GlobalIDOfPlayerWhoseTeamImOn = PeerIsland.GlobalID;
		MyIsland.TeamJoinApproved = true;

		// When kicked, the app clears its membership and announces its island in a refresh.
		SendFromPeer(enumNetMsg.KickFromTeam, MyIsland.GlobalID);
		Assert.Equal("", MyIsland.GlobalIDOfPlayerWhoseTeamImOn);
		Assert.False(MyIsland.TeamJoinApproved);
		Assert.Equal(MyIsland.GlobalID, ArrivedAtPeer(enumNetMsg.IslandRefresh).GetParamater(0));

		MyIsland.GlobalIDOfPlayerWhoseTeamImOn = PeerIsland.GlobalID;
		// Disbanding clears the member's team link and the leader's TeamSetup.
		SendFromPeer(enumNetMsg.DisbandTeam, PeerIsland.GlobalID);
		Assert.Equal("", MyIsland.GlobalIDOfPlayerWhoseTeamImOn);
		Assert.Null(PeerIsland.TeamSetup);

		// The app's own kick and disband carry the island's GlobalID as parameter 0.
		m_oApp.SendTeamKick(PeerIsland);
		Assert.Equal(PeerIsland.GlobalID, ArrivedAtPeer(enumNetMsg.KickFromTeam).GetParamater(0));
		m_oApp.SendTeamDisband(MyIsland);
		Assert.Equal(MyIsland.GlobalID, ArrivedAtPeer(enumNetMsg.DisbandTeam).GetParamater(0));
	}

	[Fact]
	public void SendingAndTakingResources_MoveCreditsAndFuel()
	{
		StartHostedGame();
		MyIsland.Credits = 100;
		MyIsland.Fuel = 50;
		PeerIsland.Credits = 0;

		// The form opens on the peer's island with true, and giving 30 credits moves them at once
		// on both sides.
		m_oApp.StartGiveResourcesForm(true, PeerIsland);
		((DSEditBox)Forms.GetForm(Game.m_cFRM_GIVERES).GetControl("txtGiveCredits")).Text = "30";
		ClickButton(Game.m_cFRM_GIVERES, "cmdGive");
		DSNetworkPacket oSent = ArrivedAtPeer(enumNetMsg.SendingResources);
		// Parameters are the target island, credits and fuel, with fuel "0" since none was
		// entered.
		Assert.Equal(new[] { PeerIsland.GlobalID, "30", "0" }, new[] { oSent.GetParamater(0), oSent.GetParamater(1), oSent.GetParamater(2) });
		Assert.Equal(70, MyIsland.Credits);
		Assert.Equal(30, PeerIsland.Credits);

		// Credits go 70 + 5 = 75, then taking 20 leaves 55; fuel goes 50 + 7 = 57; the 20 taken is
		// counted in CreditsSharedUsed.
		SendFromPeer(enumNetMsg.SendingResources, MyIsland.GlobalID, "5", "7");
		SendFromPeer(enumNetMsg.TakingResources, MyIsland.GlobalID, "20", "0");
		Assert.Equal(55, MyIsland.Credits);
		Assert.Equal(57, MyIsland.Fuel);
		Assert.Equal(20, MyIsland.CreditsSharedUsed);
	}
}
