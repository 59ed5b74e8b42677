using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
	/// <summary>
	/// The engine's input wrapper. The DirectInput threads of DSInputWrapper raise the mouse and
	/// keyboard events; this class queues them, and ProccessBufferedEvents hands them on the game
	/// thread to the registered callbacks and to the forms, the same way DSNetworkBuffered does for
	/// the network.
	/// </summary>
	public class DSGameEngineInput : DSInputWrapper
	{
		#region Member Variables
		/// <summary>
		/// Queue shared between the input threads that add events and the game thread that drains
		/// it. Every access goes through lock(m_oEvents). Stores BufferedInputEvent(s).
		/// </summary>
		private ArrayList m_oEvents = new ArrayList();
		private DSForms m_oForms = null;
		#endregion

		#region Constructors
		public DSGameEngineInput()
		{
		}
		#endregion

		#region Methods (public)
		/// <summary>
		/// Handles every queued event in the order it arrived, then leaves the queue empty. Must run
		/// on the game thread.
		/// </summary>
		public virtual void ProccessBufferedEvents()
		{
			BufferedInputEvent oEvent = null;

			while (m_oEvents.Count > 0)
			{
				lock (m_oEvents)
				{
					if (m_oEvents.Count > 0)
					{
						oEvent = (BufferedInputEvent)m_oEvents[0];
						m_oEvents.RemoveAt(0);
					}
					else
						break;
				}

				if (oEvent.nEvent == BufferedInputEventTypes.enumMouseWheelMove)
				{
					base.MouseWheelMove((long)oEvent.oVariables[0]);
					if (m_oForms != null)
						m_oForms.OnMouseWheelMove((long)oEvent.oVariables[0]);
				}
				else if (oEvent.nEvent == BufferedInputEventTypes.enumMouseMoved)
				{
					base.MouseMoved((Vector2)oEvent.oVariables[0], (MouseState)oEvent.oVariables[1], (bool[])oEvent.oVariables[2]);
					if (m_oForms != null)
						m_oForms.OnMouseMove((Vector2)oEvent.oVariables[0], (bool[])oEvent.oVariables[2]);
				}
				else if (oEvent.nEvent == BufferedInputEventTypes.enumMouseUp)
				{
					base.MouseUp((Vector2)oEvent.oVariables[0], (long)oEvent.oVariables[1]);
					if (m_oForms != null)
						m_oForms.OnMouseUp((Vector2)oEvent.oVariables[0], (long)oEvent.oVariables[1]);
				}
				else if (oEvent.nEvent == BufferedInputEventTypes.enumMouseDown)
				{
					base.MouseDown((Vector2)oEvent.oVariables[0], (long)oEvent.oVariables[1]);
					if (m_oForms != null)
						m_oForms.OnMouseDown((Vector2)oEvent.oVariables[0], (long)oEvent.oVariables[1]);
				}
				else if (oEvent.nEvent == BufferedInputEventTypes.enumKeyboardKeyDown)
				{
					base.KeyboardKeyDown((Key)oEvent.oVariables[0], (bool[])oEvent.oVariables[1]);
					if (m_oForms != null)
						m_oForms.OnKeyDown((Key)oEvent.oVariables[0], (bool[])oEvent.oVariables[1]);
				}
				else if (oEvent.nEvent == BufferedInputEventTypes.enumKeyboardKeyUp)
				{
					base.KeyboardKeyUp((Key)oEvent.oVariables[0], (bool[])oEvent.oVariables[1]);
					if (m_oForms != null)
						m_oForms.OnKeyUp((Key)oEvent.oVariables[0], (bool[])oEvent.oVariables[1]);
				}
			}
		}

		// The overrides below run on the input threads. They only queue the event; the position is
		// copied at once, because the wrapper keeps moving its cursor while the event waits.
		public override bool MouseWheelMove(long nDirection)
		{
			AddEvent(BufferedInputEventTypes.enumMouseWheelMove, nDirection);
			return false;
		}

		public override bool MouseMoved(Vector2 vCurPos, MouseState oMouseStateData, bool[] baButtons)
		{
			AddEvent(BufferedInputEventTypes.enumMouseMoved, vCurPos, oMouseStateData, baButtons);
			return false;
		}

		public override bool MouseUp(Vector2 vCurPos, long nButton)
		{
			AddEvent(BufferedInputEventTypes.enumMouseUp, vCurPos, nButton);
			return false;
		}

		public override bool MouseDown(Vector2 vCurPos, long nButton)
		{
			AddEvent(BufferedInputEventTypes.enumMouseDown, vCurPos, nButton);
			return false;
		}

		public override bool KeyboardKeyDown(Key oKey, bool[] oState)
		{
			AddEvent(BufferedInputEventTypes.enumKeyboardKeyDown, oKey, oState);
			return false;
		}

		public override bool KeyboardKeyUp(Key oKey, bool[] oState)
		{
			AddEvent(BufferedInputEventTypes.enumKeyboardKeyUp, oKey, oState);
			return false;
		}
		#endregion

		#region Methods (private)
		private void AddEvent(BufferedInputEventTypes eType, params object[] oaVariables)
		{
			BufferedInputEvent oNewEvent = new BufferedInputEvent();

			oNewEvent.nEvent = eType;
			oNewEvent.oVariables = oaVariables;
			lock (m_oEvents)
			{
				m_oEvents.Add(oNewEvent);
			}
		}
		#endregion

		#region Properties
		public DSForms Forms
		{
			get { return m_oForms; }
			set { m_oForms = value; }
		}
		#endregion
	}
}
