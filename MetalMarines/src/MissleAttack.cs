/*
 * MissleAttack holds one shot in flight: its islands, endpoints, damage settings, how far it has
 * flown and the anti-air shots fired at it. Callers move it forward with Advance, record
 * interceptions with AddAAFire and ask GetsHit for the earliest point at which one of them hits.
 * Serialize and DeSerialize turn the whole state, AA list included, into one delimited string and
 * back.
 */
using System;

using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// One missile or anti-matter shot flying from a launcher square on one island to a target
	/// square on another. PercentAlongPath runs from 0 to past 100, where it hits.
	/// </summary>
	public class MissleAttack
	{
		/// <summary>
		/// The AA list is written inside one missile field, so its separator must not contain this
		/// one; "[MAA]" never contains "[MA]", because its third character is 'A' where "[MA]" has
		/// ']'.
		/// </summary>
		private static string m_cMISSLE_SEP = "[MA]";
		private static string m_cAAFIRE_SEP = "[MAA]";

		//Percent of the flight covered per second (4 seconds from launch to impact)
		public static double m_cPERCENTPERSECOND = 25;

		private string m_sGlobalID = "";
		private string m_sSourceIslandGlobalID = "";
		private string m_sTargetIslandGlobalID = "";
		private long m_nSourceX = 0;
		private long m_nSourceY = 0;
		private long m_nTargetX = 0;
		private long m_nTargetY = 0;
		private long m_nShotNumber = 1;
		private long m_nTotalNumberOfShots = 1;
		private double m_nOffensive = 0;
		private bool m_bIsAntiMatter = false;
		private long m_nExplosionRadius = 0;
		private long m_nColor = 0;
		private double m_nPercentAlongPath = 0;
		private bool m_bDetonated = false;
		private int m_nSoundIndex = -1;

		//The anti-air shots fired at this missile, keyed by the order they were added
		private DSSortedList m_oAAFire = new DSSortedList();

		public MissleAttack()
		{
			// Every new instance gets a fresh GUID; DeSerialize later overwrites it with the
			// stored one.
			m_sGlobalID = DSMisc.GetGUID();
		}

		public void Advance(double nElapsedTime)
		{
			// Nothing caps the value: half a second adds 12.5, and a shot at 95 reaches 107.5
			// after 0.5 s more.
			m_nPercentAlongPath += nElapsedTime * m_cPERCENTPERSECOND;
		}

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

			// The key is the count before adding, padded to four digits, so the first shot gets
			// "0000" and the second "0001".
			m_oAAFire.Add(m_oAAFire.Count.ToString("0000"), oAAFire);
		}

		/// <summary>
		/// True when any AA shot hits; nPercWhereHit is then the earliest percent at which one hits.
		/// </summary>
		public bool GetsHit(ref long nPercWhereHit)
		{
			return GetsHit(m_oAAFire, ref nPercWhereHit);
		}

		public static bool GetsHit(DSSortedList oAAFireList, ref long nPercWhereHit)
		{
			structAAFire oAAFire;
			bool bHit = false;

			for(int qIdx = 0; qIdx < oAAFireList.Count; qIdx ++)
			{
				oAAFire = (structAAFire)oAAFireList.GetByIndex(qIdx);
				// bHit being false lets the first hit take its percent whatever nPercWhereHit
				// held; later hits only lower it. For a hit at 60, a miss at 20 and a hit at 40,
				// the result is 40. With no hit, nPercWhereHit is left untouched.
				if(oAAFire.m_bHits == true && (bHit == false || oAAFire.m_nPercToHitAt < nPercWhereHit))
				{
					nPercWhereHit = oAAFire.m_nPercToHitAt;
					bHit = true;
				}
			}

			return bHit;
		}

		public string Serialize()
		{
			string sRecord = "";

			// The fields are in a fixed order that DeSerialize reads by index. The AA field is
			// last and also ends with a separator, so the record ends in "[MAA][MA]" when there is
			// AA fire. SoundIndex is not written.
			sRecord = m_sGlobalID + m_cMISSLE_SEP +
				m_sSourceIslandGlobalID + m_cMISSLE_SEP +
				m_sTargetIslandGlobalID + m_cMISSLE_SEP +
				m_nSourceX + m_cMISSLE_SEP +
				m_nSourceY + m_cMISSLE_SEP +
				m_nTargetX + m_cMISSLE_SEP +
				m_nTargetY + m_cMISSLE_SEP +
				m_nShotNumber + m_cMISSLE_SEP +
				m_nTotalNumberOfShots + m_cMISSLE_SEP +
				m_nOffensive + m_cMISSLE_SEP +
				m_bIsAntiMatter + m_cMISSLE_SEP +
				m_nExplosionRadius + m_cMISSLE_SEP +
				m_nColor + m_cMISSLE_SEP +
				m_nPercentAlongPath + m_cMISSLE_SEP +
				m_bDetonated + m_cMISSLE_SEP +
				SerializeAAFire(m_oAAFire) + m_cMISSLE_SEP;

			return sRecord;
		}

		public void DeSerialize(string sRecord)
		{
			string[] saFields = null;

			// Indexes 0 to 15 must match the order in Serialize. SoundIndex is not in the record,
			// so it keeps whatever value this object already had.
			saFields = DSMisc.Split(sRecord, m_cMISSLE_SEP);
			m_sGlobalID = saFields[0];
			m_sSourceIslandGlobalID = saFields[1];
			m_sTargetIslandGlobalID = saFields[2];
			m_nSourceX = Convert.ToInt64(saFields[3]);
			m_nSourceY = Convert.ToInt64(saFields[4]);
			m_nTargetX = Convert.ToInt64(saFields[5]);
			m_nTargetY = Convert.ToInt64(saFields[6]);
			m_nShotNumber = Convert.ToInt64(saFields[7]);
			m_nTotalNumberOfShots = Convert.ToInt64(saFields[8]);
			m_nOffensive = Convert.ToDouble(saFields[9]);
			m_bIsAntiMatter = Convert.ToBoolean(saFields[10]);
			m_nExplosionRadius = Convert.ToInt64(saFields[11]);
			m_nColor = Convert.ToInt64(saFields[12]);
			m_nPercentAlongPath = Convert.ToDouble(saFields[13]);
			m_bDetonated = Convert.ToBoolean(saFields[14]);
			// The list read from the record replaces the current one, along with its keys.
			m_oAAFire = DeSerializeAAFire(saFields[15]);
		}

		//Each AA shot is "x,y,hits,perc,xdev,ydev,soundfired" followed by [MAA]
		public static string SerializeAAFire(DSSortedList oAAFireList)
		{
			string sRecord = "";
			structAAFire oAAFire;

			for(int qIdx = 0; qIdx < oAAFireList.Count; qIdx ++)
			{
				oAAFire = (structAAFire)oAAFireList.GetByIndex(qIdx);
				// Booleans come out as "True" or "False", which Convert.ToBoolean reads back when
				// the record is deserialized.
				sRecord = sRecord + oAAFire.m_nSourceX + "," + oAAFire.m_nSourceY + "," + oAAFire.m_bHits + "," +
					oAAFire.m_nPercToHitAt + "," + oAAFire.m_nXDeviation + "," + oAAFire.m_nYDeviation + "," +
					oAAFire.m_bLaunchSoundFired + m_cAAFIRE_SEP;
			}

			return sRecord;
		}

		public static DSSortedList DeSerializeAAFire(string sRecord)
		{
			DSSortedList oAAFireList = new DSSortedList();
			structAAFire oAAFire;
			string[] saShots = null;
			string[] saFields = null;

			saShots = DSMisc.Split(sRecord, m_cAAFIRE_SEP);
			for(int qIdx = 0; qIdx < saShots.Length; qIdx ++)
			{
				// Each shot ends with a separator, so pieces can be empty, such as one after the
				// last separator; those pieces are skipped.
				if(saShots[qIdx].Length == 0)
					continue;

				saFields = saShots[qIdx].Split(',');
				oAAFire = new structAAFire();
				oAAFire.m_nSourceX = Convert.ToInt64(saFields[0]);
				oAAFire.m_nSourceY = Convert.ToInt64(saFields[1]);
				oAAFire.m_bHits = Convert.ToBoolean(saFields[2]);
				oAAFire.m_nPercToHitAt = Convert.ToInt64(saFields[3]);
				oAAFire.m_nXDeviation = Convert.ToInt64(saFields[4]);
				oAAFire.m_nYDeviation = Convert.ToInt64(saFields[5]);
				oAAFire.m_bLaunchSoundFired = Convert.ToBoolean(saFields[6]);
				// Keys are rebuilt with the same count-based scheme as AddAAFire, so a shot added
				// later continues the numbering.
				oAAFireList.Add(oAAFireList.Count.ToString("0000"), oAAFire);
			}

			return oAAFireList;
		}

		#region Properties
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
		public long ShotNumber
		{
			get { return m_nShotNumber; }
			set { m_nShotNumber = value; }
		}
		public long TotalNumberOfShots
		{
			get { return m_nTotalNumberOfShots; }
			set { m_nTotalNumberOfShots = value; }
		}
		public double Offensive
		{
			get { return m_nOffensive; }
			set { m_nOffensive = value; }
		}
		public bool IsAntiMatter
		{
			get { return m_bIsAntiMatter; }
			set { m_bIsAntiMatter = value; }
		}
		public long ExplosionRadius
		{
			get { return m_nExplosionRadius; }
			set { m_nExplosionRadius = value; }
		}
		public long Color
		{
			get { return m_nColor; }
			set { m_nColor = value; }
		}
		public double PercentAlongPath
		{
			get { return m_nPercentAlongPath; }
			set { m_nPercentAlongPath = value; }
		}
		public bool Detonated
		{
			get { return m_bDetonated; }
			set { m_bDetonated = value; }
		}
		/// <summary>
		/// The default of -1 comes from the field; this value is not stored in the serialized
		/// record.
		/// </summary>
		public int SoundIndex
		{
			get { return m_nSoundIndex; }
			set { m_nSoundIndex = value; }
		}
		/// <summary>
		/// There is no setter; AddAAFire adds to this list, and DeSerialize is the only code shown
		/// that replaces it.
		/// </summary>
		public DSSortedList AAFire
		{
			get { return m_oAAFire; }
		}
		#endregion
	}
}
