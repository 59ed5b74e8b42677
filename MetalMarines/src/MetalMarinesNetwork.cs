using System;
using System.Diagnostics;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectPlay;

using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// Network play, on the application class. From the main menu's network path a
	/// player hosts a game or finds the games at the address set for this machine
	/// (DPLAY_SEARCH_HOST, 127.0.0.1 unless set) and joins one. The lobby lists the players; the
	/// host may add computer players and starts the game: StartGame, then FullGameRefresh with
	/// Game.Serialize. Each player gets an island of the island file with its OwnerSocketID; the
	/// host runs the computer players. Every message the game sends is applied in
	/// OnNetworkDataReceived. A player who quits loses the island; when the host ends the session
	/// the others go back to the main menu. The team screens are built here from the designs in
	/// the GOB table "Forms File".
	/// </summary>
	public partial class MetalMarines
	{
		/// <summary>
		/// Only games of this application are found and joined.
		/// </summary>
		private static Guid m_cNETWORKAPPGUID = new Guid("a1cc4ea3-c89f-4a40-966f-5ee20ffb369b");

		private const string m_cFRM_NETWORKMENU = "NetworkMenuForm";
		private const string m_cFRM_LOBBY = "LobbyForm";
		private const string m_cLBL_NETNOTICE = "lblNetNotice";
		private const string m_cLST_PLAYERS = "lstPlayers";
		private const string m_cTXT_PLAYERNAME = "txtPlayerName";
		private const string m_cBTN_JOINPREFIX = "btnJoin";
		// "Form Name" and "Form Data" (DSForm.Serialize) of the GOB table "Forms File".
		private const string m_cGOB_FORMS_NAME_CLMN = "Form Name";
		private const string m_cGOB_FORMS_DATA_CLMN = "Form Data";

		private bool m_bNetworkHooked = false;
		private bool m_bInNetworkGame = false;
		private string m_sPlayerName = "";
		private long m_nComputerPlayers = 0;
		private DSSortedList m_oGamesFound = new DSSortedList();
		// The team screen a sub-form goes back to (SwitchMenus with bRemember).
		private string m_sMenuToReturnTo = "";
		private string m_sGiveResourcesToGlobalID = "";
		private const double m_cISLANDREFRESHSECONDS = 2;
		private double m_nTimeSinceIslandRefresh = 0;

		#region Network menu and lobby
		/// <summary>
		/// The network path: a name, host a game, find games (each found game adds a join button),
		/// back to the main menu. The peer is made here, so nothing is sent outside network play.
		/// </summary>
		public void ShowNetworkMenu()
		{
			DSForm oMenu = NewMenuForm(m_cFRM_NETWORKMENU, 8);
			DSLabel oNotice = null;

			m_oGameEngine.Forms.Remove(m_cFRM_MAINMENU);
			HookNetwork();
			if (m_oGameEngine.DirectPlay.IsInitialized == false)
				m_oGameEngine.DirectPlay.Initialize(m_cNETWORKAPPGUID, false);
			if (m_sPlayerName.Length == 0)
				m_sPlayerName = Environment.UserName + " " + (Process.GetCurrentProcess().Id % 1000);
			m_oGamesFound.Clear();

			oMenu.AddControl_EditBox(m_cTXT_PLAYERNAME, new Point(20, 20), new Vector2(200, 20), m_sPlayerName);
			oMenu.AddControl_Button("btn1Host", new Point(20, 50), new Vector2(200, 30), "Host Game").Click += new EventHandler(HostGame_Click);
			oMenu.AddControl_Button("btn2Find", new Point(20, 90), new Vector2(200, 30), "Find Games").Click += new EventHandler(FindGames_Click);
			oMenu.AddControl_Button("btn3Back", new Point(20, 130), new Vector2(200, 30), "Back").Click += new EventHandler(NetworkBack_Click);
			oNotice = oMenu.AddControl_Label(m_cLBL_NETNOTICE, new Point(20, 170), new Vector2(200, 20), "");
			oNotice.FontColor = Color.White;
			m_oGameEngine.Forms.Add(oMenu);
		}

		/// <summary>
		/// The network events go to the game once per process; the engine hands them over on the
		/// game thread each frame.
		/// </summary>
		private void HookNetwork()
		{
			if (m_bNetworkHooked)
				return;

			m_bNetworkHooked = true;
			m_oGameEngine.DirectPlay.RegisterDelegate_DataReceived(new DSNetworkWrapper.CallbackDataReceived(OnNetworkDataReceived));
			m_oGameEngine.DirectPlay.RegisterDelegate_PlayerJoined(new DSNetworkWrapper.CallbackPlayerJoined(OnNetworkPlayerJoined));
			m_oGameEngine.DirectPlay.RegisterDelegate_PlayerQuit(new DSNetworkWrapper.CallbackPlayerQuit(OnNetworkPlayerQuit));
			m_oGameEngine.DirectPlay.RegisterDelegate_SessionTerminated(new DSNetworkWrapper.CallbackSessionTerminated(OnNetworkSessionTerminated));
			m_oGameEngine.DirectPlay.RegisterDelegate_GameListUpdate(new DSNetworkWrapper.CallbackGameListUpdate(OnNetworkGameFound));
			m_oGameEngine.DirectPlay.RegisterDelegate_Connection(new DSNetworkWrapper.CallbackConnection(OnNetworkConnection));
			m_oGameEngine.FrameMove += new EventHandler(OnNetworkFrameMove);
		}

		private string ReadPlayerName()
		{
			m_sPlayerName = ((DSEditBox)m_oGameEngine.Forms.GetForm(m_cFRM_NETWORKMENU).GetControl(m_cTXT_PLAYERNAME)).Text;
			return m_sPlayerName;
		}

		private void SetNetworkNotice(string sText)
		{
			((DSLabel)m_oGameEngine.Forms.GetForm(m_cFRM_NETWORKMENU).GetControl(m_cLBL_NETNOTICE)).Label = sText;
		}

		private void HostGame_Click(object sender, EventArgs e)
		{
			string sName = ReadPlayerName();

			m_oGameEngine.DirectPlay.HostGame(m_oGameEngine.DirectPlay.GetServiceProviders()[0], m_cNETWORKAPPGUID, sName + "'s game", sName, m_oGameEngine.DirectPlay.DefaultPort);
			ShowLobby();
		}

		private void FindGames_Click(object sender, EventArgs e)
		{
			ReadPlayerName();
			m_oGameEngine.DirectPlay.CancelGameSearch();
			m_oGameEngine.DirectPlay.FindGames(m_oGameEngine.DirectPlay.GetServiceProviders()[0], m_oGameEngine.DirectPlay.DefaultPort);
			SetNetworkNotice("Searching...");
		}

		/// <summary>
		/// A found game gets a join button under the others, once.
		/// </summary>
		private void OnNetworkGameFound(FindHostsResponseInformation oGame)
		{
			DSForm oMenu = m_oGameEngine.Forms.GetForm(m_cFRM_NETWORKMENU);
			DSButton oButton = null;
			string sKey = oGame.ApplicationDesc.SessionName;

			if (oMenu == null || m_oGamesFound.ContainsKey(sKey))
				return;

			m_oGamesFound.Add(sKey, oGame);
			oButton = oMenu.AddControl_Button(m_cBTN_JOINPREFIX + m_oGamesFound.Count, new Point(20, 160 + 40 * m_oGamesFound.Count), new Vector2(200, 30), "Join " + sKey);
			oButton.UserData = oGame;
			oButton.Click += new EventHandler(JoinGame_Click);
			SetNetworkNotice("");
		}

		private void JoinGame_Click(object sender, EventArgs e)
		{
			m_oGameEngine.DirectPlay.CancelGameSearch();
			m_oGameEngine.DirectPlay.JoinGame((FindHostsResponseInformation)((DSButton)sender).UserData, m_sPlayerName);
			SetNetworkNotice("Joining...");
		}

		private void OnNetworkConnection(ResultCode nCode, string sDescription, bool bConnectionSuccessful)
		{
			if (bConnectionSuccessful)
				ShowLobby();
			else if (m_oGameEngine.Forms.GetForm(m_cFRM_NETWORKMENU) != null)
				SetNetworkNotice("Could not join: " + sDescription);
		}

		private void NetworkBack_Click(object sender, EventArgs e)
		{
			EndNetworkSession();
			ShowMainMenu();
		}

		/// <summary>
		/// The players who have joined; the host adds computer players and starts.
		/// </summary>
		private void ShowLobby()
		{
			DSForm oLobby = NewMenuForm(m_cFRM_LOBBY, 8);

			m_oGameEngine.Forms.Remove(m_cFRM_NETWORKMENU);
			m_nComputerPlayers = 0;
			oLobby.AddControl_ListBox(m_cLST_PLAYERS, new Point(20, 20), new Vector2(200, 160), ListBoxStyle.SingleSelection);
			if (m_oGameEngine.DirectPlay.IAmTheHost)
			{
				oLobby.AddControl_Button("btn1AddComputer", new Point(20, 190), new Vector2(200, 30), "Add Computer").Click += new EventHandler(AddComputer_Click);
				oLobby.AddControl_Button("btn2Start", new Point(20, 230), new Vector2(200, 30), "Start").Click += new EventHandler(StartNetworkGame_Click);
			}
			oLobby.AddControl_Button("btn3Leave", new Point(20, 270), new Vector2(200, 30), "Leave").Click += new EventHandler(NetworkBack_Click);
			m_oGameEngine.Forms.Add(oLobby);
			RefreshLobby();
		}

		private void RefreshLobby()
		{
			DSForm oLobby = m_oGameEngine.Forms.GetForm(m_cFRM_LOBBY);
			DSListBox oList = null;

			if (oLobby == null)
				return;

			oList = (DSListBox)oLobby.GetControl(m_cLST_PLAYERS);
			oList.Clear();
			foreach (DSNetworkPlayer oPlayer in m_oGameEngine.DirectPlay.Players.GetValueList())
				oList.AddItem(oPlayer.Name + (oPlayer.IAmHost ? " (host)" : ""), oPlayer.SocketID);
			for (int i = 1; i <= m_nComputerPlayers; i++)
				oList.AddItem("Computer " + i, null);
		}

		private void AddComputer_Click(object sender, EventArgs e)
		{
			m_nComputerPlayers++;
			RefreshLobby();
		}

		private void OnNetworkPlayerJoined(DSNetworkPlayer oPlayer, bool bUs)
		{
			RefreshLobby();
		}
		#endregion

		#region Starting and ending
		/// <summary>
		/// The host deals the islands of the island file in turn (again from the first once they
		/// run out, each with a new id): one for each player, owned by its socket, then one for each
		/// computer player, whose AI this machine runs. The others get StartGame, then the whole game.
		/// </summary>
		private void StartNetworkGame_Click(object sender, EventArgs e)
		{
			Island oIsland = null;
			AI oAI = null;
			long nIsland = 0;

			NewNetworkGame();
			foreach (DSNetworkPlayer oPlayer in m_oGameEngine.DirectPlay.Players.GetValueList())
			{
				oIsland = DealIsland(nIsland++);
				oIsland.OwnerSocketID = oPlayer.SocketID;
				if (oPlayer.IsMe)
					m_sMyIslandsGlobalID = oIsland.GlobalID;
			}
			for (int i = 1; i <= m_nComputerPlayers; i++)
			{
				oIsland = DealIsland(nIsland++);
				oAI = new AI();
				oAI.Game = m_oGame;
				oAI.App = this;
				oAI.Name = "Computer " + i;
				oAI.AILevel = enumAILevels.Noob;
				oAI.ManagerGlobalID = m_sMyIslandsGlobalID;
				oIsland.AIOwnerGlobalID = oAI.GlobalID;
				m_oGame.AIs.Add(oAI.GlobalID, oAI);
			}

			m_oGameEngine.DirectPlay.SendMsg((long)enumNetMsg.StartGame);
			m_oGameEngine.DirectPlay.SendMsg((long)enumNetMsg.FullGameRefresh, m_oGame.Serialize());
			EnterNetworkGame();
		}

		private void NewNetworkGame()
		{
			m_oGame = new Game();
			m_oGame.App = this;
			m_oGame.GameEngine = m_oGameEngine;
			m_oGame.IslandFileName = System.IO.Path.Combine(m_sDataPath, m_cCAMPAIGNISLANDFILE);
		}

		private Island DealIsland(long nIsland)
		{
			DSSortedList oIslands = Island.LoadIslandFile(m_oGame, m_oGame.IslandFileName);
			Island oIsland = (Island)oIslands.GetByIndex((int)(nIsland % oIslands.Count));

			oIsland.GlobalID = DSMisc.GetGUID();
			oIsland.Color = m_oGame.GetNewIslandColor();
			m_oGame.AddIsland(oIsland);
			return oIsland;
		}

		/// <summary>
		/// Every machine, once the game's islands are in: this machine's island is the one its
		/// socket owns; a window for each island (its own first), the base placement panel, the
		/// shop.
		/// </summary>
		private void EnterNetworkGame()
		{
			Island oIsland = null;
			int nOther = 0;

			m_sMyIslandsGlobalID = m_oGame.GetIslandBySocketID(m_oGameEngine.DirectPlay.LocalSocketID).GlobalID;
			m_bInNetworkGame = true;
			m_oGameEngine.Forms.Remove(m_cFRM_LOBBY);
			m_oSelectedSquares = new DSSortedList();
			m_oGroupsOfSelectedSquares = new DSSortedList();
			SetState(enumStates.InGame);

			for (int i = 0; i < m_oGame.Islands.Count; i++)
			{
				oIsland = (Island)m_oGame.Islands.GetByIndex(i);
				if (oIsland.GlobalID == m_sMyIslandsGlobalID)
					AddIslandForm(oIsland, new Point(130, 90));
				else
				{
					AddIslandForm(oIsland, new Point(580 + 30 * nOther, 90 + 30 * nOther));
					nOther++;
				}
			}
			AddLevelPanels(GetMyIsland().Island);
		}

		/// <summary>
		/// Leaving the lobby or a network game: the peer goes (the others see this player quit, or
		/// the session end when this is the host) and so do the network and team forms.
		/// </summary>
		private void EndNetworkSession()
		{
			m_bInNetworkGame = false;
			m_oGameEngine.DirectPlay.CancelGameSearch();
			m_oGameEngine.DirectPlay.Dispose();
			m_oGameEngine.DirectPlay.DeInitialize();
			foreach (string sForm in new string[] { m_cFRM_NETWORKMENU, m_cFRM_LOBBY, Game.m_cFRM_TEAMDERIVED, Game.m_cFRM_CREATETEAM, Game.m_cFRM_GIVERES })
				m_oGameEngine.Forms.Remove(sForm);
		}

		/// <summary>
		/// The resume menu's way back to the main menu drops the game; a network game then ends
		/// its session too. In a game, the islands managed here are sent to the others every
		/// m_cISLANDREFRESHSECONDS.
		/// </summary>
		public void OnNetworkFrameMove(object sender, EventArgs e)
		{
			if (m_bInNetworkGame && m_oGame == null)
				EndNetworkSession();
			else if (m_bInNetworkGame)
			{
				// Construction, income and rearming run only where an island is managed
				// (Island.Advance), so that machine refreshes the others with the whole island.
				m_nTimeSinceIslandRefresh += ((DSGameEngineArgs)e).ElapsedTime;
				if (m_nTimeSinceIslandRefresh < m_cISLANDREFRESHSECONDS)
					return;
				m_nTimeSinceIslandRefresh = 0;
				foreach (Island oIsland in m_oGame.Islands.GetValueList())
				{
					if (oIsland.IsMyIsland() || (oIsland.AIOwnerGlobalID.Length > 0 && m_oGameEngine.DirectPlay.IAmTheHost))
						SendNetMsg(enumNetMsg.IslandRefresh, oIsland.GlobalID, oIsland.Serialize(false));
				}
			}
		}

		/// <summary>
		/// The host ended the session (or was lost): back to the main menu.
		/// </summary>
		private void OnNetworkSessionTerminated(ResultCode nReason)
		{
			// Our own leaving has already ended the session here.
			if (m_oGameEngine.DirectPlay.IsInitialized == false)
				return;
			if (m_oGame != null)
				BackToMainMenu_Click(this, EventArgs.Empty);
			EndNetworkSession();
			if (m_oGameEngine.Forms.GetForm(m_cFRM_MAINMENU) == null)
				ShowMainMenu();
			((DSLabel)m_oGameEngine.Forms.GetForm(m_cFRM_MAINMENU).GetControl(m_cLBL_MENUNOTICE)).Label = "The host ended the game.";
		}

		/// <summary>
		/// A player who quits loses the island, and the attacks from it and the missiles at it go
		/// (marines at it come home by themselves, Game.Advance).
		/// </summary>
		private void OnNetworkPlayerQuit(DSNetworkPlayer oPlayer)
		{
			Island oIsland = null;

			RefreshLobby();
			if (m_oGame == null)
				return;
			oIsland = m_oGame.GetIslandBySocketID(oPlayer.SocketID);
			if (oIsland == null)
				return;

			for (int i = m_oGame.MissleAttacks.Count - 1; i >= 0; i--)
			{
				MissleAttack oMissle = (MissleAttack)m_oGame.MissleAttacks.GetByIndex(i);
				if (oMissle.SourceIslandGlobalID == oIsland.GlobalID || oMissle.TargetIslandGlobalID == oIsland.GlobalID)
					m_oGame.MissleAttacks.RemoveAt(i);
			}
			for (int i = m_oGame.MetalMarineAttacks.Count - 1; i >= 0; i--)
			{
				if (((MMAttack)m_oGame.MetalMarineAttacks.GetByIndex(i)).SourceIslandGlobalID == oIsland.GlobalID)
					m_oGame.MetalMarineAttacks.RemoveAt(i);
			}
			m_oGame.RemoveIsland(oIsland.GlobalID);
			m_oGameEngine.Forms.Remove(Game.m_cISLANDFORMNAME + oIsland.GlobalID);
			UpdateStatus(Game.m_cALERT_INFO + oPlayer.Name + " has left the game");
		}
		#endregion

		#region Receiving
		/// <summary>
		/// Applies a message another machine sent (the engine drops our own).
		/// </summary>
		public void OnNetworkDataReceived(DSNetworkPlayer oFrom, DSNetworkPacket oPacket)
		{
			enumNetMsg nMsg = (enumNetMsg)oPacket.MsgType;
			Island oIsland = null;

			if (nMsg == enumNetMsg.StartGame)
			{
				NewNetworkGame();
				return;
			}
			if (m_oGame == null)
				return;

			if (nMsg == enumNetMsg.FullGameRefresh)
			{
				m_oGame.DeSerialize(oPacket.GetParamater(0));
				EnterNetworkGame();
			}
			else if (nMsg == enumNetMsg.IslandRefresh)
			{
				oIsland = m_oGame.GetIsland(oPacket.GetParamater(0));
				if (oIsland != null)
				{
					oIsland.DeSerialize(oPacket.GetParamater(1));
					if (oPacket.ParamaterCount > 2)
						ApplyMissleHitVision(oIsland, oPacket.GetParamater(2));
				}
			}
			else if (nMsg == enumNetMsg.MissleAttack)
			{
				MissleAttack oMissle = new MissleAttack();
				oMissle.DeSerialize(oPacket.GetParamater(0));
				if (m_oGame.MissleAttacks.ContainsKey(oMissle.GlobalID) == false)
					m_oGame.MissleAttacks.Add(oMissle.GlobalID, oMissle);
			}
			else if (nMsg == enumNetMsg.MMAttack)
			{
				MMAttack oAttack = new MMAttack();
				oAttack.DeSerialize(oPacket.GetParamater(0));
				if (m_oGame.MetalMarineAttacks.ContainsKey(oAttack.GlobalID))
					((MMAttack)m_oGame.MetalMarineAttacks.GetByKey(oAttack.GlobalID)).DeSerialize(oPacket.GetParamater(0));
				else
				{
					oAttack.Game = m_oGame;
					oAttack.GameEngine = m_oGameEngine;
					m_oGame.MetalMarineAttacks.Add(oAttack.GlobalID, oAttack);
				}
			}
			else if (nMsg == enumNetMsg.MMReturnHome)
			{
				if (m_oGame.MetalMarineAttacks.ContainsKey(oPacket.GetParamater(0)))
					m_oGame.MMAttackIsOver(oPacket.GetParamater(0), Convert.ToBoolean(oPacket.GetParamater(1)));
			}
			else if (nMsg == enumNetMsg.DisbandTeam)
			{
				oIsland = m_oGame.GetIsland(oPacket.GetParamater(0));
				if (oIsland != null)
					ApplyTeamDisband(oIsland);
			}
			else if (nMsg == enumNetMsg.KickFromTeam)
			{
				oIsland = m_oGame.GetIsland(oPacket.GetParamater(0));
				if (oIsland != null)
					ApplyLeaveTeam(oIsland);
			}
			else if (nMsg == enumNetMsg.ApprovePlayer)
			{
				oIsland = m_oGame.GetIsland(oPacket.GetParamater(0));
				if (oIsland != null)
					ApplyPlayerApprove(oIsland);
			}
			else if (nMsg == enumNetMsg.SendingResources)
			{
				oIsland = m_oGame.GetIsland(oPacket.GetParamater(0));
				if (oIsland != null)
				{
					oIsland.Credits += Convert.ToDouble(oPacket.GetParamater(1));
					oIsland.Fuel += Convert.ToDouble(oPacket.GetParamater(2));
					if (oIsland.IsMyIsland())
						UpdateStatus(Game.m_cALERT_MONEY + oFrom.Name + " gave you " + oPacket.GetParamater(1) + " credits and " + oPacket.GetParamater(2) + " fuel");
				}
			}
			else if (nMsg == enumNetMsg.TakingResources)
			{
				oIsland = m_oGame.GetIsland(oPacket.GetParamater(0));
				if (oIsland != null)
				{
					oIsland.Credits -= Convert.ToDouble(oPacket.GetParamater(1));
					oIsland.Fuel -= Convert.ToDouble(oPacket.GetParamater(2));
					oIsland.CreditsSharedUsed += Convert.ToDouble(oPacket.GetParamater(1));
					oIsland.FuelSharedUsed += Convert.ToDouble(oPacket.GetParamater(2));
				}
			}
		}

		/// <summary>
		/// After a missile hit, whoever shares vision with its source sees the squares it struck
		/// as they are now (the target's owner refreshes the others, Game.Advance).
		/// </summary>
		private void ApplyMissleHitVision(Island oTarget, string sMissleRecord)
		{
			MissleAttack oMissle = new MissleAttack();
			Island oSource = null;

			oMissle.DeSerialize(sMissleRecord);
			oSource = m_oGame.GetIsland(oMissle.SourceIslandGlobalID);
			if (oSource != null && m_oGame.HaveSharedVision(oSource, GetMyIsland().Island))
				oTarget.UpdateSquaresICanSeeFromRefresh(oMissle, GetMyIsland().Island);
		}
		#endregion

		#region Sending
		/// <summary>
		/// Broadcasts a message to the others; outside a network game nothing is sent. A message
		/// that can't be sent is dropped: when the host is gone, its SessionTerminated reaches the
		/// game a frame later and still takes the player to the main menu.
		/// </summary>
		private void SendNetMsg(enumNetMsg nMsg, params string[] saParams)
		{
			try
			{
				if (m_bInNetworkGame)
					m_oGameEngine.DirectPlay.SendMsg(new DSNetworkPacket((long)nMsg, saParams));
			}
			catch (Exception) { }
		}
		#endregion

		#region Teams
		/// <summary>
		/// Each machine applies a team change to its copy of the island; the island's owner then
		/// refreshes the others with it.
		/// </summary>
		private void ApplyTeamChange(Island oIsland)
		{
			oIsland.TeamChanged = true;
			if (oIsland.IsMyIsland())
				SendIslandUpdate(oIsland);
		}

		/// <summary>
		/// A kick, or an approved departure: the island is on no team.
		/// </summary>
		private void ApplyLeaveTeam(Island oIsland)
		{
			oIsland.GlobalIDOfPlayerWhoseTeamImOn = "";
			oIsland.TeamJoinApproved = false;
			oIsland.TeamQuitPending = false;
			ApplyTeamChange(oIsland);
		}

		/// <summary>
		/// The leader approves a pending join, or a pending departure under mutual departures.
		/// </summary>
		private void ApplyPlayerApprove(Island oMember)
		{
			if (oMember.TeamQuitPending)
				ApplyLeaveTeam(oMember);
			else
			{
				oMember.TeamJoinApproved = true;
				ApplyTeamChange(oMember);
			}
		}

		private void ApplyTeamDisband(Island oLeader)
		{
			oLeader.TeamSetup = null;
			for (int i = 0; i < m_oGame.Islands.Count; i++)
			{
				if (((Island)m_oGame.Islands.GetByIndex(i)).GlobalIDOfPlayerWhoseTeamImOn == oLeader.GlobalID)
					ApplyLeaveTeam((Island)m_oGame.Islands.GetByIndex(i));
			}
		}

		/// <summary>
		/// The team screen (MMTeamForm), built once per game from the design "frmTeam".
		/// </summary>
		public void ShowTeamScreen()
		{
			MMTeamForm oTeamForm = (MMTeamForm)m_oGameEngine.Forms.GetForm(Game.m_cFRM_TEAMDERIVED);

			if (oTeamForm == null)
			{
				oTeamForm = new MMTeamForm(m_oGameEngine.Forms);
				oTeamForm.ImplimentsForm(LoadFormDesign(Game.m_cFRM_TEAM));
				oTeamForm.Name = Game.m_cFRM_TEAMDERIVED;
				oTeamForm.App = this;
				m_oGameEngine.Forms.Add(oTeamForm);
			}
			SwitchMenus("", Game.m_cFRM_TEAMDERIVED, false);
		}

		private void Teams_Click(object sender, EventArgs e)
		{
			Resume_Click(sender, e);
			ShowTeamScreen();
		}

		private DSForm LoadFormDesign(string sFormName)
		{
			DSForm oDesign = new DSForm(m_oGameEngine.Forms);

			oDesign.DeSerialize((string)Game.GobFile.GetTable(Game.m_cGOB_FORMS_TABLE).FindValue(m_cGOB_FORMS_NAME_CLMN, sFormName, m_cGOB_FORMS_DATA_CLMN));
			return oDesign;
		}

		/// <summary>
		/// A form from its design, made once and then kept (hidden when not in use).
		/// </summary>
		private DSForm GetDesignedForm(string sFormName, EventHandler odOk, string sOkButton)
		{
			DSForm oForm = m_oGameEngine.Forms.GetForm(sFormName);

			if (oForm == null)
			{
				oForm = LoadFormDesign(sFormName);
				((DSButton)oForm.GetControl(sOkButton)).Click += odOk;
				((DSButton)oForm.GetControl("cmdCancel")).Click += new EventHandler(TeamSubFormCancel_Click);
				m_oGameEngine.Forms.Add(oForm);
			}
			return oForm;
		}

		/// <summary>
		/// "frmNewTeam": name, minimum credits and fuel per minute, shared vision, mutual departures.
		/// </summary>
		public void BuildCreateTeamForm(bool bShow)
		{
			DSForm oForm = GetDesignedForm(Game.m_cFRM_CREATETEAM, new EventHandler(CreateTeam_Click), "cmdCreate");

			((DSEditBox)oForm.GetControl("txtTeamName")).Text = GetMyIsland().Island.Name;
			((DSEditBox)oForm.GetControl("txtMinCredits")).Text = "0";
			((DSEditBox)oForm.GetControl("txtMinFuel")).Text = "0";
			oForm.Visible = bShow;
		}

		/// <summary>
		/// The new team's leader is its own approved member, so teammates can draw on its shares.
		/// </summary>
		private void CreateTeam_Click(object sender, EventArgs e)
		{
			DSForm oForm = m_oGameEngine.Forms.GetForm(Game.m_cFRM_CREATETEAM);
			Island oMyIsland = GetMyIsland().Island;
			TeamSetup oTeam = new TeamSetup();

			oTeam.Name = ((DSEditBox)oForm.GetControl("txtTeamName")).Text;
			oTeam.MinCreditsSharedPerMinute = ReadAmount(oForm, "txtMinCredits");
			oTeam.MinFuelSharedPerMinute = ReadAmount(oForm, "txtMinFuel");
			oTeam.SharedVision = ((DSCheckBox)oForm.GetControl("chkSharedVision")).IsChecked;
			oTeam.MutualTeamDeparturesRequired = ((DSCheckBox)oForm.GetControl("chkMutualDepartures")).IsChecked;
			oMyIsland.TeamSetup = oTeam;
			oMyIsland.TeamJoinApproved = true;
			SendIslandUpdate(oMyIsland);
			SwitchMenus(Game.m_cFRM_CREATETEAM, m_sMenuToReturnTo, false);
		}

		/// <summary>
		/// A whole number from an edit box; anything else is 0.
		/// </summary>
		private static long ReadAmount(DSForm oForm, string sEditBox)
		{
			string sText = ((DSEditBox)oForm.GetControl(sEditBox)).Text;

			return DSMisc.IsNumericLong(sText) ? Math.Max(0, Convert.ToInt64(sText)) : 0;
		}

		/// <summary>
		/// "frmGiveResources" for oTarget.
		/// </summary>
		public void BuildGiveResourcesForm(bool bShow, Island oTarget)
		{
			DSForm oForm = GetDesignedForm(Game.m_cFRM_GIVERES, new EventHandler(GiveResources_Click), "cmdGive");

			m_sGiveResourcesToGlobalID = oTarget.GlobalID;
			oForm.Text = "Give to " + oTarget.Name;
			((DSEditBox)oForm.GetControl("txtGiveCredits")).Text = "0";
			((DSEditBox)oForm.GetControl("txtGiveFuel")).Text = "0";
			oForm.Visible = bShow;
		}

		/// <summary>
		/// Moves credits and fuel from this machine's island to the target: SendingResources tells
		/// the others, and this island's refresh shows what it has left.
		/// </summary>
		private void GiveResources_Click(object sender, EventArgs e)
		{
			DSForm oForm = m_oGameEngine.Forms.GetForm(Game.m_cFRM_GIVERES);
			Island oMyIsland = GetMyIsland().Island;
			Island oTarget = m_oGame.GetIsland(m_sGiveResourcesToGlobalID);
			long nCredits = ReadAmount(oForm, "txtGiveCredits");
			long nFuel = ReadAmount(oForm, "txtGiveFuel");

			if (oTarget == null)
				return;
			if (nCredits > oMyIsland.Credits || nFuel > oMyIsland.Fuel)
			{
				UpdateStatus(Game.m_cALERT_INFO + "You do not have that much to give");
				return;
			}

			oMyIsland.Credits -= nCredits;
			oMyIsland.Fuel -= nFuel;
			oTarget.Credits += nCredits;
			oTarget.Fuel += nFuel;
			SendNetMsg(enumNetMsg.SendingResources, oTarget.GlobalID, nCredits.ToString(), nFuel.ToString());
			SendIslandUpdate(oMyIsland);
			UpdateStatus(Game.m_cALERT_MONEY + "You gave " + nCredits + " credits and " + nFuel + " fuel");
			SwitchMenus(Game.m_cFRM_GIVERES, m_sMenuToReturnTo, false);
		}

		private void TeamSubFormCancel_Click(object sender, EventArgs e)
		{
			SwitchMenus(((DSButton)sender).Form.Name, m_sMenuToReturnTo, false);
		}
		#endregion
	}
}
