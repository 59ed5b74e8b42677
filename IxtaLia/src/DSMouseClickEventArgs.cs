using System;
using Microsoft.DirectX;

namespace IxtaLia
{
	/// <summary>
	/// Arguments of MouseDown, MouseUp and MouseClick: the mouse position in the control's space and
	/// the button (0 = left).
	/// </summary>
	public class DSMouseClickEventArgs : System.EventArgs
	{
		#region Class Variables
		private Vector2 m_vMousePosInControlSpace;
		private long m_nButton;
		#endregion

		public DSMouseClickEventArgs(Vector2 vMousePosInControlSpace, long nButton)
		{
			m_vMousePosInControlSpace = vMousePosInControlSpace;
			m_nButton = nButton;
		}

		#region Getters/Setters
		public Vector2 MousePosInControlSpace
		{
			get { return m_vMousePosInControlSpace; }
		}

		public long Button
		{
			get { return m_nButton; }
		}
		#endregion
	}
}
