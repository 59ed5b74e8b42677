// Stand-in for Managed DirectX 1.1 DirectInput (namespace Microsoft.DirectX.DirectInput): only the
// members the project calls. A Device takes the mouse or keyboard of the window given to
// SetCooperativeLevel from that window's WinForms events, keeps the state, signals the event given
// to SetEventNotification when new input arrives, and hands the state out through CurrentMouseState
// (X/Y/Z as relative movement since the last read) and GetCurrentKeyboardState.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	// Key codes as the callers use them: index into a bool[238] state, Escape..MediaSelect.
	public enum Key
	{
		Escape = 1, D1 = 2, D2 = 3, D3 = 4, D4 = 5, D5 = 6, D6 = 7, D7 = 8, D8 = 9, D9 = 10, D0 = 11,
		Minus = 12, Equals = 13, Back = 14, Tab = 15,
		Q = 16, W = 17, E = 18, R = 19, T = 20, Y = 21, U = 22, I = 23, O = 24, P = 25,
		LeftBracket = 26, RightBracket = 27, Return = 28, LeftControl = 29,
		A = 30, S = 31, D = 32, F = 33, G = 34, H = 35, J = 36, K = 37, L = 38,
		SemiColon = 39, Apostrophe = 40, Grave = 41, LeftShift = 42, BackSlash = 43,
		Z = 44, X = 45, C = 46, V = 47, B = 48, N = 49, M = 50,
		Comma = 51, Period = 52, Slash = 53, RightShift = 54, Multiply = 55, NumPadStar = 55,
		LeftAlt = 56, Space = 57, CapsLock = 58, Numlock = 69,
		NumPad7 = 71, NumPad8 = 72, NumPad9 = 73, Subtract = 74, NumPadMinus = 74,
		NumPad4 = 75, NumPad5 = 76, NumPad6 = 77, Add = 78, NumPadPlus = 78,
		NumPad1 = 79, NumPad2 = 80, NumPad3 = 81, NumPad0 = 82, NumPadPeriod = 83,
		Colon = 146, Underline = 147, NumPadEnter = 156, RightControl = 157, NumPadComma = 179,
		NumPadSlash = 181, RightAlt = 184, MediaSelect = 237
	}

	[Flags]
	public enum CooperativeLevelFlags
	{
		Exclusive = 1,
		NonExclusive = 2,
		Foreground = 4
	}

	public sealed class SystemGuid
	{
		public static readonly Guid Mouse = Guid.NewGuid();
		public static readonly Guid Keyboard = Guid.NewGuid();
	}

	public class InputException : DirectXException
	{
		private readonly string m_sMessage;
		public InputException(string sMessage) { m_sMessage = sMessage; }
		public override string Message { get { return m_sMessage; } }
	}

	public class DeviceProperties
	{
		public int BufferSize { get; set; }
	}

	// A class, not a value type: the caller initialises a MouseState local with null.
	public class MouseState
	{
		private readonly byte[] m_baButtons;
		internal MouseState(int nX, int nY, int nZ, byte[] baButtons)
		{
			X = nX; Y = nY; Z = nZ; m_baButtons = baButtons;
		}
		public int X { get; private set; }
		public int Y { get; private set; }
		public int Z { get; private set; }
		// One entry per button (left, right, middle, X1, X2); non-zero = pressed.
		public byte[] GetMouseButtons() { return (byte[])m_baButtons.Clone(); }
	}

	public class KeyboardState
	{
		private readonly bool[] m_baKeys;
		internal KeyboardState(bool[] baKeys) { m_baKeys = baKeys; }
		public bool this[Key oKey]
		{
			get { return ((int)oKey >= 0) && ((int)oKey < m_baKeys.Length) && m_baKeys[(int)oKey]; }
		}
	}

	public class Device : IDisposable
	{
		private static readonly Dictionary<Keys, Key> s_oKeyMap = BuildKeyMap();

		private readonly bool m_bMouse;
		private readonly object m_oLock = new object();
		private readonly DeviceProperties m_oProperties = new DeviceProperties();
		private Control m_oControl = null;
		private Form m_oForm = null;
		private CooperativeLevelFlags m_eFlags;
		private EventWaitHandle m_oEvent = null;
		private bool m_bAcquired = false;

		// Mouse: movement and wheel added up since the last read, buttons held, buttons pressed
		// since the last read, last screen position.
		private static readonly MouseButtons[] s_aeButtons = { MouseButtons.Left, MouseButtons.Right,
			MouseButtons.Middle, MouseButtons.XButton1, MouseButtons.XButton2 };
		private int m_nDX, m_nDY, m_nDZ;
		private MouseButtons m_eHeld = MouseButtons.None;
		private MouseButtons m_ePressed = MouseButtons.None;
		private Point m_oLastPos;

		// Keyboard: keys held and keys pressed since the last read, indexed by Key.
		private readonly bool[] m_baKeys = new bool[256];
		private readonly bool[] m_baPressed = new bool[256];

		public Device(Guid deviceGuid)
		{
			if (deviceGuid == SystemGuid.Mouse)
				m_bMouse = true;
			else if (deviceGuid != SystemGuid.Keyboard)
				throw new InputException("No input device with guid " + deviceGuid.ToString() + ".");
		}

		public DeviceProperties Properties { get { return m_oProperties; } }

		public void SetCooperativeLevel(Control control, CooperativeLevelFlags flags)
		{
			Unhook();
			m_oControl = control;
			m_eFlags = flags;
			if (m_bMouse)
			{
				m_oLastPos = Control.MousePosition;
				HookMouse(control);
				control.MouseWheel += OnMouseWheel;
			}
			else
			{
				// KeyPreview lets the form see keys before a focused child control takes them.
				if (control is Form)
					((Form)control).KeyPreview = true;
				control.KeyDown += OnKeyDown;
				control.KeyUp += OnKeyUp;
			}
			// A foreground device is released when its window is deactivated.
			m_oForm = (control as Form) ?? control.FindForm();
			if ((0 != (flags & CooperativeLevelFlags.Foreground)) && (null != m_oForm))
				m_oForm.Deactivate += OnDeactivate;
		}

		public void SetEventNotification(WaitHandle deviceEvent)
		{
			lock (m_oLock)
				m_oEvent = deviceEvent as EventWaitHandle;
		}

		public void Acquire()
		{
			lock (m_oLock)
			{
				if (null == m_oControl)
					throw new InputException("Cooperative level not set.");
				m_bAcquired = true;
			}
		}

		public void Unacquire()
		{
			lock (m_oLock)
			{
				m_bAcquired = false;
				// Nothing is seen while unacquired, so nothing may stay held down.
				m_nDX = m_nDY = m_nDZ = 0;
				m_eHeld = m_ePressed = MouseButtons.None;
				Array.Clear(m_baKeys, 0, m_baKeys.Length);
				Array.Clear(m_baPressed, 0, m_baPressed.Length);
			}
		}

		public void Poll()
		{
			lock (m_oLock)
			{
				if (!m_bAcquired)
					throw new InputException("Device not acquired.");
			}
		}

		// A button pressed and already released since the last read still reads down once, so a
		// quick click is not lost; the event is signalled again so the release is read next.
		public MouseState CurrentMouseState
		{
			get
			{
				MouseState oState;
				bool bReleasedUnread;
				lock (m_oLock)
				{
					if (!m_bMouse || !m_bAcquired)
						throw new InputException("Mouse not acquired.");
					byte[] baButtons = new byte[s_aeButtons.Length];
					for (int n = 0; n < s_aeButtons.Length; n++)
						baButtons[n] = (byte)((0 != ((m_eHeld | m_ePressed) & s_aeButtons[n])) ? 0x80 : 0);
					oState = new MouseState(m_nDX, m_nDY, m_nDZ, baButtons);
					bReleasedUnread = (0 != (m_ePressed & ~m_eHeld));
					m_nDX = m_nDY = m_nDZ = 0;
					m_ePressed = MouseButtons.None;
				}
				if (bReleasedUnread)
					Signal();
				return oState;
			}
		}

		// Like the mouse buttons, a key tapped since the last read reads down once. While
		// unacquired no keys are seen, so every key reads false.
		public KeyboardState GetCurrentKeyboardState()
		{
			bool[] baState = new bool[m_baKeys.Length];
			bool bReleasedUnread = false;
			lock (m_oLock)
			{
				for (int n = 0; n < baState.Length; n++)
				{
					baState[n] = m_baKeys[n] || m_baPressed[n];
					bReleasedUnread |= (m_baPressed[n] && !m_baKeys[n]);
				}
				Array.Clear(m_baPressed, 0, m_baPressed.Length);
			}
			if (bReleasedUnread)
				Signal();
			return new KeyboardState(baState);
		}

		public void Dispose()
		{
			Unacquire();
			Unhook();
			lock (m_oLock)
				m_oEvent = null;
		}

		private void HookMouse(Control oControl)
		{
			// Children too: a child control under the pointer gets the mouse events instead of the form.
			oControl.MouseMove += OnMouseMove;
			oControl.MouseDown += OnMouseDown;
			oControl.MouseUp += OnMouseUp;
			oControl.ControlAdded += OnControlAdded;
			foreach (Control oChild in oControl.Controls)
				HookMouse(oChild);
		}

		private void UnhookMouse(Control oControl)
		{
			oControl.MouseMove -= OnMouseMove;
			oControl.MouseDown -= OnMouseDown;
			oControl.MouseUp -= OnMouseUp;
			oControl.ControlAdded -= OnControlAdded;
			foreach (Control oChild in oControl.Controls)
				UnhookMouse(oChild);
		}

		private void Unhook()
		{
			if (null == m_oControl)
				return;
			if (m_bMouse)
			{
				UnhookMouse(m_oControl);
				m_oControl.MouseWheel -= OnMouseWheel;
			}
			else
			{
				m_oControl.KeyDown -= OnKeyDown;
				m_oControl.KeyUp -= OnKeyUp;
			}
			if (null != m_oForm)
				m_oForm.Deactivate -= OnDeactivate;
			m_oControl = null;
			m_oForm = null;
		}

		private void OnControlAdded(object sender, ControlEventArgs e) { HookMouse(e.Control); }

		private void OnDeactivate(object sender, EventArgs e) { Unacquire(); }

		private void OnMouseMove(object sender, MouseEventArgs e) { Track(sender, e, MouseButtons.None, MouseButtons.None); }

		private void OnMouseDown(object sender, MouseEventArgs e) { Track(sender, e, e.Button, MouseButtons.None); }

		private void OnMouseUp(object sender, MouseEventArgs e) { Track(sender, e, MouseButtons.None, e.Button); }

		private void Track(object sender, MouseEventArgs e, MouseButtons eDown, MouseButtons eUp)
		{
			// Movement is taken in screen coordinates, so it does not depend on which control saw it.
			Point oPos = ((Control)sender).PointToScreen(e.Location);
			lock (m_oLock)
			{
				int nDX = oPos.X - m_oLastPos.X, nDY = oPos.Y - m_oLastPos.Y;
				m_oLastPos = oPos;
				if (!m_bAcquired)
					return;
				m_nDX += nDX;
				m_nDY += nDY;
				m_eHeld = (m_eHeld | eDown) & ~eUp;
				m_ePressed |= eDown;
			}
			Signal();
		}

		private void OnMouseWheel(object sender, MouseEventArgs e)
		{
			lock (m_oLock)
			{
				if (!m_bAcquired)
					return;
				m_nDZ += e.Delta;
			}
			Signal();
		}

		private void OnKeyDown(object sender, KeyEventArgs e) { SetKey(e.KeyCode, true); }

		private void OnKeyUp(object sender, KeyEventArgs e) { SetKey(e.KeyCode, false); }

		private void SetKey(Keys eKey, bool bDown)
		{
			Key oKey;
			if (!s_oKeyMap.TryGetValue(eKey, out oKey))
				return;
			lock (m_oLock)
			{
				if (!m_bAcquired)
					return;
				m_baKeys[(int)oKey] = bDown;
				m_baPressed[(int)oKey] |= bDown;
			}
			Signal();
		}

		private void Signal()
		{
			EventWaitHandle oEvent;
			lock (m_oLock)
				oEvent = m_oEvent;
			if (null != oEvent)
				oEvent.Set();
		}

		private static Dictionary<Keys, Key> BuildKeyMap()
		{
			Dictionary<Keys, Key> oMap = new Dictionary<Keys, Key>();
			// Letters, digits, numpad digits, Escape, Back, Tab, Space, Return, CapsLock, Multiply,
			// Subtract and Add carry the same name in both enums.
			foreach (string sName in Enum.GetNames(typeof(Keys)))
			{
				if (Enum.IsDefined(typeof(Key), sName))
					oMap[(Keys)Enum.Parse(typeof(Keys), sName)] = (Key)Enum.Parse(typeof(Key), sName);
			}
			oMap[Keys.OemMinus] = Key.Minus;
			oMap[Keys.Oemplus] = Key.Equals;
			oMap[Keys.OemOpenBrackets] = Key.LeftBracket;
			oMap[Keys.OemCloseBrackets] = Key.RightBracket;
			oMap[Keys.OemSemicolon] = Key.SemiColon;
			oMap[Keys.OemQuotes] = Key.Apostrophe;
			oMap[Keys.Oemtilde] = Key.Grave;
			oMap[Keys.OemPipe] = Key.BackSlash;
			oMap[Keys.Oemcomma] = Key.Comma;
			oMap[Keys.OemPeriod] = Key.Period;
			oMap[Keys.OemQuestion] = Key.Slash;
			// WinForms key events name the modifier without its side; those count as the left one.
			oMap[Keys.ControlKey] = Key.LeftControl;
			oMap[Keys.LControlKey] = Key.LeftControl;
			oMap[Keys.RControlKey] = Key.RightControl;
			oMap[Keys.ShiftKey] = Key.LeftShift;
			oMap[Keys.LShiftKey] = Key.LeftShift;
			oMap[Keys.RShiftKey] = Key.RightShift;
			oMap[Keys.Menu] = Key.LeftAlt;
			oMap[Keys.LMenu] = Key.LeftAlt;
			oMap[Keys.RMenu] = Key.RightAlt;
			oMap[Keys.NumLock] = Key.Numlock;
			oMap[Keys.Decimal] = Key.NumPadPeriod;
			oMap[Keys.Divide] = Key.NumPadSlash;
			oMap[Keys.Separator] = Key.NumPadComma;
			oMap[Keys.SelectMedia] = Key.MediaSelect;
			return oMap;
		}
	}
}
