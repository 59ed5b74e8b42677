/*
 * Declares Win32 entry points from winmm, kernel32 and User32 for timer resolution,
 * high-resolution timing, monitor lookup, key state, mouse capture, caret blink time and message
 * peeking, along with the structs and enums their parameters use. The structs keep C#'s default
 * sequential field order, so Message, MinMaxInformation and MonitorInformation line up with the
 * native MSG, MINMAXINFO and MONITORINFO. LoWord, HiWord and MakeUInt32 split and join the 16-bit
 * halves packed into message parameters, and IsKeyDown reads the pressed bit from
 * GetAsyncKeyState.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

namespace IxtaLia
{
    public class DSNativeMethods
    {
        /// <summary>
        /// SuppressUnmanagedCodeSecurity on each import skips the code access security stack walk
        /// for the call. timeBeginPeriod requests a system timer resolution of the given number of
        /// milliseconds.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod"),SuppressUnmanagedCodeSecurity]
        public static extern IntPtr timeBeginPeriod(UInt32 period);

        /// <summary>
        /// Elapsed seconds are the difference of two QueryPerformanceCounter readings divided by
        /// this frequency: 3,000,000 counts at 10,000,000 per second is 0.3 seconds.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "QueryPerformanceFrequency"), SuppressUnmanagedCodeSecurity]
        public static extern bool QueryPerformanceFrequency(ref long PerformanceFrequency);

        [DllImport("kernel32", EntryPoint = "QueryPerformanceCounter"), SuppressUnmanagedCodeSecurity]
        public static extern bool QueryPerformanceCounter(ref long PerformanceCount);

        /// <summary>
        /// As MONITORINFO requires, Size must be set to the struct's byte size before the call. The
        /// first argument takes a monitor handle such as the one MonitorFromWindow returns.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetMonitorInfo", CharSet=CharSet.Auto), SuppressUnmanagedCodeSecurity]
        public static extern bool GetMonitorInfo(System.IntPtr hWnd, ref MonitorInformation info);

        [DllImport("User32.dll", EntryPoint = "MonitorFromWindow", CharSet = CharSet.Auto), SuppressUnmanagedCodeSecurity]
        public static extern IntPtr MonitorFromWindow(System.IntPtr hWnd, uint flags);

        [DllImport("User32.dll", EntryPoint = "GetAsyncKeyState", CharSet = CharSet.Auto), SuppressUnmanagedCodeSecurity]
        public static extern short GetAsyncKeyState(uint key);

		[DllImport("User32.dll", EntryPoint = "SetCapture", CharSet = CharSet.Auto), SuppressUnmanagedCodeSecurity]
		public static extern IntPtr SetCapture(IntPtr handle);

		[DllImport("User32.dll", EntryPoint = "ReleaseCapture", CharSet = CharSet.Auto), SuppressUnmanagedCodeSecurity]
		public static extern bool ReleaseCapture();

		[DllImport("User32.dll", EntryPoint = "GetCaretBlinkTime", CharSet = CharSet.Auto), SuppressUnmanagedCodeSecurity]
		public static extern int GetCaretBlinkTime();

		/// <summary>
		/// flags chooses whether the message is removed from the queue. A false result means no
		/// message matched the filter range.
		/// </summary>
		[DllImport("User32.dll", EntryPoint = "PeekMessage", CharSet = CharSet.Auto), SuppressUnmanagedCodeSecurity]
		public static extern bool PeekMessage(out Message msg, IntPtr hWnd, uint messageFilterMin, uint messageFilterMax, uint flags);

        public enum WindowMessage : uint
        {
            Destroy = 0x0002,
            Close = 0x0010,
            Quit = 0x0012,
            Paint = 0x000F,
	        SetCursor = 0x0020,
            ActivateApplication = 0x001C,
	        EnterMenuLoop = 0x0211,
            ExitMenuLoop = 0x0212,
	        NonClientHitTest = 0x0084,
            PowerBroadcast = 0x0218,
            SystemCommand = 0x0112,
            GetMinMax = 0x0024,
            KeyDown = 0x0100,
            KeyUp = 0x0101,
            Character = 0x0102,
            SystemKeyDown = 0x0104,
            SystemKeyUp = 0x0105,
            SystemCharacter = 0x0106,
            MouseMove = 0x0200,
            LeftButtonDown = 0x0201,
            LeftButtonUp = 0x0202,
            LeftButtonDoubleClick = 0x0203,
            RightButtonDown = 0x0204,
            RightButtonUp = 0x0205,
            RightButtonDoubleClick = 0x0206,
            MiddleButtonDown = 0x0207,
            MiddleButtonUp = 0x0208,
            MiddleButtonDoubleClick = 0x0209,
            MouseWheel = 0x020A,
            XButtonDown = 0x020B,
            XButtonUp = 0x020C,
            XButtonDoubleClick = 0x020D,
            /// <summary>
            /// MouseFirst shares its value with LeftButtonDown and MouseLast with
            /// XButtonDoubleClick, so a range test between them covers the messages 0x0201 to
            /// 0x020D.
            /// </summary>
            MouseFirst = 0x0201,
            MouseLast = 0x020D,
            EnterSizeMove = 0x0231,
            ExitSizeMove = 0x0232,
            Size = 0x0005
        }

        /// <summary>
        /// Enumeration for mouse keys
        /// </summary>
        public enum MouseButtons
        {
            /// <summary>
            /// Each value is its own bit, so several held buttons combine with | and are tested
            /// with &amp;. Inside this class the enum name hides System.Windows.Forms.MouseButtons.
            /// </summary>
            Left = 0x0001,
            Right = 0x0002,
            Middle = 0x0010,
            Side1 = 0x0020,
            Side2 = 0x0040
        }

        /// <summary>
        /// Fields follow the native MSG order that PeekMessage fills. msg can be read as
        /// WindowMessage because that enum is backed by uint.
        /// </summary>
        public struct Message
        {
            public IntPtr hWnd;
            public WindowMessage msg;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public System.Drawing.Point p;
        }

        private DSNativeMethods()
        {
        }

        #region PInvoke Declarations for struct MinMaxInformation

        /// <summary>
        /// Matches the five POINTs of MINMAXINFO, which arrives by pointer in lParam with the
        /// GetMinMax message.
        /// </summary>
        public struct MinMaxInformation
        {
            public System.Drawing.Point reserved;
            public System.Drawing.Point MaxSize;
            public System.Drawing.Point MaxPosition;
            public System.Drawing.Point MinTrackSize;
            public System.Drawing.Point MaxTrackSize;
        }
        #endregion

        #region PInvoke Declarations for struct MonitorInformation

        public struct MonitorInformation
        {
            public uint Size;
            public System.Drawing.Rectangle MonitorRectangle;
            public System.Drawing.Rectangle WorkRectangle;
            public uint Flags;
        }
        #endregion

        #region LPARAM/WPARAM Related APIs

        /// <summary>
        /// Converts <paramref name="l"/> to a signed 16-bit integer.
        /// </summary>
        /// <param name="l">32-bit integer.</param>
        /// <returns>Low-order 16 bits in <paramref name="l"/>.</returns>
        public static short LoWord(uint l)
        {
            // The mask is applied before the cast: 0x00030002 gives 2 here and 3 from HiWord.
            return (short)(l & 0xFFFF);
        }

        /// <summary>
        /// Converts <paramref name="l"/> to a signed 16-bit integer.
        /// </summary>
        /// <param name="l">32-bit integer.</param>
        /// <returns>High-order 16 bits in <paramref name="l"/>.</returns>
        public static short HiWord(uint l)
        {
            return (short)(l >> 16);
        }

        /// <summary>
        /// Converts both <paramref name="l"/> and <paramref name="r"/> to 
        /// an unsigned 32-bit integer.
        /// </summary>
        /// <param name="l">16-bit integer.</param>
        /// <param name="r">16-bit integer.</param>
        /// <returns><paramref name="r"/> becomes the high order 16 bits; 
        /// <paramref name="l"/> becomes the low order 16 bits.</returns>
        public static uint MakeUInt32(short l, short r)
        {
            // Each half is masked to 16 bits first, so a negative short's sign extension cannot
            // spill into the other half. MakeUInt32(2, 3) gives 0x00030002.
            return (uint)(l & 0xffff | (r & 0xffff) << 16);
        }
        #endregion

	    public static bool IsKeyDown(Keys key)
	    {
		    // GetAsyncKeyState sets its top bit, 0x8000, while the key is held at the moment of
		    // the call.
		    return (GetAsyncKeyState((uint)key) & 0x8000) != 0;
	    }
    }
}
