using System;

namespace IxtaLia
{
	/// <summary>
	/// Arguments of MouseWheelMove: the wheel movement as the input device reports it.
	/// </summary>
	public class DSMouseWheelMoveEventArgs : System.EventArgs
	{
		#region Class Variables
		private long m_nDirection;
		#endregion

		public DSMouseWheelMoveEventArgs(long nDirection)
		{
			m_nDirection = nDirection;
		}

		#region Getters/Setters
		public long Direction
		{
			get { return m_nDirection; }
		}
		#endregion
	}
}
