using System;
using System.Drawing;
using Microsoft.DirectX;

using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// The end of a level, on the application form: once Game.GameIsOver, who won, then the next
	/// campaign level, or the main menu after a loss, the last level or a network game.
	/// </summary>
	public partial class MetalMarines
	{
		private const string m_cFRM_LEVELOVER = "LevelOverForm";

		/// <summary>
		/// Called every frame in game, after Game.Advance.
		/// </summary>
		private void CheckLevelOver()
		{
			DSForm oMenu = null;

			if (m_nGameState != enumStates.InGame || m_oGameEngine.Forms.GetForm(m_cFRM_LEVELOVER) != null || m_oGame.GameIsOver() == false)
				return;

			oMenu = NewMenuForm(m_cFRM_LEVELOVER, 2);
			oMenu.AddControl_Label("lblWinners", new Point(20, 20), new Vector2(200, 20), (m_oGame.Winners == null ? "Nobody" : m_oGame.Winners.Name) + " wins").FontColor = Color.White;
			if (m_oGame.GetNextCampaignLevelID() > 0)
				oMenu.AddControl_Button("btn1NextLevel", new Point(20, 60), new Vector2(200, 30), "Next Level").Click += new EventHandler(NextLevel_Click);
			else
				oMenu.AddControl_Button("btn1MainMenu", new Point(20, 60), new Vector2(200, 30), "Main Menu").Click += new EventHandler(BackToMainMenu_Click);
			m_oGameEngine.Forms.Add(oMenu);
			oMenu.IsModal = true;
		}

		private void NextLevel_Click(object sender, EventArgs e)
		{
			int nNextLevel = m_oGame.GetNextCampaignLevelID();

			BackToMainMenu_Click(sender, e);
			m_oGameEngine.Forms.Remove(m_cFRM_MAINMENU);
			m_nLevelToLoad = nNextLevel;
			SetState(enumStates.LoadingGOBForGame);
		}
	}
}
