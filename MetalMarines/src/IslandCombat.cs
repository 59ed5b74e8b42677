using System;
using System.Drawing;

using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// The combat side of an island: its anti-air, the fog of war other islands see it through,
	/// its home Metal Marines and turrets defending against landed marines, and its death once no
	/// base is left.
	/// </summary>
	public partial class Island
	{
		//What each other island last saw of this one: viewer GlobalID -> DSSortedList ("x,y" -> Square)
		private DSSortedList m_oSquaresICanSee = new DSSortedList();

		//--------------------------------------------------------------------
		// The squares whose AA can fire: built, armed and "Fires AA".
		//--------------------------------------------------------------------
		public DSSortedList GetAAShots()
		{
			DSSortedList oAAShots = new DSSortedList();
			Square oSquare = null;

			for(long x = 0; x < Width; x ++)
			{
				for(long y = 0; y < Height; y ++)
				{
					oSquare = GetSquare(x, y);
					if(oSquare.SquareStatus == enumSquareStatus.Built && oSquare.Armed == true && GetBldStatBool(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESAA_CLMN) == true)
						oAAShots.Add(x.ToString() + "," + y.ToString(), oSquare);
				}
			}

			return oAAShots;
		}

		//--------------------------------------------------------------------
		// Chance (0..1) that the AA at nAAX,nAAY hits a shot aimed at nTargetX,nTargetY: its
		// "AA Base Boost", less "AA Loss Per Square" for every square to the target, plus the
		// "Radar Effect" of every built square on this island.
		//--------------------------------------------------------------------
		public double CalculateChanceToHit(long nAAX, long nAAY, long nTargetX, long nTargetY)
		{
			Square oAASquare = null;
			Square oSquare = null;
			double nChance = 0;

			oAASquare = GetSquare(nAAX, nAAY);
			nChance = GetBldStatDouble(oAASquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_AABASEBOOST_CLMN) -
				GetBldStatDouble(oAASquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_AALOSSPERSQUARE_CLMN) * Game.GetDistance(nAAX, nAAY, nTargetX, nTargetY);

			for(long x = 0; x < Width; x ++)
			{
				for(long y = 0; y < Height; y ++)
				{
					oSquare = GetSquare(x, y);
					if(oSquare.SquareStatus == enumSquareStatus.Built)
						nChance += GetBldStatDouble(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_RADAREFFECT_CLMN);
				}
			}

			return DSMisc.Between(0d, nChance, 1d);
		}

		//--------------------------------------------------------------------
		// The square as oViewer knows it. Its own island, an island it shares vision with, and
		// buildings "Visible Through FOW" are seen as they are; anything else as last refreshed
		// (terrain only until then). Null off the map.
		//--------------------------------------------------------------------
		public Square GetSquareICanSee(long nX, long nY, Island oViewer)
		{
			Square oSquare = GetSquare(nX, nY);

			if(oSquare == null || oViewer == null || m_oGame.Debug_FullVision == true || m_oGame.HaveSharedVision(oViewer, this) == true)
				return oSquare;
			if((oSquare.SquareStatus == enumSquareStatus.Built || oSquare.SquareStatus == enumSquareStatus.Building) &&
				GetBldStatBool(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_VISIBLEINFOW_CLMN) == true)
				return oSquare;

			return GetRememberedSquare(oSquare, oViewer);
		}

		//--------------------------------------------------------------------
		// oViewer sees the squares within nRadius of nX,nY as they are now.
		//--------------------------------------------------------------------
		public void UpdateSquaresICanSeeFromRefresh(long nX, long nY, long nRadius, Island oViewer)
		{
			Point[] oPoints = null;
			Square oSquare = null;

			if(oViewer == null || m_oGame.HaveSharedVision(oViewer, this) == true)
				return;

			oPoints = Game.GetSquaresInRadius(nRadius, nX, nY);
			for(int qIdx = 0; qIdx < oPoints.Length; qIdx ++)
			{
				oSquare = GetSquare(oPoints[qIdx].X, oPoints[qIdx].Y);
				if(oSquare != null)
					GetRememberedSquare(oSquare, oViewer).DeSerialize(oSquare.Serialize());
			}
		}

		//--------------------------------------------------------------------
		// After a missile hits: the squares in its explosion radius.
		//--------------------------------------------------------------------
		public void UpdateSquaresICanSeeFromRefresh(MissleAttack oMissleAttack, Island oViewer)
		{
			UpdateSquaresICanSeeFromRefresh(oMissleAttack.TargetX, oMissleAttack.TargetY, oMissleAttack.ExplosionRadius, oViewer);
		}

		//--------------------------------------------------------------------
		// Landed marines see as far as they can fight.
		//--------------------------------------------------------------------
		public void UpdateSquaresICanSeeFromRefresh(MMAttack oMMAttack, Island oViewer)
		{
			if(oMMAttack.Landed == true)
				UpdateSquaresICanSeeFromRefresh(oMMAttack.TargetX, oMMAttack.TargetY, Game.m_nLANDCOMBAT_MAXRANGE, oViewer);
		}

		//--------------------------------------------------------------------
		private Square GetRememberedSquare(Square oSquare, Island oViewer)
		{
			DSSortedList oSeen = null;
			Square oSeenSquare = null;
			string sKey = oSquare.X.ToString() + "," + oSquare.Y.ToString();

			oSeen = (DSSortedList)m_oSquaresICanSee.GetByKey(oViewer.GlobalID);
			if(oSeen == null)
			{
				oSeen = new DSSortedList();
				m_oSquaresICanSee.Add(oViewer.GlobalID, oSeen);
			}

			oSeenSquare = (Square)oSeen.GetByKey(sKey);
			if(oSeenSquare == null)
			{
				oSeenSquare = new Square(m_oGame);
				oSeenSquare.X = oSquare.X;
				oSeenSquare.Y = oSquare.Y;
				oSeenSquare.SquareType = oSquare.SquareType;
				oSeen.Add(sKey, oSeenSquare);
			}

			return oSeenSquare;
		}

		//--------------------------------------------------------------------
		// The home defence against landed Metal Marines, once per Advance. Every built square
		// with "MMOffense" fires at landed marines within its "Offensive Square Range" (half of
		// m_nLANDCOMBAT_MAXRANGE when not set); one with "MM Offense Fires Only Once Per Round"
		// fires at one attack only. A Metal Marine launcher's marines, when at home, walk out to
		// the closest landed attack within m_nLANDCOMBAT_MAXRANGE of their launcher, and walk
		// back when there is none.
		//--------------------------------------------------------------------
		public void AdvanceMetalMarineDefense(double dElapsedTime)
		{
			Square oSquare = null;
			MMAttack oClosest = null;
			MMAttack oAttack = null;
			object oRange = null;
			bool bIsMarine = false;
			bool bOnce = false;
			bool bFired = false;
			long nRange = 0;
			long nPosX = 0;
			long nPosY = 0;
			long nGoalX = 0;
			long nGoalY = 0;
			long nNewX = 0;
			long nNewY = 0;
			long nNewDirection = 0;
			double nGoalXOffset = 0;
			double nGoalYOffset = 0;
			double nNewXOffset = 0;
			double nNewYOffset = 0;
			double nOffense = 0;

			for(long x = 0; x < Width; x ++)
			{
				for(long y = 0; y < Height; y ++)
				{
					oSquare = GetSquare(x, y);
					if(oSquare.SquareStatus != enumSquareStatus.Built)
						continue;
					nOffense = GetBldStatDouble(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_MMOFFENSE_CLMN);
					bIsMarine = GetBldStatBool(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESMM_CLMN);
					if(nOffense <= 0 || (bIsMarine == true && HasMarinesAtHome(oSquare) == false))
						continue;

					oRange = Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_MMOFFENSERANGE_CLMN);
					if(oRange == null || oRange is DBNull)
						nRange = Game.m_nLANDCOMBAT_MAXRANGE / 2;
					else
						nRange = Convert.ToInt64(oRange);
					bOnce = GetBldStatBool(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_MMOFFENSEFIRESONCEPERROUNDONLY_CLMN);

					nPosX = x;
					nPosY = y;
					if(bIsMarine == true)
					{
						nPosX = oSquare.MMX;
						nPosY = oSquare.MMY;
					}

					//Marines walk toward the closest landed attack near their launcher, or home
					if(bIsMarine == true)
					{
						oClosest = m_oGame.FindClosestMMAttack(GlobalID, nPosX, nPosY, oSquare.MMPosOffsetX, oSquare.MMPosOffsetY);
						nGoalX = x;
						nGoalY = y;
						nGoalXOffset = 0;
						nGoalYOffset = 0;
						if(oClosest != null && Game.GetDistance(x, y, oClosest.TargetX, oClosest.TargetY) <= Game.m_nLANDCOMBAT_MAXRANGE)
						{
							nGoalX = oClosest.TargetX;
							nGoalY = oClosest.TargetY;
							nGoalXOffset = oClosest.LandedPosOffsetX;
							nGoalYOffset = oClosest.LandedPosOffsetY;
						}

						if((oClosest == null || Game.GetDistance(nPosX, nPosY, oClosest.TargetX, oClosest.TargetY) > nRange) &&
							(nPosX != nGoalX || nPosY != nGoalY || oSquare.MMPosOffsetX != nGoalXOffset || oSquare.MMPosOffsetY != nGoalYOffset))
						{
							nNewDirection = oSquare.MMDirection;
							Game.MoveMMTowordsGoal(this, dElapsedTime, nPosX, nPosY, oSquare.MMPosOffsetX, oSquare.MMPosOffsetY,
								nGoalX, nGoalY, nGoalXOffset, nGoalYOffset, ref nNewX, ref nNewY, ref nNewXOffset, ref nNewYOffset, ref nNewDirection);
							if(GetSquare(nNewX, nNewY) != null)
							{
								oSquare.MMX = nNewX;
								oSquare.MMY = nNewY;
								oSquare.MMPosOffsetX = nNewXOffset;
								oSquare.MMPosOffsetY = nNewYOffset;
							}
							oSquare.MMDirection = nNewDirection;
							oSquare.NeedToBeSent = true;
							AnimateMarines(oSquare, dElapsedTime);
						}
						nPosX = oSquare.MMX;
						nPosY = oSquare.MMY;
					}

					//Fire at the landed attacks in range
					bFired = false;
					for(int qAttack = 0; qAttack < m_oGame.MetalMarineAttacks.Count; qAttack ++)
					{
						if(bOnce == true && oSquare.DefenseHasFiredAtMMThisRound == true)
							break;

						oAttack = (MMAttack)m_oGame.MetalMarineAttacks.GetByIndex(qAttack);
						if(oAttack.TargetIslandGlobalID != GlobalID || oAttack.Landed == false || oAttack.MMStrength <= 0)
							continue;
						if(Game.GetDistance(nPosX, nPosY, oAttack.TargetX, oAttack.TargetY) > nRange)
							continue;

						oAttack.MMStrength -= nOffense * dElapsedTime * Game.m_nMMDAMAGEMODIFIER;
						oSquare.DefenseHasFiredAtMMThisRound = true;
						bFired = true;
					}

					if(bFired == true && oSquare.MMFiring == false && m_oGame.GameEngine != null)
						m_oGame.GameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_MMFIRING[DSMisc.GetRnd(0, Game.m_cGOB_SOUND_MMFIRING.Length - 1)]);
					oSquare.MMFiring = bFired;
					if(bFired == true && bIsMarine == true)
						AnimateMarines(oSquare, dElapsedTime);
				}
			}
		}

		//--------------------------------------------------------------------
		// True once the bases are placed and none is left standing.
		//--------------------------------------------------------------------
		public bool ImDead
		{
			get
			{
				return BasesPlaced == true && GetNumberOfBasesOnIsland() == 0;
			}
		}

		//--------------------------------------------------------------------
		// A Metal Marine launcher whose marines are on the island (not overseas, not killed).
		//--------------------------------------------------------------------
		public static bool HasMarinesAtHome(Square oSquare)
		{
			return oSquare.SquareStatus == enumSquareStatus.Built && oSquare.Armed == true && oSquare.MMIsOverseas == false &&
				oSquare.MMStrength > 0 && GetBldStatBool(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESMM_CLMN) == true;
		}

		//--------------------------------------------------------------------
		// Landed attackers shoot a launcher's home marines; killed, the launcher is left empty.
		//--------------------------------------------------------------------
		public static void DamageMarines(Square oSquare, double nDamage)
		{
			oSquare.MMStrength -= nDamage;
			if(oSquare.MMStrength <= 0)
			{
				oSquare.MMStrength = 0;
				oSquare.Armed = false;
				oSquare.MMFiring = false;
				oSquare.MMX = oSquare.X;
				oSquare.MMY = oSquare.Y;
				oSquare.MMPosOffsetX = 0;
				oSquare.MMPosOffsetY = 0;
			}
			oSquare.NeedToBeSent = true;
		}

		//--------------------------------------------------------------------
		private static void AnimateMarines(Square oSquare, double dElapsedTime)
		{
			oSquare.MMTimeSinceAnimationChange += dElapsedTime;
			if(oSquare.MMTimeSinceAnimationChange > MMAttack.m_cMM_TIMEPERANIMCELL)
			{
				oSquare.MMTimeSinceAnimationChange = 0;
				oSquare.MMAnimationCell = (oSquare.MMAnimationCell + 1) % MMAttack.m_cMM_NUMANIMCELLS;
			}
		}

		//--------------------------------------------------------------------
		// Optional columns: null or empty cells read as false / 0.
		//--------------------------------------------------------------------
		private static bool GetBldStatBool(long nGobBuildingKey, string sColumnName)
		{
			object oValue = null;

			if(nGobBuildingKey < 0)
				return false;
			oValue = Game.GetBldStat(nGobBuildingKey, sColumnName);
			if(oValue == null || oValue is DBNull)
				return false;

			return Convert.ToBoolean(oValue);
		}

		private static double GetBldStatDouble(long nGobBuildingKey, string sColumnName)
		{
			object oValue = null;

			if(nGobBuildingKey < 0)
				return 0;
			oValue = Game.GetBldStat(nGobBuildingKey, sColumnName);
			if(oValue == null || oValue is DBNull)
				return 0;

			return Convert.ToDouble(oValue);
		}
	}
}
