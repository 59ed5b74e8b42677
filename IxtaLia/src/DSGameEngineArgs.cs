using System;

namespace IxtaLia
{
	/// <summary>
	/// Handed to FrameMove and the render events: the seconds since the last frame and since
	/// the engine started running.
	/// </summary>
	public class DSGameEngineArgs : System.EventArgs
	{
		private double m_dElapsedTime;
		private double m_dAppTime;

		public DSGameEngineArgs(double dElapsedTime, double dAppTime)
		{
			m_dElapsedTime = dElapsedTime;
			m_dAppTime = dAppTime;
		}

		public double ElapsedTime
		{
			get { return m_dElapsedTime; }
		}

		public double AppTime
		{
			get { return m_dAppTime; }
		}
	}
}
