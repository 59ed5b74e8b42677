using System;
using Microsoft.DirectX;

namespace IxtaLia
{
	/// <summary>
	/// Arguments of MouseMove, MouseEnter, MouseHover and MouseLeave: the mouse position in the
	/// control's space and the button states (null for hover).
	/// </summary>
	public class DSMouseMoveEventArgs : System.EventArgs
	{
		#region Class Variables
		private Vector2 m_vMousePosInControlSpace;
		private bool[] m_baButtons;
		#endregion

		public DSMouseMoveEventArgs(Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			m_vMousePosInControlSpace = vMousePosInControlSpace;
			m_baButtons = baButtons;
		}

		#region Getters/Setters
		public Vector2 MousePosInControlSpace
		{
			get { return m_vMousePosInControlSpace; }
		}

		public bool[] Buttons
		{
			get { return m_baButtons; }
		}
		#endregion
	}
}
