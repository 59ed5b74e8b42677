using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
	/// <summary>
	/// All the DSForm windows of one engine. It keeps their z-order (the last form in the list is
	/// drawn last and is on top), which form has the keyboard focus, and the hover and
	/// drag-and-drop state that the forms and controls share. DSGameEngineInput hands it the
	/// buffered mouse and keyboard events on the game thread, in client space; the form gets them
	/// in form space.
	/// </summary>
	public class DSForms
	{
		#region Member Variables
		private DSGameEngineInput m_oInput = null;
		private DSGameEngine m_oGameEngine = null;
		private ArrayList m_oForms = new ArrayList();

		private DSForm m_oFormWithFocus = null;
		// The form a mouse button went down on gets the moves and the release, so dragging a form
		// or holding a control keeps working when the cursor leaves it.
		private DSForm m_oFormMouseDownOn = null;

		private DSBaseControl m_oCurrentlyMovingOver = null;
		private bool m_bDragAndDropInProgress = false;
		private object m_oDragAndDropData = null;
		private DSBaseControl m_oDragAndDropSourceControl = null;
		private DSBaseControl m_oCurrentlyDragAndDropOver = null;
		#endregion

		#region Constructors
		public DSForms(DSGameEngineInput oInput, DSGameEngine oGameEngine)
		{
			m_oInput = oInput;
			m_oGameEngine = oGameEngine;
		}
		#endregion

		#region Form collection
		/// <summary>
		/// Adds the form on top of the others and draws it through the engine. A form put under the
		/// still cursor is now what the mouse is over, so the move that takes the cursor off it
		/// tells it the mouse left (a hover form removes itself then).
		/// </summary>
		public void Add(DSForm oForm)
		{
			oForm.Forms = this;
			oForm.DSGraphicsWrapper = m_oGameEngine;
			m_oForms.Add(oForm);
			if (GetFormAt(m_oInput.MouseCursor) == oForm)
			{
				if (m_oCurrentlyMovingOver != null)
					m_oCurrentlyMovingOver.OnMouseLeave(m_oInput.MouseCursor, m_oInput.CurrentMouseButtonState);
				m_oCurrentlyMovingOver = oForm;
			}
		}

		public void Remove(string sFormName)
		{
			DSForm oForm = GetForm(sFormName);

			if (oForm != null)
			{
				m_oForms.Remove(oForm);
				if (m_oFormWithFocus == oForm)
					m_oFormWithFocus = null;
				if (m_oFormMouseDownOn == oForm)
					m_oFormMouseDownOn = null;
				if (m_oCurrentlyMovingOver == oForm)
					m_oCurrentlyMovingOver = null;
			}
		}

		public DSForm GetForm(string sFormName)
		{
			foreach (DSForm oForm in m_oForms)
			{
				if (oForm.Name == sFormName)
					return oForm;
			}
			return null;
		}

		public void MoveFormToTop(string sFormName)
		{
			DSForm oForm = GetForm(sFormName);

			if (oForm != null)
			{
				m_oForms.Remove(oForm);
				m_oForms.Add(oForm);
			}
		}

		/// <summary>
		/// Gives the form the keyboard focus and brings it to the top.
		/// </summary>
		public void SetFormFocus(DSForm oForm)
		{
			m_oFormWithFocus = oForm;
			if (oForm != null)
				MoveFormToTop(oForm.Name);
		}

		/// <summary>
		/// The topmost visible form under the point (client space), or null.
		/// </summary>
		public DSForm GetFormAt(Vector2 vPos)
		{
			DSForm oForm = null;

			for (int nForm = m_oForms.Count - 1; nForm >= 0; nForm--)
			{
				oForm = (DSForm)m_oForms[nForm];
				if (oForm.Visible && oForm.ContainsPoint(new Point((int)vPos.X, (int)vPos.Y)))
					return oForm;
			}
			return null;
		}
		#endregion

		#region Per frame
		// Forms may add or remove forms while they draw or move, so both loops walk a copy.
		public void Render()
		{
			foreach (DSForm oForm in m_oForms.ToArray())
				oForm.Render();
		}

		public void FrameMove(double dElapsedTime, double dAppTime)
		{
			foreach (DSForm oForm in m_oForms.ToArray())
				oForm.FrameMove(dElapsedTime, dAppTime);
		}

		/// <summary>
		/// The cursor key of whatever is under the mouse, or "" over no form.
		/// </summary>
		public string GetCurrentCursorTextureKey(Vector2 vMousePos)
		{
			DSForm oForm = GetFormAt(vMousePos);

			if (oForm == null)
				return "";
			return oForm.GetCurrentCursorTextureKey(ToFormSpace(oForm, vMousePos));
		}
		#endregion

		#region Drag and drop
		/// <summary>
		/// Starts a drag from the form. As with a control, the source is the first drop target.
		/// </summary>
		public void DoDragDrop(DSForm oSource, object oData)
		{
			m_bDragAndDropInProgress = true;
			m_oDragAndDropData = oData;
			m_oCurrentlyDragAndDropOver = oSource;
			m_oDragAndDropSourceControl = oSource;
		}
		#endregion

		#region Input (called by DSGameEngineInput on the game thread)
		public void OnMouseDown(Vector2 vPos, long nButton)
		{
			DSForm oForm = GetInputFormAt(vPos);

			if (oForm != null)
			{
				SetFormFocus(oForm);
				m_oFormMouseDownOn = oForm;
				oForm.OnMouseDown(ToFormSpace(oForm, vPos), nButton);
			}
		}

		/// <summary>
		/// The release goes to the form the button went down on. That form hands a drop to the
		/// form or control the drag is over (CurrentlyDragAndDropOver).
		/// </summary>
		public void OnMouseUp(Vector2 vPos, long nButton)
		{
			DSForm oForm = m_oFormMouseDownOn;

			if (oForm == null)
				oForm = GetInputFormAt(vPos);
			m_oFormMouseDownOn = null;

			if (oForm != null)
				oForm.OnMouseUp(ToFormSpace(oForm, vPos), nButton);
		}

		/// <summary>
		/// While a drag is in progress the moves go to the form under the cursor, so it can become
		/// the drop target; otherwise a pressed form keeps them.
		/// </summary>
		public void OnMouseMove(Vector2 vPos, bool[] baButtons)
		{
			DSForm oForm = m_oFormMouseDownOn;

			if (oForm == null || m_bDragAndDropInProgress)
				oForm = GetInputFormAt(vPos);

			if (oForm != null)
				oForm.OnMouseMove(ToFormSpace(oForm, vPos), baButtons);
			else if (m_oCurrentlyMovingOver != null)
			{
				m_oCurrentlyMovingOver.OnMouseLeave(vPos, baButtons);
				m_oCurrentlyMovingOver = null;
			}
		}

		/// <summary>
		/// The control under the cursor sees the wheel first; its form gets it if the control does
		/// not handle it.
		/// </summary>
		public void OnMouseWheelMove(long nDirection)
		{
			Vector2 vPos = m_oInput.MouseCursor;
			DSForm oForm = GetInputFormAt(vPos);
			DSBaseControl oControl = null;

			if (oForm != null)
			{
				oControl = oForm.GetControlAt(ToFormSpace(oForm, vPos));
				if (oControl == null || !oControl.OnMouseWheelMove(nDirection))
					oForm.OnMouseWheelMove(nDirection);
			}
		}

		public void OnKeyDown(Key oKey, bool[] oState)
		{
			if (m_oFormWithFocus != null)
				m_oFormWithFocus.OnKeyDown(oKey, oState);
		}

		public void OnKeyUp(Key oKey, bool[] oState)
		{
			if (m_oFormWithFocus != null)
				m_oFormWithFocus.OnKeyUp(oKey, oState);
		}
		#endregion

		#region Private helpers
		/// <summary>
		/// Like GetFormAt, but while the top form is modal no other form gets input.
		/// </summary>
		private DSForm GetInputFormAt(Vector2 vPos)
		{
			DSForm oForm = GetFormAt(vPos);
			DSForm oTopForm = null;

			if (m_oForms.Count > 0)
			{
				oTopForm = (DSForm)m_oForms[m_oForms.Count - 1];
				if (oTopForm.Visible && oTopForm.IsModal && oForm != oTopForm)
					oForm = null;
			}
			return oForm;
		}

		private Vector2 ToFormSpace(DSForm oForm, Vector2 vPos)
		{
			return new Vector2(vPos.X - oForm.Location.X, vPos.Y - oForm.Location.Y);
		}
		#endregion

		#region Properties
		public DSGameEngineInput DSInputWrapper
		{
			get { return m_oInput; }
		}

		public bool DragAndDropInProgress
		{
			get { return m_bDragAndDropInProgress; }
			set { m_bDragAndDropInProgress = value; }
		}

		public object DragAndDropData
		{
			get { return m_oDragAndDropData; }
			set { m_oDragAndDropData = value; }
		}

		public DSBaseControl DragAndDropSourceControl
		{
			get { return m_oDragAndDropSourceControl; }
			set { m_oDragAndDropSourceControl = value; }
		}

		public DSBaseControl CurrentlyDragAndDropOver
		{
			get { return m_oCurrentlyDragAndDropOver; }
			set { m_oCurrentlyDragAndDropOver = value; }
		}

		public DSBaseControl CurrentlyMovingOver
		{
			get { return m_oCurrentlyMovingOver; }
			set { m_oCurrentlyMovingOver = value; }
		}
		#endregion
	}
}
