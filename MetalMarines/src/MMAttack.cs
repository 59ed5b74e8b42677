/*
 * Tracks one Metal Marine attack from launch to the end of its stay on the target island, with
 * Advance called once per frame. At sea, Advance raises PercentAlongPath and checks the AA fire
 * stored through AddAAFire against it. On landing it flips Landed, and from then on each Advance
 * hands the frame to Fight. Fight scans the target island, picks the closest defender and either
 * shoots it or walks the marines' own position (TargetX/TargetY plus offsets) toward it. Serialize
 * and DeSerialize carry the attack between machines as one separator-joined record whose field
 * order both must keep.
 */
using System;

using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// A Metal Marine attack. The ship crosses from the launcher to the target square while
	/// PercentAlongPath runs 0..100; it then lands and PercentAlongPath restarts as the time the
	/// marines may stay (over 100 they go home). Landed, the marines walk and shoot at the closest
	/// defending marine or building within Game.m_nLANDCOMBAT_MAXRANGE of them; TargetX/TargetY and
	/// LandedPosOffsetX/Y are their current position.
	/// </summary>
	public class MMAttack
	{
		/// <summary>
		/// Joins the serialized fields. Serialize also writes it after the last field, and
		/// DeSerialize reads only indexes 0 to 20.
		/// </summary>
		private static string m_cMMATTACK_SEP = "[MMA]";

		//Percent of the crossing per second (10 seconds at sea)
		public static double m_cSHIPPERCENTPERSECOND = 10;
		//Percent of the allowed stay per second once landed (60 seconds on the island)
		public static double m_cLANDEDPERCENTPERSECOND = 100d / 60d;
		//Marine sprite sheet: 5 animation rows, changed every .2 seconds
		public static long m_cMM_NUMANIMCELLS = 5;
		/// <summary>
		/// Also used by Island.AnimateMarines, so home marines and attackers animate at the same
		/// pace.
		/// </summary>
		public static double m_cMM_TIMEPERANIMCELL = .2;

		/// <summary>
		/// Game and engine may stay null; Advance and Fight check both before using them.
		/// </summary>
		private Game m_oGame = null;
		private DSGameEngine m_oGameEngine = null;

		private string m_sGlobalID = "";
		private string m_sSourceIslandGlobalID = "";
		private string m_sTargetIslandGlobalID = "";
		private long m_nSourceX = 0;
		private long m_nSourceY = 0;
		/// <summary>
		/// After landing, these and the offsets below are moved by Fight each frame, so they no
		/// longer name the square first aimed at.
		/// </summary>
		private long m_nTargetX = 0;
		private long m_nTargetY = 0;
		private double m_nLandedPosOffsetX = 0;
		private double m_nLandedPosOffsetY = 0;
		private double m_nMMStrength = 0;
		private double m_nMMOffense = 0;
		private long m_nMMGraphicType = 0;
		private int m_nColor = 0;
		private bool m_bLaunched = false;
		private bool m_bLanded = false;
		/// <summary>
		/// At sea, 0..100 of the crossing; once landed, 0 upward as the share of the allowed stay
		/// used.
		/// </summary>
		private double m_nPercentAlongPath = 0;
		/// <summary>
		/// Reset to 0 on landing and whenever Fight finds a target; it grows only on landed frames
		/// with nothing in range.
		/// </summary>
		private double m_nTimeSinceLastActed = 0;
		/// <summary>
		/// Not part of the serialized record, so it stays on this machine.
		/// </summary>
		private double m_nLastSent = 0;
		private long m_nDirection = 0;
		private long m_nAnimationCell = 0;
		private double m_nTimeSinceAnimationChange = 0;
		private bool m_bFiring = false;

		/// <summary>
		/// AA shots recorded against this attack, in the order AddAAFire received them.
		/// </summary>
		private DSSortedList m_oAAFire = new DSSortedList();

		public MMAttack()
		{
			m_sGlobalID = DSMisc.GetGUID();
		}

		public void Advance(double nElapsedTime, Island oTargetIsland)
		{
			long nPercWhereHit = 0;

			// Only the first Advance plays the launch sound. Launched is serialized, so a copy
			// received from another machine does not replay it.
			if(m_bLaunched == false)
			{
				m_bLaunched = true;
				if(m_oGameEngine != null)
					m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_MMLAUNCH);
			}

			if(m_bLanded == false)
			{
				// Each second adds 10 percent, so a 0.5 s frame adds 5. A hit counts only once the
				// ship has passed the percent the shot was set to hit at; a hit at 40 ends the
				// attack on the first frame past 40.
				m_nPercentAlongPath += nElapsedTime * m_cSHIPPERCENTPERSECOND;

				//Shot down by AA: no strength left, Game ends the attack
				if(GetsHit(ref nPercWhereHit) == true && nPercWhereHit < m_nPercentAlongPath)
				{
					m_nMMStrength = 0;
					return;
				}

				if(m_nPercentAlongPath >= 100)
				{
					// The percent restarts at 0 as the stay timer, and any overshoot is dropped,
					// so 103 becomes 0.
					m_bLanded = true;
					m_nPercentAlongPath = 0;
					m_nTimeSinceLastActed = 0;
				}
				// The landing frame does no fighting; Fight starts on the next Advance.
				return;
			}

			// With the debug flag set, the stay timer never rises, so the marines stay.
			if(m_oGame == null || m_oGame.Debug_MMNeverReturnHome == false)
				m_nPercentAlongPath += nElapsedTime * m_cLANDEDPERCENTPERSECOND;
			//Killed by the defence: Game ends the attack
			if(m_nMMStrength <= 0)
				return;

			// Animation advances after Fight whether the marines fired, walked or stood idle.
			Fight(nElapsedTime, oTargetIsland);

			m_nTimeSinceAnimationChange += nElapsedTime;
			// Time past 0.2 s is dropped on a change, and the cell wraps 4 to 0.
			if(m_nTimeSinceAnimationChange > m_cMM_TIMEPERANIMCELL)
			{
				m_nTimeSinceAnimationChange = 0;
				m_nAnimationCell = (m_nAnimationCell + 1) % m_cMM_NUMANIMCELLS;
			}
		}

		//--------------------------------------------------------------------
		private void Fight(double nElapsedTime, Island oIsland)
		{
			Square oSquare = null;
			Square oTarget = null;
			bool bTargetIsMarine = false;
			bool bWasFiring = m_bFiring;
			long nDist = 0;
			// With range R this starts at R+1, so only squares at distance R or less can become
			// the target.
			long nBestDist = Game.m_nLANDCOMBAT_MAXRANGE + 1;
			long nTrgtX = 0;
			long nTrgtY = 0;
			long nNewX = 0;
			long nNewY = 0;
			long nNewDirection = m_nDirection;
			double nNewXOffset = 0;
			double nNewYOffset = 0;
			double nDamage = 0;

			//Closest defending marine or building within range; marines win ties
			for(long x = 0; x < oIsland.Width; x ++)
			{
				for(long y = 0; y < oIsland.Height; y ++)
				{
					oSquare = oIsland.GetSquare(x, y);
					if(Island.HasMarinesAtHome(oSquare))
					{
						nDist = Game.GetDistance(m_nTargetX, m_nTargetY, oSquare.MMX, oSquare.MMY);
						// Distance is measured to the marines' current walking position (MMX/MMY).
						// A marine at the same distance replaces an earlier building, but a later
						// building needs to be strictly closer to replace the marine.
						if(nDist < nBestDist || (nDist == nBestDist && bTargetIsMarine == false))
						{
							nBestDist = nDist;
							oTarget = oSquare;
							bTargetIsMarine = true;
							nTrgtX = oSquare.MMX;
							nTrgtY = oSquare.MMY;
						}
					}
					// Squares still under construction count too; a negative building key means
					// the square holds no building.
					if((oSquare.SquareStatus == enumSquareStatus.Built || oSquare.SquareStatus == enumSquareStatus.Building) && oSquare.GobBuildingKey >= 0)
					{
						nDist = Game.GetDistance(m_nTargetX, m_nTargetY, x, y);
						if(nDist < nBestDist)
						{
							nBestDist = nDist;
							oTarget = oSquare;
							bTargetIsMarine = false;
							nTrgtX = x;
							nTrgtY = y;
						}
					}
				}
			}

			// Cleared each frame; bWasFiring keeps the last value, so the firing sound plays only
			// when shooting starts.
			m_bFiring = false;
			if(oTarget == null)
			{
				if(m_oGame == null || m_oGame.Debug_MMNeverReturnHome == false)
					m_nTimeSinceLastActed += nElapsedTime;
				return;
			}
			m_nTimeSinceLastActed = 0;

			// Shoots within half the range, using integer division (range 7 gives 3); further
			// away, the marines walk instead. Damage is offense × elapsed seconds × the game's
			// modifier.
			if(nBestDist <= Game.m_nLANDCOMBAT_MAXRANGE / 2)
			{
				m_bFiring = true;
				if(bWasFiring == false && m_oGameEngine != null)
					m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_MMFIRING[DSMisc.GetRnd(0, Game.m_cGOB_SOUND_MMFIRING.Length - 1)]);

				nDamage = m_nMMOffense * nElapsedTime * Game.m_nMMDAMAGEMODIFIER;
				if(bTargetIsMarine == true)
					Island.DamageMarines(oTarget, nDamage);
				else
					oTarget.DamageSquare(nDamage, oIsland.GlobalID, "", false);
			}
			else
			{
				// The goal is the target square with zero offsets. A move is kept only if the new
				// square is on the island, while the direction is updated either way.
				Game.MoveMMTowordsGoal(oIsland, nElapsedTime, m_nTargetX, m_nTargetY, m_nLandedPosOffsetX, m_nLandedPosOffsetY,
					nTrgtX, nTrgtY, 0, 0, ref nNewX, ref nNewY, ref nNewXOffset, ref nNewYOffset, ref nNewDirection);
				if(oIsland.GetSquare(nNewX, nNewY) != null)
				{
					m_nTargetX = nNewX;
					m_nTargetY = nNewY;
					m_nLandedPosOffsetX = nNewXOffset;
					m_nLandedPosOffsetY = nNewYOffset;
				}
				m_nDirection = nNewDirection;
			}
		}

		//--------------------------------------------------------------------
		public void AddAAFire(long nSourceX, long nSourceY, bool bHits, long nPercToHitAt, long nXDeviation, long nYDeviation)
		{
			structAAFire oAAFire = new structAAFire();

			oAAFire.m_nSourceX = nSourceX;
			oAAFire.m_nSourceY = nSourceY;
			oAAFire.m_bHits = bHits;
			oAAFire.m_nPercToHitAt = nPercToHitAt;
			oAAFire.m_nXDeviation = nXDeviation;
			oAAFire.m_nYDeviation = nYDeviation;
			oAAFire.m_bLaunchSoundFired = false;

			// The key is the count before adding, formatted to four digits ("0000", "0001"), so
			// the sorted list keeps insertion order up to the ten-thousandth entry.
			m_oAAFire.Add(m_oAAFire.Count.ToString("0000"), oAAFire);
		}

		public bool GetsHit(ref long nPercWhereHit)
		{
			// The AA bookkeeping is shared with MissleAttack; this passes only this attack's list.
			return MissleAttack.GetsHit(m_oAAFire, ref nPercWhereHit);
		}

		public string Serialize()
		{
			string sRecord = "";

			// Field order must match the indexes in DeSerialize. Game, GameEngine, LastSent and
			// the animation timer are not included.
			sRecord = m_sGlobalID + m_cMMATTACK_SEP +
				m_sSourceIslandGlobalID + m_cMMATTACK_SEP +
				m_sTargetIslandGlobalID + m_cMMATTACK_SEP +
				m_nSourceX + m_cMMATTACK_SEP +
				m_nSourceY + m_cMMATTACK_SEP +
				m_nTargetX + m_cMMATTACK_SEP +
				m_nTargetY + m_cMMATTACK_SEP +
				m_nLandedPosOffsetX + m_cMMATTACK_SEP +
				m_nLandedPosOffsetY + m_cMMATTACK_SEP +
				m_nMMStrength + m_cMMATTACK_SEP +
				m_nMMOffense + m_cMMATTACK_SEP +
				m_nMMGraphicType + m_cMMATTACK_SEP +
				m_nColor + m_cMMATTACK_SEP +
				m_bLaunched + m_cMMATTACK_SEP +
				m_bLanded + m_cMMATTACK_SEP +
				m_nPercentAlongPath + m_cMMATTACK_SEP +
				m_nTimeSinceLastActed + m_cMMATTACK_SEP +
				m_nDirection + m_cMMATTACK_SEP +
				m_nAnimationCell + m_cMMATTACK_SEP +
				m_bFiring + m_cMMATTACK_SEP +
				MissleAttack.SerializeAAFire(m_oAAFire) + m_cMMATTACK_SEP;

			return sRecord;
		}

		public void DeSerialize(string sRecord)
		{
			string[] saFields = null;

			saFields = DSMisc.Split(sRecord, m_cMMATTACK_SEP);
			m_sGlobalID = saFields[0];
			m_sSourceIslandGlobalID = saFields[1];
			m_sTargetIslandGlobalID = saFields[2];
			m_nSourceX = Convert.ToInt64(saFields[3]);
			m_nSourceY = Convert.ToInt64(saFields[4]);
			m_nTargetX = Convert.ToInt64(saFields[5]);
			m_nTargetY = Convert.ToInt64(saFields[6]);
			m_nLandedPosOffsetX = Convert.ToDouble(saFields[7]);
			m_nLandedPosOffsetY = Convert.ToDouble(saFields[8]);
			m_nMMStrength = Convert.ToDouble(saFields[9]);
			m_nMMOffense = Convert.ToDouble(saFields[10]);
			m_nMMGraphicType = Convert.ToInt64(saFields[11]);
			m_nColor = Convert.ToInt32(saFields[12]);
			m_bLaunched = Convert.ToBoolean(saFields[13]);
			m_bLanded = Convert.ToBoolean(saFields[14]);
			m_nPercentAlongPath = Convert.ToDouble(saFields[15]);
			m_nTimeSinceLastActed = Convert.ToDouble(saFields[16]);
			m_nDirection = Convert.ToInt64(saFields[17]);
			m_nAnimationCell = Convert.ToInt64(saFields[18]);
			m_bFiring = Convert.ToBoolean(saFields[19]);
			// Replaces the whole AA fire list rather than merging it with the old one.
			m_oAAFire = MissleAttack.DeSerializeAAFire(saFields[20]);
		}

		#region Properties
		public Game Game
		{
			get { return m_oGame; }
			set { m_oGame = value; }
		}
		public DSGameEngine GameEngine
		{
			get { return m_oGameEngine; }
			set { m_oGameEngine = value; }
		}
		public string GlobalID
		{
			get { return m_sGlobalID; }
			set { m_sGlobalID = value; }
		}
		public string SourceIslandGlobalID
		{
			get { return m_sSourceIslandGlobalID; }
			set { m_sSourceIslandGlobalID = value; }
		}
		public string TargetIslandGlobalID
		{
			get { return m_sTargetIslandGlobalID; }
			set { m_sTargetIslandGlobalID = value; }
		}
		public long SourceX
		{
			get { return m_nSourceX; }
			set { m_nSourceX = value; }
		}
		public long SourceY
		{
			get { return m_nSourceY; }
			set { m_nSourceY = value; }
		}
		public long TargetX
		{
			get { return m_nTargetX; }
			set { m_nTargetX = value; }
		}
		public long TargetY
		{
			get { return m_nTargetY; }
			set { m_nTargetY = value; }
		}
		public double LandedPosOffsetX
		{
			get { return m_nLandedPosOffsetX; }
			set { m_nLandedPosOffsetX = value; }
		}
		public double LandedPosOffsetY
		{
			get { return m_nLandedPosOffsetY; }
			set { m_nLandedPosOffsetY = value; }
		}
		public double MMStrength
		{
			get { return m_nMMStrength; }
			set { m_nMMStrength = value; }
		}
		public double MMOffense
		{
			get { return m_nMMOffense; }
			set { m_nMMOffense = value; }
		}
		public long MMGraphicType
		{
			get { return m_nMMGraphicType; }
			set { m_nMMGraphicType = value; }
		}
		public int Color
		{
			get { return m_nColor; }
			set { m_nColor = value; }
		}
		public bool Launched
		{
			get { return m_bLaunched; }
			set { m_bLaunched = value; }
		}
		public bool Landed
		{
			get { return m_bLanded; }
			set { m_bLanded = value; }
		}
		public double PercentAlongPath
		{
			get { return m_nPercentAlongPath; }
			set { m_nPercentAlongPath = value; }
		}
		public double TimeSinceLastActed
		{
			get { return m_nTimeSinceLastActed; }
			set { m_nTimeSinceLastActed = value; }
		}
		public double LastSent
		{
			get { return m_nLastSent; }
			set { m_nLastSent = value; }
		}
		public long Direction
		{
			get { return m_nDirection; }
			set { m_nDirection = value; }
		}
		public long AnimationCell
		{
			get { return m_nAnimationCell; }
			set { m_nAnimationCell = value; }
		}
		public bool Firing
		{
			get { return m_bFiring; }
			set { m_bFiring = value; }
		}
		public DSSortedList AAFire
		{
			// Returns the live list, so callers adding to it change this attack's AA record.
			get { return m_oAAFire; }
		}
		#endregion
	}
}
