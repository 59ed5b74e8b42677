/*
 * Tracks one explosion's timing and sound cue, and converts it to and from a delimited string.
 * Each Advance call first waits until any explosion it is chained behind has left the shared list.
 * It then plays a sound on its first active frame and accumulates elapsed time. Serialize and
 * DeSerialize store nine fields in a fixed order; the position and menu fields are not included.
 */
using System;

using IxtaLia;

namespace MetalMarines
{
    public class Explosion
    {
        /// <summary>
        /// Marker placed after every serialized field, including the last, so a record ends with
        /// it.
        /// </summary>
        private static string m_cBLDEXPLO_SEP = "[EX]";

        private string m_sGlobalID = "";

        private string m_sDelayTillThisExploIsDone = "";
        private double m_nTimeIntoExplosion = 0;

        private string m_sIslandGlobalID = "";
        private Int64 m_nSquareX = 0;
        private Int64 m_nSquareY = 0;

        private double m_nMenuPercX = 0;
        private double m_nMenuPercY = 0;

        private enumExplosionType m_nExplosionType = enumExplosionType.Building;

        private Int64 m_nPosX = 0;
        private Int64 m_nPosY = 0;

        private Boolean m_bIsAntiMatter = false;

        private bool m_bPlaySound = false;

        public Explosion()
        {
            // Each new instance gets its own id; DeSerialize or the GlobalID setter can replace
            // it.
            m_sGlobalID = DSMisc.GetGUID();
        }

        public void Advance(double nElapsedTime, IxtaLia.DSSortedList oExplosions, 
            IxtaLia.DSGameEngine oGameEngine)
        {
            Explosion oExplo = null;

            // A non-empty value is looked up as a key in oExplosions; while that key is still
            // found, this explosion neither plays a sound nor ages. Once the lookup returns null
            // the link is cleared and not checked again.
            if (m_sDelayTillThisExploIsDone.Length > 0)
            {
                oExplo = (Explosion)oExplosions.GetByKey(m_sDelayTillThisExploIsDone);

                if (oExplo == null)
                {
                    m_sDelayTillThisExploIsDone = "";
                }

            }

            if (m_sDelayTillThisExploIsDone.Length == 0)
            {
                // Zero time marks the first active frame, and anti-matter explosions stay silent.
                // If nElapsedTime is 0 the time stays 0, so the sound can fire again on the next
                // call.
                if (m_nTimeIntoExplosion == 0 && !m_bIsAntiMatter)
                {
                    if (m_bPlaySound)
                    {
                        // Building explosions use one sound; every other type uses the second.
                        if (m_nExplosionType == enumExplosionType.Building)
                        {
                            oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_EXPLOSION);
                        }
                        else
                        {
                            oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_AAEXPLOSION);
                        }
                    }
                }

                m_nTimeIntoExplosion += nElapsedTime;
            }
        }

        public string Serialize()
        {
            string sResult = "";

            // Field order: id, delay key, time, island id, square X, square Y, type as a number,
            // anti-matter flag, sound flag. DeSerialize reads them back by index in the same
            // order.
            sResult = m_sGlobalID + m_cBLDEXPLO_SEP +
                        m_sDelayTillThisExploIsDone + m_cBLDEXPLO_SEP + m_nTimeIntoExplosion.ToString() + m_cBLDEXPLO_SEP +
                        m_sIslandGlobalID + m_cBLDEXPLO_SEP + m_nSquareX.ToString() + m_cBLDEXPLO_SEP + m_nSquareY.ToString() + m_cBLDEXPLO_SEP +
                        Convert.ToInt64(m_nExplosionType).ToString() + m_cBLDEXPLO_SEP + m_bIsAntiMatter.ToString() + m_cBLDEXPLO_SEP +
                        m_bPlaySound.ToString() + m_cBLDEXPLO_SEP;

            return sResult;
        }

        public void DeSerialize(string sRecord)
        {
            string[] oBldExFlds = null;

            oBldExFlds = IxtaLia.DSMisc.Split(sRecord, m_cBLDEXPLO_SEP);

            m_sGlobalID = oBldExFlds[0];

            m_sDelayTillThisExploIsDone = oBldExFlds[1];
            m_nTimeIntoExplosion = Convert.ToDouble(oBldExFlds[2]);

            m_sIslandGlobalID = oBldExFlds[3];
            m_nSquareX = Convert.ToInt64(oBldExFlds[4]);
            m_nSquareY = Convert.ToInt64(oBldExFlds[5]);

            // The stored number is cast straight back to the enum, with no check that it is a
            // defined value.
            m_nExplosionType = (enumExplosionType)Convert.ToInt64(oBldExFlds[6]);

            m_bIsAntiMatter = Convert.ToBoolean(oBldExFlds[7]);

            // Index 8 is the last field read; a record with fewer than nine fields throws on array
            // access.
            m_bPlaySound = Convert.ToBoolean(oBldExFlds[8]);
        }

        public string GlobalID
        {
            get
            {
                return m_sGlobalID;
            }

            set
            {
                m_sGlobalID = value;
            }
        }

        public string DelayTillThisExploIsDone
        {
            get
            {
                return m_sDelayTillThisExploIsDone;
            }

            set
            {
                m_sDelayTillThisExploIsDone = value;
            }
        }

        /// <summary>
        /// Zero means not yet started; setting it back to 0 lets Advance play the sound again.
        /// </summary>
        public double TimeIntoExplosion
        {
            get
            {
                return m_nTimeIntoExplosion;
            }

            set
            {
                m_nTimeIntoExplosion = value;
            }
        }

        public string IslandGlobalID
        {
            get
            {
                return m_sIslandGlobalID;
            }

            set
            {
                m_sIslandGlobalID = value;
            }
        }

        public Int64 SquareX
        {
            get
            {
                return m_nSquareX;
            }

            set
            {
                m_nSquareX = value;
            }
        }

        public Int64 SquareY
        {
            get
            {
                return m_nSquareY;
            }

            set
            {
                m_nSquareY = value;
            }
        }

        public enumExplosionType ExplosionType
        {
            get
            {
                return m_nExplosionType;
            }

            set
            {
                m_nExplosionType = value;
            }
        }

        /// <summary>
        /// PosX, PosY, MenuPercX and MenuPercY are only set and read through their properties and
        /// are lost on a Serialize/DeSerialize round trip.
        /// </summary>
        public Int64 PosX
        {
            get
            {
                return m_nPosX;
            }

            set
            {
                m_nPosX = value;
            }
        }

        public Int64 PosY
        {
            get
            {
                return m_nPosY;
            }

            set
            {
                m_nPosY = value;
            }
        }

        public Boolean IsAntiMatter
        {
            get
            {
                return m_bIsAntiMatter;
            }

            set
            {
                m_bIsAntiMatter = value;
            }
        }

        public bool PlaySound
        {
            get
            {
                return m_bPlaySound;
            }

            set
            {
                m_bPlaySound = value;
            }
        }

        public double MenuPercX
        {
            get
            {
                return m_nMenuPercX;
            }

            set
            {
                m_nMenuPercX = value;
            }
        }

        public double MenuPercY
        {
            get
            {
                return m_nMenuPercY;
            }

            set
            {
                m_nMenuPercY = value;
            }
        }
    }
}
