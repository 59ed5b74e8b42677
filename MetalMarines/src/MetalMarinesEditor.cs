using System;
using System.Drawing;
using System.IO;
using Microsoft.DirectX;

using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// The map editor: LoadingGOBForMapEditor, then MapEditor. It shows the editor menu, the
	/// terrain palette, the shop with the "Show In MapEditor" buildings and a window in edit mode
	/// ("mnuEditPlayer_") for each island of the island file. Drops on a window set terrain or
	/// place buildings already built; the popup damages, bulldozes and builds up; folding a
	/// window removes its island. The islands are saved in the island file format
	/// (Island.SaveIslandFile) that the campaign levels and the network lobby read, by default to
	/// the campaign's own file, so an edited island is the one a level then plays on.
	/// </summary>
	public partial class MetalMarines
	{
		private const string m_cFRM_EDITORMENU = "EditorMenuForm";
		private const string m_cTXT_EDITORFILE = "txtIslandFile";
		private const string m_cTXT_EDITORNAME = "txtIslandName";
		private const string m_cTXT_EDITORWIDTH = "txtIslandWidth";
		private const string m_cTXT_EDITORHEIGHT = "txtIslandHeight";
		private const string m_cBTN_EDITORDIRECTION = "btnDirection";
		private const string m_cLBL_EDITORNOTICE = "lblEditorNotice";
		/// <summary>
		/// A new island is this many squares each way when its width or height is left blank.
		/// </summary>
		private const int m_cEDITOR_DEFAULTSIZE = 16;
		private static string[] m_saDirectionNames = new string[] { "South East", "South West", "North West", "North East" };

		private long m_nNewIslandDirection = enumIslandDirection.FacingSouthEast;

		/// <summary>
		/// Opens the editor on the campaign's island file: a Game with no island of this machine's
		/// own (GetMyIsland is null), the editor menu, the terrain palette, the shop and a window
		/// for each island.
		/// </summary>
		public void StartMapEditor()
		{
			MMPlaceTerrainForm oTerrainForm = null;
			MMPurchaseForm oPurchaseForm = null;

			m_oGame = new Game();
			m_oGame.App = this;
			m_oGame.GameEngine = m_oGameEngine;
			m_oGame.IslandFileName = Path.Combine(m_sDataPath, m_cCAMPAIGNISLANDFILE);
			m_sMyIslandsGlobalID = "";
			m_oSelectedSquares = new DSSortedList();
			m_oGroupsOfSelectedSquares = new DSSortedList();
			// The shop sizes itself for the editor's rows, so the state comes first.
			SetState(enumStates.MapEditor);

			ShowEditorMenu();

			oTerrainForm = new MMPlaceTerrainForm(m_oGameEngine.Forms);
			oTerrainForm.Name = Game.m_cFRM_TERRAIN;
			oTerrainForm.App = this;
			oTerrainForm.Location = new Point(10, 330);
			m_oGameEngine.Forms.Add(oTerrainForm);

			oPurchaseForm = new MMPurchaseForm(m_oGameEngine.Forms);
			oPurchaseForm.Name = Game.m_cFRM_PURCHASE;
			oPurchaseForm.App = this;
			oPurchaseForm.Location = new Point(800, 10);
			m_oGameEngine.Forms.Add(oPurchaseForm);

			LoadIslands(m_oGame.IslandFileName);
		}

		private void ShowEditorMenu()
		{
			DSForm oMenu = new DSForm(m_oGameEngine.Forms);

			oMenu.Name = m_cFRM_EDITORMENU;
			oMenu.Location = new Point(10, 10);
			oMenu.Size = new Vector2(280, 310);
			oMenu.AddControl_Label("lblFile", new Point(10, 10), new Vector2(260, 20), "Island file (blank: " + m_cCAMPAIGNISLANDFILE + ")").FontColor = Color.White;
			oMenu.AddControl_EditBox(m_cTXT_EDITORFILE, new Point(10, 30), new Vector2(260, 24), "");
			oMenu.AddControl_Button("btnLoad", new Point(10, 60), new Vector2(125, 26), "Load").Click += new EventHandler(EditorLoad_Click);
			oMenu.AddControl_Button("btnSave", new Point(145, 60), new Vector2(125, 26), "Save").Click += new EventHandler(EditorSave_Click);
			oMenu.AddControl_Label("lblNew", new Point(10, 100), new Vector2(260, 20), "New island: name, width, height").FontColor = Color.White;
			oMenu.AddControl_EditBox(m_cTXT_EDITORNAME, new Point(10, 120), new Vector2(260, 24), "");
			oMenu.AddControl_EditBox(m_cTXT_EDITORWIDTH, new Point(10, 150), new Vector2(125, 24), "");
			oMenu.AddControl_EditBox(m_cTXT_EDITORHEIGHT, new Point(145, 150), new Vector2(125, 24), "");
			oMenu.AddControl_Button(m_cBTN_EDITORDIRECTION, new Point(10, 180), new Vector2(260, 26), "Facing " + m_saDirectionNames[m_nNewIslandDirection]).Click += new EventHandler(EditorDirection_Click);
			oMenu.AddControl_Button("btnNewIsland", new Point(10, 212), new Vector2(260, 26), "New Island").Click += new EventHandler(EditorNewIsland_Click);
			oMenu.AddControl_Button("btnMainMenu", new Point(10, 250), new Vector2(260, 26), "Back To Main Menu").Click += new EventHandler(EditorMainMenu_Click);
			oMenu.AddControl_Label(m_cLBL_EDITORNOTICE, new Point(10, 282), new Vector2(260, 20), "").FontColor = Color.White;
			m_oGameEngine.Forms.Add(oMenu);
		}

		private DSForm EditorMenu
		{
			get { return m_oGameEngine.Forms.GetForm(m_cFRM_EDITORMENU); }
		}

		private string EditorText(string sEditBox)
		{
			return ((DSEditBox)EditorMenu.GetControl(sEditBox)).Text.Trim();
		}

		private void EditorNotice(string sMessage)
		{
			((DSLabel)EditorMenu.GetControl(m_cLBL_EDITORNOTICE)).Label = sMessage;
		}

		/// <summary>
		/// The file named in the menu, in the Data folder; the campaign's when blank.
		/// </summary>
		private string EditorFileName()
		{
			if (EditorText(m_cTXT_EDITORFILE).Length == 0)
				return Path.Combine(m_sDataPath, m_cCAMPAIGNISLANDFILE);

			return Path.Combine(m_sDataPath, EditorText(m_cTXT_EDITORFILE));
		}

		private void EditorLoad_Click(object sender, EventArgs e)
		{
			if (File.Exists(EditorFileName()) == false)
			{
				EditorNotice("No such file.");
				return;
			}
			LoadIslands(EditorFileName());
		}

		private void EditorSave_Click(object sender, EventArgs e)
		{
			SaveIslands(EditorFileName());
		}

		private void EditorDirection_Click(object sender, EventArgs e)
		{
			m_nNewIslandDirection = (m_nNewIslandDirection + 1) % m_saDirectionNames.Length;
			((DSButton)EditorMenu.GetControl(m_cBTN_EDITORDIRECTION)).Label = "Facing " + m_saDirectionNames[m_nNewIslandDirection];
		}

		/// <summary>
		/// A new island of the size and direction chosen, all default terrain. The island file
		/// keys islands by name, so a name already used is refused; a blank one gets the next free
		/// "Island N".
		/// </summary>
		private void EditorNewIsland_Click(object sender, EventArgs e)
		{
			Island oIsland = new Island(m_oGame);
			string sName = EditorText(m_cTXT_EDITORNAME);
			int nWidth = m_cEDITOR_DEFAULTSIZE;
			int nHeight = m_cEDITOR_DEFAULTSIZE;

			if (EditorText(m_cTXT_EDITORWIDTH).Length > 0 && int.TryParse(EditorText(m_cTXT_EDITORWIDTH), out nWidth) == false ||
				EditorText(m_cTXT_EDITORHEIGHT).Length > 0 && int.TryParse(EditorText(m_cTXT_EDITORHEIGHT), out nHeight) == false ||
				nWidth < 1 || nHeight < 1)
			{
				EditorNotice("Width and height are whole numbers.");
				return;
			}
			for (int i = m_oGame.Islands.Count + 1; sName.Length == 0; i++)
			{
				if (GetEditIslandByName("Island " + i) == null)
					sName = "Island " + i;
			}
			if (GetEditIslandByName(sName) != null)
			{
				EditorNotice("There is an island called " + sName + ".");
				return;
			}

			oIsland.Name = sName;
			oIsland.Direction = m_nNewIslandDirection;
			oIsland.SetSize(nWidth, nHeight);
			AddEditIsland(oIsland);
			EditorNotice("Made " + sName + ".");
		}

		private Island GetEditIslandByName(string sName)
		{
			foreach (Island oIsland in m_oGame.Islands.GetValueList())
			{
				if (oIsland.Name == sName)
					return oIsland;
			}
			return null;
		}

		/// <summary>
		/// The editor's islands are the Game's, each in a window named "mnuEditPlayer_" + id.
		/// </summary>
		private void AddEditIsland(Island oIsland)
		{
			MMIslandForm oForm = null;
			int nOffset = 30 * (m_oGame.Islands.Count % 5);

			m_oGame.AddIsland(oIsland);
			oForm = NewIslandForm(oIsland, Game.m_cEDITISLANDFORMNAME);
			oForm.Location = new Point(300 + nOffset, 10 + nOffset);
			m_oGameEngine.Forms.Add(oForm);
		}

		private void RemoveEditIslands()
		{
			foreach (Island oIsland in m_oGame.Islands.GetValueList())
				m_oGameEngine.Forms.Remove(Game.m_cEDITISLANDFORMNAME + oIsland.GlobalID);
			m_oGame.Islands.Clear();
			m_oSelectedSquares = new DSSortedList();
			m_oGameEngine.Forms.Remove(Game.m_cFRM_POPUP);
		}

		/// <summary>
		/// Puts the islands of the file in place of those being edited.
		/// </summary>
		public void LoadIslands(string sFileName)
		{
			DSSortedList oIslands = Island.LoadIslandFile(m_oGame, sFileName);

			RemoveEditIslands();
			m_oGame.IslandFileName = sFileName;
			foreach (Island oIsland in oIslands.GetValueList())
				AddEditIsland(oIsland);
			EditorNotice("Loaded " + Path.GetFileName(sFileName) + ".");
		}

		/// <summary>
		/// Writes the islands whose windows are still there; an island whose window was folded
		/// away is dropped first.
		/// </summary>
		public void SaveIslands(string sFileName)
		{
			foreach (Island oIsland in new System.Collections.ArrayList(m_oGame.Islands.Values))
			{
				if (m_oGameEngine.Forms.GetForm(Game.m_cEDITISLANDFORMNAME + oIsland.GlobalID) == null)
					m_oGame.RemoveIsland(oIsland.GlobalID);
			}
			Island.SaveIslandFile(sFileName, m_oGame.Islands);
			m_oGame.IslandFileName = sFileName;
			EditorNotice("Saved " + Path.GetFileName(sFileName) + ".");
		}

		private void EditorMainMenu_Click(object sender, EventArgs e)
		{
			RemoveEditIslands();
			foreach (string sForm in new string[] { m_cFRM_EDITORMENU, Game.m_cFRM_TERRAIN, Game.m_cFRM_PURCHASE, "MMPurchaseHoverForm" })
				m_oGameEngine.Forms.Remove(sForm);
			m_oGame = null;
			ShowMainMenu();
		}
	}
}
