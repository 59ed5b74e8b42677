/*
 * Holds one AA shot's source position, hit outcome, hit percentage, X and Y deviation, and whether
 * its launch sound fired.
 */
namespace MetalMarines
{
	/// <summary>
	/// Summary description for structAAFire.
	/// </summary>
	public struct structAAFire
	{
        public long m_nSourceX;
        public long m_nSourceY;
        public bool m_bHits;
        public long m_nPercToHitAt;
        public long m_nXDeviation;
        public long m_nYDeviation;
        public bool m_bLaunchSoundFired;
	}
}
