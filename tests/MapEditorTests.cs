/*
 * Drives the map editor through the game's own interface. Each test builds a fresh app on a
 * temporary INI that holds only the header line, opens the editor from the main menu, and then
 * works through GameDriver's clicks, drags and frames. These land on the editor menu, the terrain
 * palette, the shop, the island edit windows and the popup. Helpers find an island's edit window
 * by island name and compute the screen point of a palette cell. Results are checked on the Island
 * objects themselves, and saves go to a temporary island file that Dispose deletes along with the
 * INI.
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

namespace Tests
{
	/// <summary>
	/// The map editor (issue 10), driven the way the program runs: the main menu's button, the
	/// engine's frames, and mouse input through DSForms onto the palette, the shop, the island
	/// windows and the popup.
	/// </summary>
	public class MapEditorTests : GameDriver, IDisposable
	{
		private string m_sINIFileName;
		private string m_sIslandFile;

		public MapEditorTests()
		{
			// GetTempFileName creates empty files; the INI then gets the header line so that the
			// app reads it as a valid INI.
			m_sINIFileName = Path.GetTempFileName();
			m_sIslandFile = Path.GetTempFileName();
			File.WriteAllText(m_sINIFileName, "IxtaLia INI v1.1\n");
			m_oApp = NewApp(m_sINIFileName);
		}

		public void Dispose()
		{
			// The app is closed before its files are deleted.
			m_oApp.Close();
			File.Delete(m_sINIFileName);
			File.Delete(m_sIslandFile);
		}

		#region Helpers
		// Splash skipped, the game GOB loaded, then the main menu's map-editor button.
		private void OpenEditor()
		{
			SkipTheSplash();
			ClickButton("MainMenuForm", "btn3MapEditor");
			// The engine gets three frames to act on the button before tests look for the editor's
			// forms.
			Frame(0.01);
			Frame(0.01);
			Frame(0.01);
		}

		private void Type(string sEditBox, string sText)
		{
			((DSEditBox)Forms.GetForm("EditorMenuForm").GetControl(sEditBox)).Text = sText;
		}

		private MMIslandForm Window(string sIslandName)
		{
			// Edit windows are named by a prefix plus the island's GlobalID, so the island is
			// found by name first; no match returns null.
			foreach (Island oIsland in m_oApp.Game.Islands.GetValueList())
			{
				if (oIsland.Name == sIslandName)
					return (MMIslandForm)Forms.GetForm(Game.m_cEDITISLANDFORMNAME + oIsland.GlobalID);
			}
			return null;
		}

		// Terrain type n sits at column n % 4, row n / 4 of the palette.
		private Point PaletteCell(int nTerrain)
		{
			DSForm oPalette = Forms.GetForm(Game.m_cFRM_TERRAIN);

			// For terrain 5, column 1 and row 1; the +20 and +10 put the point inside the cell
			// rather than on its edge.
			return new Point((int)(oPalette.Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH + nTerrain % 4 * Game.m_cSQRW_TRN + 20), (int)(oPalette.Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH + nTerrain / 4 * Game.m_cSQRH_TRN + 10));
		}

		private void NewIsland(string sName, string sWidth, string sHeight)
		{
			Type("txtIslandName", sName);
			Type("txtIslandWidth", sWidth);
			Type("txtIslandHeight", sHeight);
			ClickButton("EditorMenuForm", "btnNewIsland");
			Frame(0.01);
		}

		private string Notice
		{
			get { return ((DSLabel)Forms.GetForm("EditorMenuForm").GetControl("lblEditorNotice")).Label; }
		}
		#endregion

		[Fact]
		public void MapEditor_OpensTheCampaignIslandsInEditWindows_WithNoIslandOfItsOwn()
		{
			OpenEditor();

			Assert.Equal(enumStates.MapEditor, m_oApp.GameState);
			Assert.Null(m_oApp.GetMyIsland());
			Assert.NotNull(Forms.GetForm(Game.m_cFRM_TERRAIN));
			Assert.NotNull(Forms.GetForm(Game.m_cFRM_PURCHASE));
			Assert.NotNull(Window("Home Isle"));
			// The island has an edit window but no in-game island form.
			Assert.Null(Forms.GetForm(Game.m_cISLANDFORMNAME + Window("Home Isle").Island.GlobalID));
		}

		[Fact]
		public void NewIsland_WithTerrainABuildingAndADamagedSquare_IsSavedAndLoadedBackUnchanged()
		{
			Island oIsland = null;
			string sSaved = "";

			OpenEditor();
			// Pressed before the island is made, so the new island faces south-west.
			ClickButton("EditorMenuForm", "btnDirection");
			NewIsland("Test Rock", "12", "10");
			oIsland = Window("Test Rock").Island;
			Assert.Equal(12, oIsland.Width);
			Assert.Equal(10, oIsland.Height);
			Assert.Equal(enumIslandDirection.FacingSouthWest, oIsland.Direction);

			Drag(PaletteCell(3), ScreenOf(Window("Test Rock"), 5, 5));
			Assert.Equal(3, oIsland.GetSquare(5, 5).SquareType);

			Drag(ShopCell(0, 0), ScreenOf(Window("Test Rock"), 6, 6));
			Assert.Equal(enumSquareStatus.Built, oIsland.GetSquare(6, 6).SquareStatus);
			Assert.True(oIsland.GetSquare(6, 6).Strength > 0);

			Click(ScreenOf(Window("Test Rock"), 6, 6), 1);
			ClickButton(Game.m_cFRM_POPUP, "btnDamage");
			Assert.Equal(enumSquareStatus.Destroyed, oIsland.GetSquare(6, 6).SquareStatus);

			Type("txtIslandFile", m_sIslandFile);
			ClickButton("EditorMenuForm", "btnSave");
			// The island is serialized after saving, then compared with the one Load builds anew
			// from the file.
			sSaved = oIsland.Serialize(false);
			ClickButton("EditorMenuForm", "btnLoad");
			Frame(0.01);

			Assert.NotSame(oIsland, Window("Test Rock").Island);
			Assert.Equal(sSaved, Window("Test Rock").Island.Serialize(false));
			// Four islands: the three campaign islands plus Test Rock.
			Assert.Equal(4, m_oApp.Game.Islands.Count);
		}

		[Fact]
		public void FoldingAWindow_RemovesItsIslandFromTheSavedFile()
		{
			MMIslandForm oWindow = null;

			OpenEditor();
			oWindow = Window("Home Isle");
			Click(new Point(oWindow.Right - 31 + 8, oWindow.Top + 8 + 8), 0);
			// Rendering repeatedly lets the fold run until the window's form is gone.
			for (int i = 0; i < 40; i++)
				oWindow.Render();
			Assert.Null(Forms.GetForm(oWindow.Name));

			Type("txtIslandFile", m_sIslandFile);
			ClickButton("EditorMenuForm", "btnSave");

			// Two of the three campaign islands remain in the saved file.
			Assert.Equal(2, Island.LoadIslandFile(m_oApp.Game, m_sIslandFile).Count);
			Assert.False(Island.LoadIslandFile(m_oApp.Game, m_sIslandFile).ContainsKey("Home Isle"));
		}

		[Fact]
		public void ANameAlreadyUsed_IsRefused()
		{
			OpenEditor();
			// The name is refused, so the island count stays at three and the notice explains why.
			NewIsland("Home Isle", "", "");

			Assert.Equal(3, m_oApp.Game.Islands.Count);
			Assert.Contains("There is an island called Home Isle", Notice);
		}

		[Fact]
		public void Bulldozing_InTheEditor_NeedsNoCreditsAndTakesNone()
		{
			Island oIsland = null;

			OpenEditor();
			Click(new Point(Window("Home Isle").Left + 10, Window("Home Isle").Top + 5), 0);
			oIsland = Window("Home Isle").Island;
			// With the credits set to 2, the final check proves that bulldozing took none of them.
			oIsland.Credits = 2;
			Drag(ShopCell(0, 0), ScreenOf(Window("Home Isle"), 4, 4));
			Click(ScreenOf(Window("Home Isle"), 4, 4), 1);
			Assert.True(Forms.GetForm(Game.m_cFRM_POPUP).GetControl("btnBulldoze").Enabled);
			ClickButton(Game.m_cFRM_POPUP, "btnBulldoze");

			Assert.Equal(enumSquareStatus.Empty, oIsland.GetSquare(4, 4).SquareStatus);
			Assert.Equal(2, oIsland.Credits);
		}

		[Fact]
		public void ACampaignIsland_ChangedAndSavedInTheEditor_IsTheOneLevelOnePlaysOn()
		{
			string sCampaignFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Campaign.islands");
			// Saving with no file typed writes the real campaign data file, so its bytes are kept
			// and restored in finally.
			byte[] aOriginal = File.ReadAllBytes(sCampaignFile);

			try
			{
				OpenEditor();
				// Home Isle's window is the first, under the others: a click on its corner raises it.
				Click(new Point(Window("Home Isle").Left + 10, Window("Home Isle").Top + 5), 0);
				Drag(PaletteCell(3), ScreenOf(Window("Home Isle"), 4, 4));
				ClickButton("EditorMenuForm", "btnSave");
				ClickButton("EditorMenuForm", "btnMainMenu");
				ClickButton("MainMenuForm", "btn1Campaign");
				Frame(0.01);
				Frame(0.01);

				Assert.Equal(enumStates.InGame, m_oApp.GameState);
				// The first campaign level plays on the island as edited, with terrain 3 at square
				// 4, 4.
				Assert.Equal(3, m_oApp.GetMyIsland().Island.GetSquare(4, 4).SquareType);
			}
			finally
			{
				File.WriteAllBytes(sCampaignFile, aOriginal);
			}
		}
	}
}
