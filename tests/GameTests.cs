/*
 * Runs end-to-end xUnit tests of the game application and of its island rules, with a new class
 * instance for each test. The constructor writes a temporary INI file that holds only a header
 * line and builds an application on it through the inherited NewApp. Dispose closes and disposes
 * that application before deleting the file. The job tests move the game from the splash to the
 * menu and then a level by stepping frames and sending drags, clicks and key events, then read the
 * island, its squares and the open forms. The rule tests load islands straight from the campaign
 * file and call Island methods directly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IxtaLia;
using MetalMarines;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Xunit;

/// <summary>
/// The game's start, a campaign level and building up an island (issue 7), driven the way the
/// program runs: the engine's events on the application, and mouse and keys through DSForms.
/// Each test runs its own application window with its own INI file.
/// </summary>
public class GameTests : Tests.GameDriver, IDisposable
{
	/// <summary>
	/// Path of the temporary INI file, kept for the whole test so the second-run test can build
	/// another application on the same settings.
	/// </summary>
	private string m_sINIFileName;

	public GameTests()
	{
		m_sINIFileName = Path.GetTempFileName();
		// The file starts with only its header line, so any window position read back later must
		// have been written during this test.
		File.WriteAllText(m_sINIFileName, "IxtaLia INI v1.1\n");
		m_oApp = NewApp(m_sINIFileName);
	}

	public void Dispose()
	{
		// Close comes before Dispose, and the file is deleted only after both because the
		// application was built on it.
		m_oApp.Close();
		m_oApp.Dispose();
		File.Delete(m_sINIFileName);
	}

	#region Helpers
	/// <summary>
	/// Presses the campaign button from the main menu, then runs two short frames; the level tests
	/// expect InGame after these.
	/// </summary>
	private void StartLevel()
	{
		SkipTheSplash();
		ClickButton("MainMenuForm", "btn1Campaign");
		Frame(0.01);
		Frame(0.01);
	}

	private MMIslandForm MyWindow
	{
		get { return m_oApp.GetMyIsland(); }
	}

	private Island MyIsland
	{
		get { return m_oApp.GetMyIsland().Island; }
	}

	/// <summary>
	/// The panel is looked up once, but its Location is read again for each drag. Each drag starts
	/// 40 pixels in from its top-left corner, on the first tile left, and ends on the square's
	/// screen point.
	/// </summary>
	private void PlaceBases(params Point[] aSquares)
	{
		DSForm oBaseForm = Forms.GetForm(Game.m_cFRM_BASEPLACE);

		foreach (Point oSquare in aSquares)
			Drag(new Point(oBaseForm.Location.X + 40, oBaseForm.Location.Y + 40), ScreenOf(MyWindow, oSquare.X, oSquare.Y));
	}

	/// <summary>
	/// Steps in half-second frames and rounds up: Advance(6) runs 12 frames, and Advance(1.2) runs
	/// 3 frames, which is 1.5 seconds.
	/// </summary>
	private void Advance(double nSeconds)
	{
		for (double n = 0; n < nSeconds; n += 0.5)
			Frame(0.5);
	}
	#endregion

	#region Jobs
	[Fact]
	public void Start_AKeySkipsTheSplash_ThenTheMainMenuOffersEachPath()
	{
		Assert.Equal(enumStates.SplashScreen, m_oApp.GameState);

		// The bool array is the held-key state, all false here. After a two-second frame the game
		// waits for the menu data, and two more short frames reach the main menu.
		m_oApp.OnKeyboardKeyDown(Key.Space, new bool[256]);
		Frame(2);
		Assert.Equal(enumStates.WaitingToLoadMenuGOB, m_oApp.GameState);
		Frame(0.01);
		Frame(0.01);

		Assert.Equal(enumStates.MainMenu, m_oApp.GameState);
		// Reaching the menu means the game data is loaded, shown by the building stats table being
		// present.
		Assert.NotNull(Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE));
		foreach (string sButton in new string[] { "btn1Campaign", "btn2NetworkGame", "btn3MapEditor", "btn4Quit" })
			Assert.NotNull(Forms.GetForm("MainMenuForm").GetControl(sButton));
	}

	[Fact]
	public void Campaign_OpensLevelOneWithBothIslands()
	{
		StartLevel();

		Assert.Equal(enumStates.InGame, m_oApp.GameState);
		// Level one puts the player on Home Isle. Each of the two islands must have a window found
		// by its global ID, and both the base-placement and purchase panels are open.
		Assert.Equal("Home Isle", MyIsland.Name);
		Assert.Equal(2, m_oApp.Game.Islands.Count);
		foreach (Island oIsland in m_oApp.Game.Islands.GetValueList())
			Assert.NotNull(m_oApp.GetIsland(oIsland.GlobalID));
		Assert.NotNull(Forms.GetForm(Game.m_cFRM_BASEPLACE));
		Assert.NotNull(Forms.GetForm(Game.m_cFRM_PURCHASE));
	}

	[Fact]
	public void PlacingTheLastBase_EndsBasePlacement()
	{
		StartLevel();
		Frame(0.01);

		// Two bases out of three leave placement open; the third ends it, counts three bases and
		// closes the panel.
		PlaceBases(new Point(6, 6), new Point(8, 6));
		Assert.False(MyIsland.BasesPlaced);
		PlaceBases(new Point(10, 6));

		Assert.True(MyIsland.BasesPlaced);
		Assert.Equal(3, MyIsland.GetNumberOfBasesOnIsland());
		Assert.Null(Forms.GetForm(Game.m_cFRM_BASEPLACE));
	}

	[Fact]
	public void BasePanel_TheGrayBelowTheTilesLeft_StartsNoDrag()
	{
		StartLevel();
		Frame(0.01);
		DSForm oBaseForm = Forms.GetForm(Game.m_cFRM_BASEPLACE);

		PlaceBases(new Point(6, 6));
		// Two tiles are left at the top; the panel keeps the height of three.
		Drag(new Point(oBaseForm.Location.X + 40, (int)(oBaseForm.Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH + Game.m_cSQRH_BLD * 2 + 10)), ScreenOf(MyWindow, 8, 6));

		// The drag started at the gray top border plus two building heights plus 10 pixels, below
		// both remaining tiles, so only the first base counts.
		Assert.Equal(1, MyIsland.GetNumberOfBasesOnIsland());
	}

	[Fact]
	public void BuyingAPowerPlant_BuildsItThroughItsStages_AndIncomeRises()
	{
		Square oSquare = null;
		double nCredits = 0;
		double nIncome = 0;

		StartLevel();
		Frame(0.01);
		PlaceBases(new Point(6, 6), new Point(8, 6), new Point(10, 6));
		Advance(6);
		// Income and credits are read after six seconds, with all three bases down, as the
		// baseline.
		nIncome = MyIsland.CreditIncomePerSecond;
		nCredits = MyIsland.Credits;

		// Shop cell (0,0) is GOB building key 0 at 40 credits. The asserts expect it still
		// building with completion between 3.3 and 6.6 after four seconds, built after eleven, and
		// adding 1 credit per second.
		Drag(ShopCell(0, 0), ScreenOf(MyWindow, 7, 10));

		oSquare = MyIsland.GetSquare(7, 10);
		Assert.Equal(0, oSquare.GobBuildingKey);
		Assert.Equal(nCredits - 40, MyIsland.Credits, 3);
		Assert.Equal(enumSquareStatus.Building, oSquare.SquareStatus);
		Advance(4);
		Assert.Equal(enumSquareStatus.Building, oSquare.SquareStatus);
		Assert.InRange(oSquare.PercentBuildingComplete, 3.3, 6.6);
		Advance(7);
		Assert.Equal(enumSquareStatus.Built, oSquare.SquareStatus);
		// One more half-second frame before income is read, so the finished building is counted.
		Frame(0.5);
		Assert.Equal(nIncome + 1, MyIsland.CreditIncomePerSecond, 3);
	}

	[Fact]
	public void TheShop_ShowsTheHoverForm_AndRefusesWhatCannotBeBuiltOrPaid()
	{
		StartLevel();
		Frame(0.01);
		PlaceBases(new Point(6, 6), new Point(8, 6), new Point(10, 6));

		// Resting the mouse on the first shop cell for three one-second frames brings up the hover
		// form.
		MouseTo(ShopCell(0, 0));
		Frame(1);
		Frame(1);
		Frame(1);
		Assert.NotNull(Forms.GetForm("MMPurchaseHoverForm"));

		// Pressed where it showed, with no move first; the drop must take it away.
		Forms.OnMouseDown(new Vector2(ShopCell(0, 0).X, ShopCell(0, 0).Y), 0);
		// Dropping the item on (6,6), which holds a base, leaves the base key there and raises the
		// first alert.
		MouseTo(ScreenOf(MyWindow, 6, 6));
		Forms.OnMouseUp(new Vector2(ScreenOf(MyWindow, 6, 6).X, ScreenOf(MyWindow, 6, 6).Y), 0);
		Assert.Null(Forms.GetForm("MMPurchaseHoverForm"));
		Assert.Equal(Game.m_cGOB_BASE_KEY, MyIsland.GetSquare(6, 6).GobBuildingKey);
		Assert.Contains("Unable to build on this square", ((Alert)m_oApp.Game.AlertManager.Alerts[0]).Message);

		// With credits cut to 10, the item in shop cell (2,0) costs 60, so the drop is refused
		// with the second alert and the square stays empty.
		MyIsland.Credits = 10;
		Drag(ShopCell(2, 0), ScreenOf(MyWindow, 7, 10));
		Assert.Equal(enumSquareStatus.Empty, MyIsland.GetSquare(7, 10).SquareStatus);
		Assert.Contains("You need 60 credits", ((Alert)m_oApp.Game.AlertManager.Alerts[1]).Message);
	}

	[Fact]
	public void RightClickPopup_BuildsUpThenBulldozes()
	{
		Square oSquare = null;
		double nCredits = 0;

		StartLevel();
		Frame(0.01);
		PlaceBases(new Point(6, 6), new Point(8, 6), new Point(10, 6));
		Drag(ShopCell(0, 0), ScreenOf(MyWindow, 7, 10));
		Advance(12);
		oSquare = MyIsland.GetSquare(7, 10);

		// Button 1 on the built square opens the popup. Credits are read after the click and
		// before the choice, so only the choice's cost is measured: build-up turns key 0 into key
		// 14 for 60.
		Click(ScreenOf(MyWindow, 7, 10), 1);
		nCredits = MyIsland.Credits;
		ClickButton(Game.m_cFRM_POPUP, "btnBuildUp");
		Assert.Equal(14, oSquare.GobBuildingKey);
		Assert.Equal(nCredits - 60, MyIsland.Credits, 3);

		Advance(12);
		Click(ScreenOf(MyWindow, 7, 10), 1);
		// Twelve seconds later, bulldozing empties the square for 5 and closes the popup.
		nCredits = MyIsland.Credits;
		ClickButton(Game.m_cFRM_POPUP, "btnBulldoze");
		Assert.Equal(enumSquareStatus.Empty, oSquare.SquareStatus);
		Assert.Equal(nCredits - 5, MyIsland.Credits, 3);
		Assert.Null(Forms.GetForm(Game.m_cFRM_POPUP));
	}

	[Fact]
	public void BuildingUpARadar_CamouflagesIt()
	{
		Square oSquare = null;

		StartLevel();
		Frame(0.01);
		PlaceBases(new Point(6, 6), new Point(8, 6), new Point(10, 6));
		// SetSquare with true puts building 9 down with no wait. Building it up gives key 13 and
		// keeps 9 as the building under the camouflage.
		MyIsland.GetSquare(7, 10).SetSquare(9, true);

		Click(ScreenOf(MyWindow, 7, 10), 1);
		ClickButton(Game.m_cFRM_POPUP, "btnBuildUp");

		oSquare = MyIsland.GetSquare(7, 10);
		Assert.Equal(13, oSquare.GobBuildingKey);
		Assert.Equal(9, oSquare.UnderCamoBuildingKey);
	}

	[Fact]
	public void RightClickPopup_RearmsAnEmptyMetalMarineLauncher()
	{
		Square oSquare = null;

		StartLevel();
		Frame(0.01);
		PlaceBases(new Point(6, 6), new Point(8, 6), new Point(10, 6));
		oSquare = MyIsland.GetSquare(7, 10);
		// A key-6 square with Armed cleared: build-up here rearms it and returns it to Building.
		oSquare.SetSquare(6, true);
		oSquare.Armed = false;

		Click(ScreenOf(MyWindow, 7, 10), 1);
		ClickButton(Game.m_cFRM_POPUP, "btnBuildUp");

		Assert.True(oSquare.Armed);
		Assert.Equal(enumSquareStatus.Building, oSquare.SquareStatus);
	}

	[Fact]
	public void SelectingSquares_ByClickDoubleClickAndGroups()
	{
		bool[] aControlDown = new bool[256];

		StartLevel();
		Frame(0.01);
		PlaceBases(new Point(6, 6), new Point(8, 6), new Point(10, 6));
		// Two squares get building 3 so there is something to select. A second click on the same
		// square selects two squares, and (9,9) is among them once the group is recalled.
		MyIsland.GetSquare(7, 10).SetSquare(3, true);
		MyIsland.GetSquare(9, 9).SetSquare(3, true);

		Click(ScreenOf(MyWindow, 7, 10), 0);
		Assert.Equal(1, m_oApp.SelectedSquares.Count);
		Click(ScreenOf(MyWindow, 7, 10), 0);
		Assert.Equal(2, m_oApp.SelectedSquares.Count);

		// Control with key 1 stores the selection as group #1. A click on an empty square clears
		// the selection, and key 1 alone brings the group back.
		aControlDown[(int)Key.LeftControl] = true;
		m_oApp.OnKeyboardKeyDown(Key.D1, aControlDown);
		Click(ScreenOf(MyWindow, 7, 11), 0);
		Assert.Equal(0, m_oApp.SelectedSquares.Count);
		m_oApp.OnKeyboardKeyDown(Key.D1, new bool[256]);
		Assert.True(m_oApp.SelectedSquares.ContainsKey("9,9"));
		Assert.True(m_oApp.GroupsOfSelectedSquares.ContainsKey("#1"));
	}

	[Fact]
	public void IslandWindow_FoldsAndUnfolds_AndKeepsItsPositionAcrossRuns()
	{
		MetalMarines.MetalMarines oSecondRun = null;
		Point oScrew;

		StartLevel();
		Frame(0.01);
		// The fold control is 31 pixels in from the right edge and 8 down, plus 8 each way to
		// reach its middle. Minimized and the 96-pixel height are read only after forty Render
		// calls.
		oScrew = new Point(MyWindow.Right - 31 + 8, MyWindow.Top + 8 + 8);
		Click(oScrew, 0);
		for (int i = 0; i < 40; i++)
			MyWindow.Render();
		Assert.True(MyWindow.Minimized);
		Assert.Equal(96, MyWindow.Size.Y);

		// The point is taken again from the folded window.
		Click(new Point(MyWindow.Right - 31 + 8, MyWindow.Top + 8 + 8), 0);
		for (int i = 0; i < 40; i++)
			MyWindow.Render();
		Assert.False(MyWindow.Minimized);

		// A drag that starts 5 pixels below the top edge moves the window, which ends at
		// (160,110).
		Drag(new Point(MyWindow.Left + 200, MyWindow.Top + 5), new Point(MyWindow.Left + 230, MyWindow.Top + 25));
		Assert.Equal(new Point(160, 110), MyWindow.Location);

		// A second application on the same INI file opens level one directly and must place the
		// island window where the first run left it.
		oSecondRun = NewApp(m_sINIFileName);
		oSecondRun.ShowMainMenu();
		oSecondRun.StartCampaignLevel(1);
		Assert.Equal(new Point(160, 110), oSecondRun.GetMyIsland().Location);
		oSecondRun.Close();
		oSecondRun.Dispose();
	}

	[Fact]
	public void IslandWindow_ScrollsByDraggingTheMap_AndResizes()
	{
		int nTrack = 0;
		DSVertScrollBar oScroll = null;

		StartLevel();
		Frame(0.01);
		// The scroll bar is found by the window's name plus _VertScrollBar; dragging the map up 40
		// pixels must move its track.
		oScroll = (DSVertScrollBar)MyWindow.GetControl(MyWindow.Name + "_VertScrollBar");
		nTrack = oScroll.TrackPosition;
		Drag(ScreenOf(MyWindow, 7, 10), new Point(ScreenOf(MyWindow, 7, 10).X, ScreenOf(MyWindow, 7, 10).Y - 40));
		Assert.NotEqual(nTrack, oScroll.TrackPosition);

		// The resize grip is grabbed 48 pixels in from the right and 5 up from the bottom.
		// Dragging it 60 left and 50 up leaves the size at 380 by 360.
		Drag(new Point(MyWindow.Right - 48 + 5, MyWindow.Bottom - 5), new Point(MyWindow.Right - 48 + 5 - 60, MyWindow.Bottom - 5 - 50));
		Assert.Equal(new Vector2(380, 360), MyWindow.Size);
	}

	[Fact]
	public void Escape_OpensTheResumeMenu_WhichLeadsBackToTheMainMenu()
	{
		StartLevel();

		m_oApp.OnKeyboardKeyDown(Key.Escape, new bool[256]);
		Assert.Equal(enumStates.ResumeMenu, m_oApp.GameState);
		ClickButton("ResumeMenuForm", "btn1Resume");
		Assert.Equal(enumStates.InGame, m_oApp.GameState);

		m_oApp.OnKeyboardKeyDown(Key.Escape, new bool[256]);
		ClickButton("ResumeMenuForm", "btn2MainMenu");
		// Going back to the main menu also closes the purchase panel and removes the player's
		// island window.
		Assert.Equal(enumStates.MainMenu, m_oApp.GameState);
		Assert.Null(Forms.GetForm(Game.m_cFRM_PURCHASE));
		Assert.Null(m_oApp.GetMyIsland());
	}
	#endregion

	#region Rules
	/// <summary>
	/// Skips the splash, then loads the campaign island file next to the test binaries into a fresh
	/// Game and picks one island by name.
	/// </summary>
	private Island LevelIsland(string sName)
	{
		SkipTheSplash();
		return (Island)Island.LoadIslandFile(new Game(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Campaign.islands")).GetByKey(sName);
	}

	[Fact]
	public void GetSquare_IsNullOffTheMap()
	{
		Island oIsland = LevelIsland("Home Isle");

		Assert.Null(oIsland.GetSquare(-1, 0));
		// Coordinates run from 0 to Width-1 and Height-1. A negative coordinate, or one past
		// either end, gives null.
		Assert.Null(oIsland.GetSquare(0, oIsland.Height));
		Assert.NotNull(oIsland.GetSquare(oIsland.Width - 1, oIsland.Height - 1));
	}

	[Fact]
	public void CanBuildOnSquare_RefusesWaterAndAWideBuildingHangingOffTheMap()
	{
		Island oIsland = LevelIsland("Home Isle");

		// The arguments are building key, x and y. Key 10 is the wide building: it fits at (7,7)
		// but not in the last column, where its second square would be off the map.
		Assert.False(oIsland.CanBuildOnSquare(0, 0, 0));
		Assert.True(oIsland.CanBuildOnSquare(10, 7, 7));
		Assert.False(oIsland.CanBuildOnSquare(10, oIsland.Width - 1, 7));
	}

	[Fact]
	public void AWideBuilding_TakesBothSquares_AndIsFoundWholeFromEither()
	{
		Island oIsland = LevelIsland("Home Isle");

		// SetSquare(10,6,7) also writes key 12 on the wing at (7,6). Either square yields the same
		// two-entry composite keyed by "x,y" strings, and key 0 alone forms no composite.
		oIsland.SetSquare(10, 6, 7);

		// The east wing is one square up-right of the headquarters: (7,6) from (6,7).
		Assert.Equal(10, oIsland.GetSquare(6, 7).GobBuildingKey);
		Assert.Equal(12, oIsland.GetSquare(7, 6).GobBuildingKey);
		Assert.False(oIsland.CanBuildOnSquare(0, 7, 6));
		Assert.Equal(2, oIsland.GetCompositeBuilding(7, 6).Count);
		Assert.True(oIsland.GetCompositeBuilding(7, 6).ContainsKey("6,7"));
		oIsland.SetSquare(0, 9, 9);
		Assert.Equal(0, oIsland.GetCompositeBuilding(9, 9).Count);
	}

	[Fact]
	public void Serialize_RoundTrips_AndAnUpdateCarriesOnlyChangedSquares()
	{
		Island oIsland = LevelIsland("Home Isle");
		Island oCopy = new Island(new Game());
		string sUpdate = "";

		oIsland.TeamSetup = new TeamSetup();
		oIsland.SetSquare(0, 7, 7);
		// Serializing the copy back must give the same string as the original.
		oCopy.DeSerialize(oIsland.Serialize(false));
		Assert.Equal(oIsland.Serialize(false), oCopy.Serialize(false));

		// This delta call's result is discarded, so the next true call carries only what changed
		// after it. One changed square gives exactly one [ISQ] separator, and applying it to the
		// copy updates (9,9) and leaves (7,7) at 0.
		oIsland.Serialize(true);
		oIsland.GetSquare(9, 9).SetSquare(1);
		sUpdate = oIsland.Serialize(true);
		Assert.Equal(1, DSMisc.Split(sUpdate, "[ISQ]").Length - 1);
		oCopy.DeSerialize(sUpdate);
		Assert.Equal(1, oCopy.GetSquare(9, 9).GobBuildingKey);
		Assert.Equal(0, oCopy.GetSquare(7, 7).GobBuildingKey);
	}

	[Fact]
	public void Advance_EarnsOnlyOnTheMachineThatOwnsTheIsland()
	{
		Island oIsland = LevelIsland("Rust Atoll");

		oIsland.GetSquare(5, 5).SetSquare(Game.m_cGOB_BASE_KEY, true);
		// One base gives an income of 1 credit per second, yet credits read 300 after ten seconds
		// of advance.
		oIsland.Advance(10);

		Assert.Equal(1, oIsland.CreditIncomePerSecond, 3);
		Assert.Equal(300, oIsland.Credits, 3);
	}

	[Fact]
	public void SharedResourcesUsed_StartOverEachMinute()
	{
		Island oIsland = LevelIsland("Rust Atoll");

		oIsland.CreditsSharedUsed = 20;
		// The shared-use total survives 59 seconds and resets to 0 once 60 have passed.
		oIsland.Advance(59);
		Assert.Equal(20, oIsland.CreditsSharedUsed, 3);
		oIsland.Advance(1);
		Assert.Equal(0, oIsland.CreditsSharedUsed, 3);
	}

	[Fact]
	public void ACamouflagedBase_StillCountsAsABase()
	{
		Island oIsland = LevelIsland("Rust Atoll");

		oIsland.GetSquare(5, 5).SetSquare(Game.m_cGOB_BASE_KEY, true);
		// Key 13 placed over a base camouflages it, as in the radar test, and the base count still
		// sees one base.
		oIsland.GetSquare(5, 5).SetSquare(13, true);

		Assert.Equal(1, oIsland.GetNumberOfBasesOnIsland());
	}

	[Fact]
	public void FormsFile_HoldsTheTeamScreenDesignWithTheControlsItLooksUp()
	{
		DSGobTable oTable = null;
		DSForm oDesign = null;

		SkipTheSplash();
		oTable = Game.GobFile.GetTable(Game.m_cGOB_FORMS_TABLE);
		oDesign = new DSForm(Forms);
		// The team screen design is read from the forms table by form name and deserialized into a
		// bare DSForm; the two other team forms only need a row.
		oDesign.DeSerialize((string)oTable.FindValue("Form Name", Game.m_cFRM_TEAM, "Form Data"));

		Assert.IsType<DSButton>(oDesign.GetControl("cmdJoin"));
		Assert.IsType<DSListBox>(oDesign.GetControl("lstUnassignedPlayers"));
		Assert.IsType<DSVertScrollBar>(oDesign.GetControl("scrVertScroll"));
		Assert.IsType<DSEditBox>(oDesign.GetControl("txtSharedGold"));
		Assert.NotNull(oTable.FindValue("Form Name", Game.m_cFRM_CREATETEAM, "Form Data", false));
		Assert.NotNull(oTable.FindValue("Form Name", Game.m_cFRM_GIVERES, "Form Data", false));
	}

	[Fact]
	public void EveryCampaignLevel_NamesIslandsInTheIslandFile()
	{
		DSSortedList oIslands = null;

		SkipTheSplash();
		oIslands = Island.LoadIslandFile(new Game(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Campaign.islands"));
		for (int n = 0; n < Game.GobFile.GetTable(Game.m_cGOB_CAMPAIGN_TABLE).RowCount; n++)
		{
			// GetCmpgnStat numbers rows from 1, so loop row n is level n+1. Both the player's and
			// the computer's island names must be keys of the island file.
			Assert.True(oIslands.ContainsKey(Game.GetCmpgnStat(n + 1, Game.m_cGOB_CMPGSTATS_PLAYERISLANDNAME_CLMN).ToString()));
			Assert.True(oIslands.ContainsKey(Game.GetCmpgnStat(n + 1, Game.m_cGOB_CMPGSTATS_COMPISLANDNAME_CLMN).ToString()));
		}
		// Keeps the loop from passing on an empty table.
		Assert.True(Game.GobFile.GetTable(Game.m_cGOB_CAMPAIGN_TABLE).RowCount >= 2);
	}
	#endregion
}
