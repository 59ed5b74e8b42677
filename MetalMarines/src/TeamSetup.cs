/*
 * Holds a team's settings (minimum fuel and credits shared per minute, shared vision, whether team
 * departures must be mutual, and a name) and converts them to and from one delimited string.
 * Serialize writes each value as text followed by the "[TMS]" separator. DeSerialize splits a
 * record on that separator and reads the pieces back by position, so both methods must keep the
 * same field order.
 */
using System;
using System.Windows.Forms;
using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// Summary description for TeamSetup.
	/// </summary>
	public class TeamSetup
	{
        long m_nMinFuelSharedPerMinute = 0;
        long m_nMinCreditsSharedPerMinute = 0;
        bool m_bSharedVision = true;
        bool m_bMutualTeamDeparturesRequired = true;
        string m_sName = "";
        /// <summary>
        /// Separator between fields; a name containing it splits into extra pieces, and DeSerialize
        /// then keeps only the part before it.
        /// </summary>
        static string	m_cTEAMSETUP_SEP = "[TMS]";

		public TeamSetup()
		{
		}
        public string Serialize()
        {
            // With default values this yields "0[TMS]0[TMS]True[TMS]True[TMS][TMS]"; bool.ToString
            // writes True or False, which Convert.ToBoolean reads back.
            return (
                m_nMinFuelSharedPerMinute.ToString() +
                m_cTEAMSETUP_SEP +
                m_nMinCreditsSharedPerMinute.ToString() +
                m_cTEAMSETUP_SEP +
                m_bSharedVision.ToString() +
                m_cTEAMSETUP_SEP +
                m_bMutualTeamDeparturesRequired.ToString() +
                m_cTEAMSETUP_SEP +
                m_sName + 
                m_cTEAMSETUP_SEP
                );
        }
        public void DeSerialize(string sRecord)
        {
            string[] s = null;
            s = DSMisc.Split(sRecord, m_cTEAMSETUP_SEP);
            // Convert.ToInt64 throws FormatException if a piece is not an integer, and fewer than
            // five pieces throws IndexOutOfRangeException.
            m_nMinFuelSharedPerMinute = Convert.ToInt64(s[0]);
            m_nMinCreditsSharedPerMinute = Convert.ToInt64(s[1]);
            m_bSharedVision = Convert.ToBoolean(s[2]);
            m_bMutualTeamDeparturesRequired = Convert.ToBoolean(s[3]);
            m_sName = s[4];
        }
        public long MinFuelSharedPerMinute
        {
            get
            {
                return m_nMinFuelSharedPerMinute;
            }
            set
            {
                m_nMinFuelSharedPerMinute = value;
            }
        }
        public long MinCreditsSharedPerMinute
        {
            get
            {
                return m_nMinCreditsSharedPerMinute;
            }
            set
            {
                m_nMinCreditsSharedPerMinute = value;
            }
        }
        public bool SharedVision
        {
            get
            {
                return m_bSharedVision;
            }
            set
            {
                m_bSharedVision = value;
            }
        }
        public bool MutualTeamDeparturesRequired
        {
            get
            {
                return m_bMutualTeamDeparturesRequired;
            }
            set
            {
                m_bMutualTeamDeparturesRequired = value;
            }
        }
        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }
    }
}
