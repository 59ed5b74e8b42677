using System;
using System.Drawing;
using System.IO;

using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// One player's island: its grid of squares, credits and fuel with the income that the built
	/// squares earn, bases to place, team membership and its text record. The combat members
	/// (anti-air, fog of war, the home marines' defence, ImDead) are in IslandCombat.cs.
	/// </summary>
	public partial class Island
	{
		/// <summary>
		/// Separators of the text record. The record sits inside Game's record between [GIS]
		/// separators, so it holds neither [GIS] nor [GS]; squares keep their own [SS] and a team
		/// setup its [TMS].
		/// </summary>
		private static string m_cISLAND_SEP = "[IS]";
		private static string m_cISLANDSQUARE_SEP = "[ISQ]";

		/// <summary>
		/// Build progress every island makes per second with no building that adds "Build Income".
		/// Without it the first bases, which are themselves under construction, would never finish.
		/// </summary>
		private const double m_cBASEBUILDPERSECOND = 1;

		private Game m_oGame = null;
		private Square[,] m_oSquares = new Square[0, 0];

		private string m_sGlobalID = DSMisc.GetGUID();
		private string m_sName = "";
		private string m_sAIOwnerGlobalID = "";
		private long m_nOwnerSocketID = 0;
		private long m_nDirection = enumIslandDirection.FacingSouthEast;
		private int m_nColor = System.Drawing.Color.White.ToArgb();
		private bool m_bBarInDefaultPos = true;

		private long m_nMaxBasesToPlace = 3;
		private bool m_bBasesPlaced = false;

		private double m_nCredits = 0;
		private double m_nFuel = 0;
		private double m_nCreditIncomePerSecond = 0;
		private double m_nFuelIncomePerSecond = 0;
		private double m_nBuildPerSecond = m_cBASEBUILDPERSECOND;

		private long m_nCreditsSharedPerMinute = 0;
		private long m_nFuelSharedPerMinute = 0;
		private double m_nCreditsSharedUsed = 0;
		private double m_nFuelSharedUsed = 0;
		private double m_nTimeSinceSharedUsedReset = 0;

		private TeamSetup m_oTeamSetup = null;
		private string m_sGlobalIDOfPlayerWhoseTeamImOn = "";
		private bool m_bTeamJoinApproved = false;
		private bool m_bTeamQuitPending = false;
		private bool m_bTeamChanged = false;
		private long m_nNumberOfTeamMembers = 0;

		public Island(Game oGame)
		{
			m_oGame = oGame;
		}

		/// <summary>
		/// Gives the island a new size, every square holding the default terrain.
		/// </summary>
		public void SetSize(int nWidth, int nHeight)
		{
			m_oSquares = new Square[nWidth, nHeight];
			for (int x = 0; x < nWidth; x++)
			{
				for (int y = 0; y < nHeight; y++)
				{
					m_oSquares[x, y] = new Square(m_oGame);
					m_oSquares[x, y].X = x;
					m_oSquares[x, y].Y = y;
				}
			}
		}

		/// <summary>
		/// Returns null for a square off the map.
		/// </summary>
		public Square GetSquare(long nX, long nY)
		{
			if (nX < 0 || nY < 0 || nX >= Width || nY >= Height)
				return null;

			return m_oSquares[nX, nY];
		}

		public bool IsMyIsland()
		{
			return m_oGame.App != null && m_sGlobalID == m_oGame.App.MyIslandsGlobalID;
		}

		/// <summary>
		/// The squares a building covers when placed at (nX,nY), keyed "x,y", each holding the
		/// building key of its part. A building wider than one square is listed in "Building Stats"
		/// as the rows whose "GT 1 Square Parent Building Key" is its key, each part offset by its
		/// deltas the way MMIslandForm draws the drag preview. Parts off the map get a null value.
		/// </summary>
		private DSSortedList GetSquaresOfBuilding(long nGobBuildingKey, long nX, long nY)
		{
			DSSortedList oParts = new DSSortedList();
			DSGobTable oGobTable = Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE);
			object oParentKey = null;
			Point oPoint;

			for (int i = 0; i < oGobTable.RowCount; i++)
			{
				oParentKey = oGobTable.GetData(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTBLDKEY_CLMN, i);
				if (oParentKey != null && oParentKey is DBNull == false && (long)oParentKey == nGobBuildingKey)
				{
					oPoint = Game.MoveUpRight((long)oGobTable.GetData(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAX_CLMN, i), nX, nY);
					oPoint = Game.MoveUpLeft((long)oGobTable.GetData(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAY_CLMN, i) * -1, oPoint.X, oPoint.Y);
					oParts.Add(oPoint.X + "," + oPoint.Y, GetSquare(oPoint.X, oPoint.Y) == null ? null : oGobTable.GetData(Game.m_cGOB_BLDSTATS_BLDKEY_CLMN, i));
				}
			}

			if (oParts.Count == 0)
				oParts.Add(nX + "," + nY, GetSquare(nX, nY) == null ? null : (object)nGobBuildingKey);

			return oParts;
		}

		/// <summary>
		/// True when every square the building would cover is on the map, empty, and on terrain
		/// that can be built on.
		/// </summary>
		public bool CanBuildOnSquare(long nGobBuildingKey, long nX, long nY)
		{
			DSSortedList oParts = GetSquaresOfBuilding(nGobBuildingKey, nX, nY);
			Square oSquare = null;
			string[] saXY = null;

			for (int i = 0; i < oParts.Count; i++)
			{
				if (oParts.GetByIndex(i) == null)
					return false;

				saXY = ((string)oParts.GetKey(i)).Split(',');
				oSquare = GetSquare(Convert.ToInt64(saXY[0]), Convert.ToInt64(saXY[1]));
				if (oSquare.SquareStatus != enumSquareStatus.Empty || (bool)Game.GetTrnStat(oSquare.SquareType, Game.m_cGOB_TRNSTATS_CANBEBUILTON_CLMN) == false)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Starts building at (nX,nY), on every square of a building wider than one square.
		/// </summary>
		public void SetSquare(long nGobBuildingKey, long nX, long nY)
		{
			DSSortedList oParts = GetSquaresOfBuilding(nGobBuildingKey, nX, nY);
			string[] saXY = null;

			for (int i = 0; i < oParts.Count; i++)
			{
				if (oParts.GetByIndex(i) != null)
				{
					saXY = ((string)oParts.GetKey(i)).Split(',');
					GetSquare(Convert.ToInt64(saXY[0]), Convert.ToInt64(saXY[1])).SetSquare((long)oParts.GetByIndex(i));
				}
			}
		}

		/// <summary>
		/// Every square ("x,y" to Point) of the building wider than one square that stands on
		/// (nX,nY). Empty for a single-square building or no building. The parent square is found
		/// by walking back by this part's deltas, as Square.DamageSquare does.
		/// </summary>
		public DSSortedList GetCompositeBuilding(long nX, long nY)
		{
			DSSortedList oSquares = new DSSortedList();
			DSSortedList oParts = null;
			Square oSquare = GetSquare(nX, nY);
			object oParentKey = null;
			Point oParent;
			string[] saXY = null;

			if (oSquare == null || oSquare.GobBuildingKey < 0 || oSquare.SquareStatus == enumSquareStatus.Empty)
				return oSquares;

			oParentKey = Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_GT1SQR_PRNTBLDKEY_CLMN);
			if (oParentKey == null || oParentKey is DBNull)
				return oSquares;

			oParent = Game.MoveUpRight((long)Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAX_CLMN) * -1, nX, nY);
			oParent = Game.MoveUpLeft((long)Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAY_CLMN), oParent.X, oParent.Y);

			oParts = GetSquaresOfBuilding((long)oParentKey, oParent.X, oParent.Y);
			for (int i = 0; i < oParts.Count; i++)
			{
				if (oParts.GetByIndex(i) != null)
				{
					saXY = ((string)oParts.GetKey(i)).Split(',');
					oSquares.Add(oParts.GetKey(i), new Point(Convert.ToInt32(saXY[0]), Convert.ToInt32(saXY[1])));
				}
			}

			return oSquares;
		}

		/// <summary>
		/// Bases standing or being built, counting a base hidden under camouflage.
		/// </summary>
		public long GetNumberOfBasesOnIsland()
		{
			long nBases = 0;

			foreach (Square oSquare in m_oSquares)
			{
				if ((oSquare.SquareStatus == enumSquareStatus.Building || oSquare.SquareStatus == enumSquareStatus.Built) &&
					(oSquare.GobBuildingKey == Game.m_cGOB_BASE_KEY || oSquare.UnderCamoBuildingKey == Game.m_cGOB_BASE_KEY))
				{
					++nBases;
				}
			}

			return nBases;
		}

		/// <summary>
		/// The corner of the island's window that it faces (each part 0 or 1): missiles bend in
		/// there and the window starts scrolled to it.
		/// </summary>
		public Point GetArrowCorner()
		{
			if (m_nDirection == enumIslandDirection.FacingSouthEast)
				return new Point(1, 1);
			else if (m_nDirection == enumIslandDirection.FacingSouthWest)
				return new Point(0, 1);
			else if (m_nDirection == enumIslandDirection.FacingNorthWest)
				return new Point(0, 0);
			else
				return new Point(1, 0);
		}

		/// <summary>
		/// Income per second is the sum of "Money Income", "Fuel Income" and "Build Income" over the
		/// built squares. Construction, rearming and income run only on the machine that owns the
		/// island (the player's own, or an AI this machine manages); other machines take those
		/// values from received records. The shared-use counters start over every minute.
		/// </summary>
		public void Advance(double nElapsedTime)
		{
			bool bManagedHere = IsMyIsland();
			AI oAI = null;

			if (bManagedHere == false && m_sAIOwnerGlobalID.Length > 0 && m_oGame.App != null)
			{
				oAI = (AI)m_oGame.AIs.GetByKey(m_sAIOwnerGlobalID);
				bManagedHere = oAI != null && oAI.ManagerGlobalID == m_oGame.App.MyIslandsGlobalID;
			}

			m_nCreditIncomePerSecond = 0;
			m_nFuelIncomePerSecond = 0;
			m_nBuildPerSecond = m_cBASEBUILDPERSECOND;
			foreach (Square oSquare in m_oSquares)
			{
				if (oSquare.SquareStatus == enumSquareStatus.Built && oSquare.GobBuildingKey >= 0)
				{
					m_nCreditIncomePerSecond += Convert.ToDouble(Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_MONEYINCOME_CLMN));
					m_nFuelIncomePerSecond += Convert.ToDouble(Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FUELINCOM_CLMN));
					m_nBuildPerSecond += Convert.ToDouble(Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_BLDINCOME_CLMN));
				}
			}

			foreach (Square oSquare in m_oSquares)
			{
				oSquare.Advance(nElapsedTime, m_nBuildPerSecond, this, bManagedHere);
			}

			if (bManagedHere)
			{
				m_nCredits += m_nCreditIncomePerSecond * nElapsedTime;
				m_nFuel += m_nFuelIncomePerSecond * nElapsedTime;
			}

			m_nTimeSinceSharedUsedReset += nElapsedTime;
			if (m_nTimeSinceSharedUsedReset >= 60)
			{
				m_nTimeSinceSharedUsedReset = 0;
				m_nCreditsSharedUsed = 0;
				m_nFuelSharedUsed = 0;
			}

			AdvanceMetalMarineDefense(nElapsedTime);
		}

		/// <summary>
		/// The island's text record: its fields, each followed by [IS], then its squares, each
		/// followed by [ISQ]. With bOnlyChangedSquares only the squares flagged NeedToBeSent go in,
		/// and their flags are cleared.
		/// </summary>
		public string Serialize(bool bOnlyChangedSquares)
		{
			string sRecord = "";
			string sSquares = "";

			sRecord = m_sGlobalID + m_cISLAND_SEP +
				m_sName + m_cISLAND_SEP +
				m_sAIOwnerGlobalID + m_cISLAND_SEP +
				m_nOwnerSocketID + m_cISLAND_SEP +
				Width + m_cISLAND_SEP +
				Height + m_cISLAND_SEP +
				m_nDirection + m_cISLAND_SEP +
				m_nColor + m_cISLAND_SEP +
				m_bBarInDefaultPos + m_cISLAND_SEP +
				m_nMaxBasesToPlace + m_cISLAND_SEP +
				m_bBasesPlaced + m_cISLAND_SEP +
				m_nCredits + m_cISLAND_SEP +
				m_nFuel + m_cISLAND_SEP +
				m_nCreditsSharedPerMinute + m_cISLAND_SEP +
				m_nFuelSharedPerMinute + m_cISLAND_SEP +
				m_nCreditsSharedUsed + m_cISLAND_SEP +
				m_nFuelSharedUsed + m_cISLAND_SEP +
				m_sGlobalIDOfPlayerWhoseTeamImOn + m_cISLAND_SEP +
				m_bTeamJoinApproved + m_cISLAND_SEP +
				m_bTeamQuitPending + m_cISLAND_SEP +
				m_bTeamChanged + m_cISLAND_SEP +
				m_nNumberOfTeamMembers + m_cISLAND_SEP +
				(m_oTeamSetup == null ? "" : m_oTeamSetup.Serialize()) + m_cISLAND_SEP;

			foreach (Square oSquare in m_oSquares)
			{
				if (bOnlyChangedSquares == false || oSquare.NeedToBeSent)
				{
					sSquares += oSquare.Serialize() + m_cISLANDSQUARE_SEP;
					if (bOnlyChangedSquares)
						oSquare.NeedToBeSent = false;
				}
			}

			return sRecord + sSquares + m_cISLAND_SEP;
		}

		/// <summary>
		/// Reads a record written by Serialize. A record of another size rebuilds the squares;
		/// otherwise only the squares in the record change.
		/// </summary>
		public void DeSerialize(string sRecord)
		{
			string[] saFields = DSMisc.Split(sRecord, m_cISLAND_SEP);
			string[] saSquares = null;
			Square oRead = null;
			int nWidth = Convert.ToInt32(saFields[4]);
			int nHeight = Convert.ToInt32(saFields[5]);

			m_sGlobalID = saFields[0];
			m_sName = saFields[1];
			m_sAIOwnerGlobalID = saFields[2];
			m_nOwnerSocketID = Convert.ToInt64(saFields[3]);
			m_nDirection = Convert.ToInt64(saFields[6]);
			m_nColor = Convert.ToInt32(saFields[7]);
			m_bBarInDefaultPos = Convert.ToBoolean(saFields[8]);
			m_nMaxBasesToPlace = Convert.ToInt64(saFields[9]);
			m_bBasesPlaced = Convert.ToBoolean(saFields[10]);
			m_nCredits = Convert.ToDouble(saFields[11]);
			m_nFuel = Convert.ToDouble(saFields[12]);
			m_nCreditsSharedPerMinute = Convert.ToInt64(saFields[13]);
			m_nFuelSharedPerMinute = Convert.ToInt64(saFields[14]);
			m_nCreditsSharedUsed = Convert.ToDouble(saFields[15]);
			m_nFuelSharedUsed = Convert.ToDouble(saFields[16]);
			m_sGlobalIDOfPlayerWhoseTeamImOn = saFields[17];
			m_bTeamJoinApproved = Convert.ToBoolean(saFields[18]);
			m_bTeamQuitPending = Convert.ToBoolean(saFields[19]);
			m_bTeamChanged = Convert.ToBoolean(saFields[20]);
			m_nNumberOfTeamMembers = Convert.ToInt64(saFields[21]);
			m_oTeamSetup = null;
			if (saFields[22].Length > 0)
			{
				m_oTeamSetup = new TeamSetup();
				m_oTeamSetup.DeSerialize(saFields[22]);
			}

			if (nWidth != Width || nHeight != Height)
				SetSize(nWidth, nHeight);

			saSquares = DSMisc.Split(saFields[23], m_cISLANDSQUARE_SEP);
			for (int i = 0; i < saSquares.Length; i++)
			{
				if (saSquares[i].Length > 0)
				{
					oRead = new Square(m_oGame);
					oRead.DeSerialize(saSquares[i]);
					GetSquare(oRead.X, oRead.Y).DeSerialize(saSquares[i]);
				}
			}
		}

		/// <summary>
		/// Reads an island file: one island record (Serialize(false)) per line, keyed by Name in the
		/// list returned. The campaign levels, the map editor and network play all use this format.
		/// </summary>
		public static DSSortedList LoadIslandFile(Game oGame, string sFileName)
		{
			DSSortedList oIslands = new DSSortedList();
			Island oIsland = null;

			foreach (string sLine in File.ReadAllLines(sFileName))
			{
				if (sLine.Length > 0)
				{
					oIsland = new Island(oGame);
					oIsland.DeSerialize(sLine);
					oIslands.Add(oIsland.Name, oIsland);
				}
			}

			return oIslands;
		}

		public static void SaveIslandFile(string sFileName, DSSortedList oIslands)
		{
			string[] saLines = new string[oIslands.Count];

			for (int i = 0; i < oIslands.Count; i++)
				saLines[i] = ((Island)oIslands.GetByIndex(i)).Serialize(false);

			File.WriteAllLines(sFileName, saLines);
		}

		#region Properties
		public string GlobalID
		{
			get { return m_sGlobalID; }
			set { m_sGlobalID = value; }
		}
		public string Name
		{
			get { return m_sName; }
			set { m_sName = value; }
		}
		public string AIOwnerGlobalID
		{
			get { return m_sAIOwnerGlobalID; }
			set { m_sAIOwnerGlobalID = value; }
		}
		public long OwnerSocketID
		{
			get { return m_nOwnerSocketID; }
			set { m_nOwnerSocketID = value; }
		}
		public int Width
		{
			get { return m_oSquares.GetLength(0); }
		}
		public int Height
		{
			get { return m_oSquares.GetLength(1); }
		}
		/// <summary>
		/// One of the enumIslandDirection values.
		/// </summary>
		public long Direction
		{
			get { return m_nDirection; }
			set { m_nDirection = value; }
		}
		public int Color
		{
			get { return m_nColor; }
			set { m_nColor = value; }
		}
		public bool BarInDefaultPos
		{
			get { return m_bBarInDefaultPos; }
			set { m_bBarInDefaultPos = value; }
		}
		public long MaxBasesToPlace
		{
			get { return m_nMaxBasesToPlace; }
			set { m_nMaxBasesToPlace = value; }
		}
		public bool BasesPlaced
		{
			get { return m_bBasesPlaced; }
			set { m_bBasesPlaced = value; }
		}
		public double Credits
		{
			get { return m_nCredits; }
			set { m_nCredits = value; }
		}
		public double Fuel
		{
			get { return m_nFuel; }
			set { m_nFuel = value; }
		}
		public double CreditIncomePerSecond
		{
			get { return m_nCreditIncomePerSecond; }
		}
		public double FuelIncomePerSecond
		{
			get { return m_nFuelIncomePerSecond; }
		}
		public long CreditsSharedPerMinute
		{
			get { return m_nCreditsSharedPerMinute; }
			set { m_nCreditsSharedPerMinute = value; }
		}
		public long FuelSharedPerMinute
		{
			get { return m_nFuelSharedPerMinute; }
			set { m_nFuelSharedPerMinute = value; }
		}
		public double CreditsSharedUsed
		{
			get { return m_nCreditsSharedUsed; }
			set { m_nCreditsSharedUsed = value; }
		}
		public double FuelSharedUsed
		{
			get { return m_nFuelSharedUsed; }
			set { m_nFuelSharedUsed = value; }
		}
		public TeamSetup TeamSetup
		{
			get { return m_oTeamSetup; }
			set { m_oTeamSetup = value; }
		}
		public string GlobalIDOfPlayerWhoseTeamImOn
		{
			get { return m_sGlobalIDOfPlayerWhoseTeamImOn; }
			set { m_sGlobalIDOfPlayerWhoseTeamImOn = value; }
		}
		public bool TeamJoinApproved
		{
			get { return m_bTeamJoinApproved; }
			set { m_bTeamJoinApproved = value; }
		}
		public bool TeamQuitPending
		{
			get { return m_bTeamQuitPending; }
			set { m_bTeamQuitPending = value; }
		}
		public bool TeamChanged
		{
			get { return m_bTeamChanged; }
			set { m_bTeamChanged = value; }
		}
		public long NumberOfTeamMembers
		{
			get { return m_nNumberOfTeamMembers; }
			set { m_nNumberOfTeamMembers = value; }
		}
		#endregion Properties
	}
}
