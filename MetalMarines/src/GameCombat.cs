namespace MetalMarines
{
	using System;
	using System.Collections;
	using System.Drawing;

	public partial class Game
	{
		//--------------------------------------------------------------------
		// The squares an explosion of this radius covers: every square within GetDistance of
		// the centre, the centre included, measured the way MMIslandForm tints a range. Squares
		// off the map are included; callers skip them through GetSquare returning null.
		//--------------------------------------------------------------------
		public static Point[] GetSquaresInRadius(long nRadius, long nSquareX, long nSquareY)
		{
			ArrayList oPoints = new ArrayList();

			for(long x = nSquareX - nRadius; x <= nSquareX + nRadius; x ++)
			{
				for(long y = nSquareY - nRadius; y <= nSquareY + nRadius; y ++)
				{
					if(GetDistance(x, y, nSquareX, nSquareY) <= nRadius)
						oPoints.Add(new Point((int)x, (int)y));
				}
			}

			return (Point[])oPoints.ToArray(typeof(Point));
		}

		//--------------------------------------------------------------------
		// The computer opponent of a campaign level, from its "Campaign" row: the AI runs
		// oComputerIsland, managed by this machine. "AI Level" runs 1 (Noob) to 5 (Obscene), as
		// AI.Advance numbers them.
		//--------------------------------------------------------------------
		public AI AddCampaignAI(Island oComputerIsland)
		{
			AI oAI = new AI();

			oAI.Game = this;
			oAI.App = m_oApp;
			oAI.Name = GetCmpgnStat(m_nCurrentSinglePlayerLevelID, m_cGOB_CMPGSTATS_AINAME_CLMN).ToString();
			oAI.AILevel = (enumAILevels)(Convert.ToInt32(GetCmpgnStat(m_nCurrentSinglePlayerLevelID, m_cGOB_CMPGSTATS_AILEVEL_CLMN)) - 1);
			oAI.ManagerGlobalID = m_oApp.MyIslandsGlobalID;
			oComputerIsland.AIOwnerGlobalID = oAI.GlobalID;
			m_oAIs.Add(oAI.GlobalID, oAI);

			return oAI;
		}

		//--------------------------------------------------------------------
		// Once GameIsOver: the campaign level to go on to, or 0 (back to the main menu) outside a
		// campaign level, when this machine's island lost or when this was the last level.
		//--------------------------------------------------------------------
		public int GetNextCampaignLevelID()
		{
			if(m_nCurrentSinglePlayerLevelID == 0 || m_oWinningTeam == null || OnSameTeam(m_oWinningTeam, GetIsland(m_oApp.MyIslandsGlobalID)) == false)
				return 0;
			if(m_nCurrentSinglePlayerLevelID >= GobFile.GetTable(m_cGOB_CAMPAIGN_TABLE).RowCount)
				return 0;

			return m_nCurrentSinglePlayerLevelID + 1;
		}
	}
}
