using System;
using System.Drawing;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// The application form. It derives directly from DSWinForm, since the engine hooks the cursor
	/// and window messages only for that exact base type. It runs the engine on itself, drives the
	/// top-level states from the engine's events, and holds what the game's forms and Game call on
	/// the application: the current state, the player's island, the selection and the senders.
	/// </summary>
	public partial class MetalMarines : DSWinForm
	{
		/// <summary>
		/// Data files, read from the Data folder beside the program. Menu.gob holds the splash and
		/// menu art; MetalMarines.gob the game's tables, images and sounds; Campaign.islands the
		/// islands the campaign levels name; MetalMarines.ini the window positions.
		/// </summary>
		private const string m_cDATAFOLDER = "Data";
		private const string m_cMENUGOBFILE = "Menu.gob";
		private const string m_cGAMEGOBFILE = "MetalMarines.gob";
		private const string m_cCAMPAIGNISLANDFILE = "Campaign.islands";
		private const string m_cINIFILE = "MetalMarines.ini";

		private const string m_cFRM_MAINMENU = "MainMenuForm";
		private const string m_cFRM_RESUMEMENU = "ResumeMenuForm";
		private const string m_cLBL_MENUNOTICE = "lblNotice";
		/// <summary>
		/// Selection group keys are this prefix plus the digit; the square draws the key's second
		/// character as the group's label.
		/// </summary>
		private const string m_cGROUPPREFIX = "#";

		private DSGameEngine m_oGameEngine = null;
		private Game m_oGame = null;
		private enumStates m_nGameState = enumStates.SplashScreen;
		private BribeBexIntro m_oIntro = null;
		private DSBouncingText m_oLoadingText = null;
		// A loading state does its work on its second frame, so the loading text is drawn first.
		private long m_nFramesInState = 0;
		private int m_nLevelToLoad = 1;
		private string m_sMyIslandsGlobalID = "";
		private DSSortedList m_oSelectedSquares = new DSSortedList();
		private DSSortedList m_oGroupsOfSelectedSquares = new DSSortedList();
		private DSINIFile m_oINIFile = new DSINIFile();
		private string m_sDataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_cDATAFOLDER);
		private string m_sINIFileName = "";

		[STAThread]
		static void Main()
		{
			MetalMarines oApp = new MetalMarines();

			oApp.CreateEngine();
			oApp.DSGameEngine.Run();
		}

		public MetalMarines()
		{
			m_sINIFileName = Path.Combine(m_sDataPath, m_cINIFILE);
			ClientSize = new Size(1024, 768);
			Text = "Metal Marines";
		}

		/// <summary>
		/// Creates the engine on this form and hooks its events; Run then starts the loop, which
		/// raises OneTimeSceneInitialization first.
		/// </summary>
		public void CreateEngine()
		{
			m_oGameEngine = new DSGameEngine(this, RenderMode.TwoD, false);
			m_oGameEngine.OneTimeSceneInitialization += new EventHandler(OnOneTimeSceneInitialization);
			m_oGameEngine.FrameMove += new EventHandler(OnFrameMove);
			m_oGameEngine.Render2DAfterForms += new EventHandler(OnRender2DAfterForms);
			m_oGameEngine.Render3D += new EventHandler(OnRender3D);
			m_oGameEngine.Dispose += new EventHandler(OnEngineDispose);
			m_oGameEngine.DirectInput.RegisterDelegate_KeyboardKeyDown(new DSInputWrapper.CallbackKeyboardKeyDown(OnKeyboardKeyDown));
		}

		#region Engine events
		/// <summary>
		/// Reads the window positions and the menu GOB (splash and menu art), then starts the
		/// splash.
		/// </summary>
		public void OnOneTimeSceneInitialization(object sender, EventArgs e)
		{
			m_oINIFile.OpenINIFile(m_sINIFileName, true);
			DSResourceManager.GetGlobalInstance().LoadGob(new DSGobFile(Path.Combine(m_sDataPath, m_cMENUGOBFILE)));

			m_oIntro = new BribeBexIntro(m_oGameEngine);
			SetState(enumStates.SplashScreen);
		}

		public void OnFrameMove(object sender, EventArgs e)
		{
			double nElapsedTime = ((DSGameEngineArgs)e).ElapsedTime;

			++m_nFramesInState;
			if (m_nGameState == enumStates.SplashScreen)
			{
				m_oIntro.Advance(nElapsedTime);
				if (m_oIntro.DoneWithIntro)
					SetState(enumStates.WaitingToLoadMenuGOB);
			}
			else if (m_nGameState == enumStates.WaitingToLoadMenuGOB || m_nGameState == enumStates.LoadingGOBForGame || m_nGameState == enumStates.LoadingGOBForMapEditor)
			{
				m_oLoadingText.Advance(nElapsedTime);
				if (m_nFramesInState > 1)
				{
					if (m_nGameState == enumStates.WaitingToLoadMenuGOB)
					{
						LoadGameGob();
						ShowMainMenu();
					}
					else if (m_nGameState == enumStates.LoadingGOBForMapEditor)
						StartMapEditor();
					else
						StartCampaignLevel(m_nLevelToLoad);
				}
			}
			else if (m_nGameState == enumStates.InGame || m_nGameState == enumStates.ResumeMenu)
			{
				m_oGame.Advance(nElapsedTime);
				CheckLevelOver();
			}
		}

		public void OnRender2DAfterForms(object sender, EventArgs e)
		{
			if (m_nGameState == enumStates.SplashScreen)
				m_oIntro.Render2DAfterForms();
			else if (m_nGameState == enumStates.InGame || m_nGameState == enumStates.ResumeMenu)
				m_oGame.Render2DAfterForms();
		}

		public void OnRender3D(object sender, EventArgs e)
		{
			if (m_nGameState == enumStates.SplashScreen)
				m_oIntro.Render3D();
			else if (m_nGameState == enumStates.WaitingToLoadMenuGOB || m_nGameState == enumStates.LoadingGOBForGame || m_nGameState == enumStates.LoadingGOBForMapEditor)
				m_oLoadingText.Render3D();
		}

		private void OnEngineDispose(object sender, EventArgs e)
		{
			SaveINIFile();
		}

		/// <summary>
		/// A key skips the splash. In game, Escape opens the resume menu (and closes it again);
		/// Ctrl with a digit stores the selection as that group, and the digit alone selects the
		/// group again.
		/// </summary>
		public bool OnKeyboardKeyDown(Key oKey, bool[] oState)
		{
			string sGroupKey = "";

			if (m_nGameState == enumStates.SplashScreen)
			{
				m_oIntro.UserHitKey();
				return true;
			}
			else if (m_nGameState == enumStates.InGame && oKey == Key.Escape)
			{
				ShowResumeMenu();
				return true;
			}
			else if (m_nGameState == enumStates.ResumeMenu && oKey == Key.Escape)
			{
				Resume_Click(this, EventArgs.Empty);
				return true;
			}
			else if (m_nGameState == enumStates.InGame && oKey >= Key.D1 && oKey <= Key.D9)
			{
				sGroupKey = m_cGROUPPREFIX + (oKey - Key.D1 + 1);
				if (oState[(int)Key.LeftControl] || oState[(int)Key.RightControl])
				{
					m_oGroupsOfSelectedSquares.Remove(sGroupKey);
					if (m_oSelectedSquares.Count > 0)
						m_oGroupsOfSelectedSquares.Add(sGroupKey, m_oSelectedSquares.Clone());
				}
				else if (m_oGroupsOfSelectedSquares.ContainsKey(sGroupKey))
				{
					m_oSelectedSquares = ((DSSortedList)m_oGroupsOfSelectedSquares.GetByKey(sGroupKey)).Clone();
				}
				return true;
			}

			return false;
		}
		#endregion

		#region States and menus
		private void SetState(enumStates nState)
		{
			m_nGameState = nState;
			m_nFramesInState = 0;
			if (nState == enumStates.WaitingToLoadMenuGOB || nState == enumStates.LoadingGOBForGame || nState == enumStates.LoadingGOBForMapEditor)
				m_oLoadingText = new DSBouncingText(m_oGameEngine, Color.White, "Loading...");
		}

		/// <summary>
		/// The game GOB: "Building Stats", "Terrain Stats", "Campaign", "Forms File" and the game's
		/// images and sounds.
		/// </summary>
		private void LoadGameGob()
		{
			Game.GobFile = new DSGobFile(Path.Combine(m_sDataPath, m_cGAMEGOBFILE));
			DSResourceManager.GetGlobalInstance().LoadGob(Game.GobFile);
		}

		/// <summary>
		/// One button for each path: a campaign game, a network game, the map editor, quit.
		/// </summary>
		public void ShowMainMenu()
		{
			DSForm oMenu = NewMenuForm(m_cFRM_MAINMENU, 5);
			DSLabel oNotice = null;

			oMenu.AddControl_Button("btn1Campaign", new Point(20, 20), new Vector2(200, 30), "Campaign").Click += new EventHandler(Campaign_Click);
			oMenu.AddControl_Button("btn2NetworkGame", new Point(20, 60), new Vector2(200, 30), "Network Game").Click += new EventHandler(NetworkGame_Click);
			oMenu.AddControl_Button("btn3MapEditor", new Point(20, 100), new Vector2(200, 30), "Map Editor").Click += new EventHandler(MapEditor_Click);
			oMenu.AddControl_Button("btn4Quit", new Point(20, 140), new Vector2(200, 30), "Quit").Click += new EventHandler(Quit_Click);
			oNotice = oMenu.AddControl_Label(m_cLBL_MENUNOTICE, new Point(20, 180), new Vector2(200, 20), "");
			oNotice.FontColor = Color.White;

			SetState(enumStates.MainMenu);
			m_oGameEngine.Forms.Add(oMenu);
		}

		private DSForm NewMenuForm(string sName, int nButtons)
		{
			DSForm oMenu = new DSForm(m_oGameEngine.Forms);

			oMenu.Name = sName;
			oMenu.Size = new Vector2(240, 40 * nButtons + 20);
			oMenu.Location = new Point((int)((m_oGameEngine.ScreenWidth - oMenu.Size.X) / 2), (int)((m_oGameEngine.ScreenHeight - oMenu.Size.Y) / 2));
			return oMenu;
		}

		private void Campaign_Click(object sender, EventArgs e)
		{
			m_oGameEngine.Forms.Remove(m_cFRM_MAINMENU);
			m_nLevelToLoad = 1;
			SetState(enumStates.LoadingGOBForGame);
		}

		/// <summary>
		/// Hosting or joining a network game (MetalMarinesNetwork.cs).
		/// </summary>
		private void NetworkGame_Click(object sender, EventArgs e)
		{
			ShowNetworkMenu();
		}

		/// <summary>
		/// The map editor: LoadingGOBForMapEditor, then MapEditor (MetalMarinesEditor.cs).
		/// </summary>
		private void MapEditor_Click(object sender, EventArgs e)
		{
			m_oGameEngine.Forms.Remove(m_cFRM_MAINMENU);
			SetState(enumStates.LoadingGOBForMapEditor);
		}

		private void Quit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void ShowResumeMenu()
		{
			DSForm oMenu = NewMenuForm(m_cFRM_RESUMEMENU, 3);

			oMenu.AddControl_Button("btn1Resume", new Point(20, 20), new Vector2(200, 30), "Resume").Click += new EventHandler(Resume_Click);
			oMenu.AddControl_Button("btn2MainMenu", new Point(20, 60), new Vector2(200, 30), "Back To Main Menu").Click += new EventHandler(BackToMainMenu_Click);
			// Teams are a network game's (MetalMarinesNetwork.cs).
			if (m_bInNetworkGame)
				oMenu.AddControl_Button("btn3Teams", new Point(20, 100), new Vector2(200, 30), "Teams").Click += new EventHandler(Teams_Click);
			m_oGameEngine.Forms.Add(oMenu);
			oMenu.IsModal = true;
			m_nGameState = enumStates.ResumeMenu;
		}

		private void Resume_Click(object sender, EventArgs e)
		{
			m_oGameEngine.Forms.Remove(m_cFRM_RESUMEMENU);
			m_nGameState = enumStates.InGame;
		}

		/// <summary>
		/// Leaves the level: its window positions are saved and its forms removed.
		/// </summary>
		private void BackToMainMenu_Click(object sender, EventArgs e)
		{
			SaveINIFile();
			m_oGameEngine.Forms.Remove(m_cFRM_RESUMEMENU);
			m_oGameEngine.Forms.Remove(m_cFRM_LEVELOVER);
			m_oGameEngine.Forms.Remove(Game.m_cFRM_BASEPLACE);
			m_oGameEngine.Forms.Remove(Game.m_cFRM_PURCHASE);
			m_oGameEngine.Forms.Remove(Game.m_cFRM_POPUP);
			m_oGameEngine.Forms.Remove("MMPurchaseHoverForm");
			for (int i = 0; i < m_oGame.Islands.Count; i++)
				m_oGameEngine.Forms.Remove(Game.m_cISLANDFORMNAME + ((Island)m_oGame.Islands.GetByIndex(i)).GlobalID);
			m_oGame = null;
			m_sMyIslandsGlobalID = "";
			ShowMainMenu();
		}
		#endregion

		#region Campaign level
		/// <summary>
		/// Builds a campaign level from its "Campaign" row: the player's and the computer's islands
		/// (by name, from the campaign island file), a window for each, the base placement panel
		/// and the shop. Window positions come from the INI file when it has them.
		/// </summary>
		public void StartCampaignLevel(int nLevelID)
		{
			DSSortedList oIslands = null;
			Island oPlayer = null;
			Island oComputer = null;

			m_oGame = new Game();
			m_oGame.App = this;
			m_oGame.GameEngine = m_oGameEngine;
			m_oGame.CurrentSinglePlayerLevelID = nLevelID;
			m_oGame.IslandFileName = Path.Combine(m_sDataPath, m_cCAMPAIGNISLANDFILE);

			oIslands = Island.LoadIslandFile(m_oGame, m_oGame.IslandFileName);
			oPlayer = (Island)oIslands.GetByKey(Game.GetCmpgnStat(nLevelID, Game.m_cGOB_CMPGSTATS_PLAYERISLANDNAME_CLMN).ToString());
			oComputer = (Island)oIslands.GetByKey(Game.GetCmpgnStat(nLevelID, Game.m_cGOB_CMPGSTATS_COMPISLANDNAME_CLMN).ToString());
			oPlayer.Color = m_oGame.GetNewIslandColor();
			oComputer.Color = m_oGame.GetNewIslandColor();
			m_sMyIslandsGlobalID = oPlayer.GlobalID;
			m_oGame.AddIsland(oPlayer);
			m_oGame.AddIsland(oComputer);
			m_oGame.AddCampaignAI(oComputer);

			m_oSelectedSquares = new DSSortedList();
			m_oGroupsOfSelectedSquares = new DSSortedList();
			SetState(enumStates.InGame);

			AddIslandForm(oPlayer, new Point(130, 90));
			AddIslandForm(oComputer, new Point(580, 90));
			AddLevelPanels(oPlayer);
		}

		/// <summary>
		/// The base placement panel for my island and the shop, where the INI file last had them.
		/// </summary>
		private void AddLevelPanels(Island oMyIsland)
		{
			MMPlaceBaseForm oBaseForm = new MMPlaceBaseForm(m_oGameEngine.Forms);
			MMPurchaseForm oPurchaseForm = new MMPurchaseForm(m_oGameEngine.Forms);

			oBaseForm.Name = Game.m_cFRM_BASEPLACE;
			oBaseForm.GameEngine = m_oGameEngine;
			oBaseForm.MaxBasesToPlace = oMyIsland.MaxBasesToPlace - oMyIsland.GetNumberOfBasesOnIsland();
			oBaseForm.BasesToPlace = oBaseForm.MaxBasesToPlace;
			oBaseForm.Location = new Point(20, 120);
			ApplyINIPosition(oBaseForm, false);
			m_oGameEngine.Forms.Add(oBaseForm);

			oPurchaseForm.Name = Game.m_cFRM_PURCHASE;
			oPurchaseForm.App = this;
			oPurchaseForm.Location = new Point(130, 520);
			ApplyINIPosition(oPurchaseForm, false);
			m_oGameEngine.Forms.Add(oPurchaseForm);
		}

		private void AddIslandForm(Island oIsland, Point oDefaultLocation)
		{
			MMIslandForm oForm = NewIslandForm(oIsland, Game.m_cISLANDFORMNAME);

			oForm.Location = oDefaultLocation;
			oForm.FormHasBeenPositioned = ApplyINIPosition(oForm, true);
			m_oGameEngine.Forms.Add(oForm);
		}

		/// <summary>
		/// An island's window, named by the prefix and the island's id; the caller places and adds it.
		/// </summary>
		private MMIslandForm NewIslandForm(Island oIsland, string sNamePrefix)
		{
			MMIslandForm oForm = new MMIslandForm(m_oGameEngine.Forms);

			oForm.Name = sNamePrefix + oIsland.GlobalID;
			oForm.App = this;
			oForm.Game = m_oGame;
			oForm.GameEngine = m_oGameEngine;
			oForm.DSGraphicsWrapper = m_oGameEngine;
			// The island goes in before the size: resizing reads the map size.
			oForm.Island = oIsland;
			oForm.Text = oIsland.Name;
			oForm.Size = new Vector2(440, 410);
			return oForm;
		}
		#endregion

		#region Window positions (INI file)
		/// <summary>
		/// Saves where the level's windows are (and the island windows' sizes, unless folded), so
		/// they come back there in the next run.
		/// </summary>
		public void SaveINIFile()
		{
			if (m_oGame != null)
			{
				for (int i = 0; i < m_oGame.Islands.Count; i++)
					SaveFormPosition(GetIsland(((Island)m_oGame.Islands.GetByIndex(i)).GlobalID));
				SaveFormPosition(m_oGameEngine.Forms.GetForm(Game.m_cFRM_PURCHASE));
				SaveFormPosition(m_oGameEngine.Forms.GetForm(Game.m_cFRM_BASEPLACE));
			}
			m_oINIFile.SaveINIFile(m_sINIFileName);
		}

		private void SaveFormPosition(DSForm oForm)
		{
			if (oForm == null)
				return;

			m_oINIFile.AddKey(oForm.Name + " Left", oForm.Location.X.ToString());
			m_oINIFile.AddKey(oForm.Name + " Top", oForm.Location.Y.ToString());
			if (oForm is MMIslandForm && ((MMIslandForm)oForm).Minimized == false)
			{
				m_oINIFile.AddKey(oForm.Name + " Width", oForm.Size.X.ToString());
				m_oINIFile.AddKey(oForm.Name + " Height", oForm.Size.Y.ToString());
			}
		}

		/// <summary>
		/// Puts the form where the INI file says; false when it has no position for it.
		/// </summary>
		private bool ApplyINIPosition(DSForm oForm, bool bWithSize)
		{
			if (m_oINIFile.IsKeyDefined(oForm.Name + " Left") == false)
				return false;

			if (bWithSize && m_oINIFile.IsKeyDefined(oForm.Name + " Width"))
				oForm.Size = new Vector2(Convert.ToSingle(m_oINIFile.GetValueForKey(oForm.Name + " Width")), Convert.ToSingle(m_oINIFile.GetValueForKey(oForm.Name + " Height")));
			oForm.Location = new Point(Convert.ToInt32(m_oINIFile.GetValueForKey(oForm.Name + " Left")), Convert.ToInt32(m_oINIFile.GetValueForKey(oForm.Name + " Top")));
			return true;
		}
		#endregion

		#region Called by the game's forms and Game
		public MMIslandForm GetIsland(string sIslandGlobalID)
		{
			return (MMIslandForm)m_oGameEngine.Forms.GetForm(Game.m_cISLANDFORMNAME + sIslandGlobalID);
		}

		/// <summary>
		/// Null when this machine has no island of its own (the map editor).
		/// </summary>
		public MMIslandForm GetMyIsland()
		{
			if (m_sMyIslandsGlobalID.Length == 0)
				return null;

			return GetIsland(m_sMyIslandsGlobalID);
		}

		/// <summary>
		/// The last base is down: the island can be attacked and can attack, and the panel goes.
		/// </summary>
		public void DonePlacingBases_ClientAndHost()
		{
			Island oMyIsland = GetMyIsland().Island;

			oMyIsland.BasesPlaced = true;
			m_oGameEngine.Forms.Remove(Game.m_cFRM_BASEPLACE);
			SendIslandUpdate(oMyIsland);
		}

		/// <summary>
		/// Status and alert lines rise at the left of the screen through the game's AlertManager.
		/// </summary>
		public void UpdateStatus(string sMessage)
		{
			m_oGame.AlertManager.AddMessage(sMessage);
		}

		public void RenderTextWithShadow(string sText, long nX, long nY, Color cText, Color cShadow)
		{
			m_oGameEngine.RenderText(nX - 1, nY - 1, cShadow, sText);
			m_oGameEngine.RenderText(nX - 1, nY + 1, cShadow, sText);
			m_oGameEngine.RenderText(nX + 1, nY - 1, cShadow, sText);
			m_oGameEngine.RenderText(nX + 1, nY + 1, cShadow, sText);
			m_oGameEngine.RenderText(nX, nY, cText, sText);
		}

		/// <summary>
		/// Hides the form sFromForm and shows sToForm ("" for none). With bRemember, a team sub-form
		/// opened from sFromForm goes back to it when it closes.
		/// </summary>
		public void SwitchMenus(string sFromForm, string sToForm, bool bRemember)
		{
			DSForm oForm = m_oGameEngine.Forms.GetForm(sFromForm);

			if (bRemember)
				m_sMenuToReturnTo = sFromForm;

			if (oForm != null)
				oForm.Visible = false;
			oForm = m_oGameEngine.Forms.GetForm(sToForm);
			if (oForm != null)
			{
				oForm.Visible = true;
				m_oGameEngine.Forms.MoveFormToTop(sToForm);
			}
		}

		/// <summary>
		/// The team forms "frmNewTeam" and "frmGiveResources", from their designs in the GOB table
		/// "Forms File" (MetalMarinesNetwork.cs).
		/// </summary>
		public void StartCreateTeamForm(bool bShow)
		{
			BuildCreateTeamForm(bShow);
		}

		public void StartGiveResourcesForm(bool bShow, Island oTargetIsland)
		{
			BuildGiveResourcesForm(bShow, oTargetIsland);
		}
		#endregion

		#region Network senders
		// Without a network game these send nothing; OnNetworkDataReceived (MetalMarinesNetwork.cs)
		// applies them on the other machines. The team changes apply here too, since a machine
		// does not receive its own messages.
		public void SendIslandUpdate(Island oIsland)
		{
			SendNetMsg(enumNetMsg.IslandRefresh, oIsland.GlobalID, oIsland.Serialize(true));
		}

		public void SendIslandUpdate(Island oIsland, MissleAttack oMissleAttack)
		{
			SendNetMsg(enumNetMsg.IslandRefresh, oIsland.GlobalID, oIsland.Serialize(true), oMissleAttack.Serialize());
		}

		public void SendMMMsg(enumNetMsg nMsg, string sParam)
		{
			SendNetMsg(nMsg, sParam);
		}

		public void SendMMAttackUpdate(MMAttack oAttack)
		{
			SendNetMsg(enumNetMsg.MMAttack, oAttack.Serialize());
		}

		public void SendMMHome(MMAttack oAttack, bool bSurvived)
		{
			SendNetMsg(enumNetMsg.MMReturnHome, oAttack.GlobalID, bSurvived.ToString());
		}

		public void SendTakingResources(Island oFromIsland, double nCredits, double nFuel)
		{
			SendNetMsg(enumNetMsg.TakingResources, oFromIsland.GlobalID, nCredits.ToString(), nFuel.ToString());
		}

		public void SendTeamKick(Island oKickedIsland)
		{
			ApplyLeaveTeam(oKickedIsland);
			SendNetMsg(enumNetMsg.KickFromTeam, oKickedIsland.GlobalID);
		}

		public void SendTeamDisband(Island oLeaderIsland)
		{
			ApplyTeamDisband(oLeaderIsland);
			SendNetMsg(enumNetMsg.DisbandTeam, oLeaderIsland.GlobalID);
		}

		public void SendPlayerApprove(Island oMemberIsland)
		{
			ApplyPlayerApprove(oMemberIsland);
			SendNetMsg(enumNetMsg.ApprovePlayer, oMemberIsland.GlobalID);
		}
		#endregion

		#region Properties
		public enumStates GameState
		{
			get { return m_nGameState; }
		}
		public Game Game
		{
			get { return m_oGame; }
		}
		public DSGameEngine DSGameEngine
		{
			get { return m_oGameEngine; }
		}
		public string MyIslandsGlobalID
		{
			get { return m_sMyIslandsGlobalID; }
		}
		public DSSortedList SelectedSquares
		{
			get { return m_oSelectedSquares; }
			set { m_oSelectedSquares = value; }
		}
		public DSSortedList GroupsOfSelectedSquares
		{
			get { return m_oGroupsOfSelectedSquares; }
		}
		public string UserFrameStats
		{
			set { m_oGameEngine.UserFrameStats = value; }
		}
		/// <summary>
		/// Where the window positions are kept (Data/MetalMarines.ini beside the program).
		/// </summary>
		public string INIFileName
		{
			get { return m_sINIFileName; }
			set { m_sINIFileName = value; }
		}
		#endregion
	}
}
