using System;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
	/// <summary>
	/// Arguments of KeyDown and KeyUp: the key and the whole keyboard state, indexed by Key.
	/// </summary>
	public class DSKeyEventArgs : System.EventArgs
	{
		#region Class Variables
		private Key m_oKey;
		private bool[] m_oState;
		#endregion

		public DSKeyEventArgs(Key oKey, bool[] oState)
		{
			m_oKey = oKey;
			m_oState = oState;
		}

		#region Getters/Setters
		public Key Key
		{
			get { return m_oKey; }
		}

		public bool[] State
		{
			get { return m_oState; }
		}
		#endregion
	}
}
