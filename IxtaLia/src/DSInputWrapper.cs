using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
	// DSInputWrapper provides a simple unified system to send and
	// retrieve mouse and keyboard input.  Using callback delegates,
	// developers can provide input support to either the game
	// being developed, or to control a level editor.
	//
	// DESIGN NOTE:
	// Keyboard input is methodically tested on an emperical basis
	// to ensure that keyboard input is acquired and working properly.
	// The primary reason for doing this is that Windows Vista will
	// suddenly release an acquired keyboard device at runtime when
	// the User presses on the Keyboard Property Sheets "Start" button.
	// Our goal is that this normally FAIL condition never happens, but when
	// it does, that we'll recover gracefully.
	// 
	// For even more certainty when recovery of a keyboard input failure
	// is required, developers should use both GetKeyboardState(),
	// and the callback to KeyboardKeyUp()/KeyboardKeyDown methods.
	// When not acquired, the keyboard will return all false.
	// In these cases, use GetKeyboardState() to recover the Keyboard
	// state, and test this call against the results given in the callbacks.
	public class DSInputWrapper
	{
		#region Delegate Declarations
		// Delegate for Error Notification
		public delegate void CallbackError(System.Exception oError);

		// Delegate for MouseWheel Move Notification
		public delegate bool CallbackMouseWheelMove(long nDirection);

		// Delegate for Mouse Move Notification
		public delegate bool CallbackMouseMoved(Vector2 vCurPos, 
			MouseState oMouseStateData, bool[] baButtons);

		// Delegate for Mouse Button Release Notification
		public delegate bool CallbackMouseUp(Vector2 vCurPos, long nButton);

		// Delegate for Mouse Button Pressed Notification
		public delegate bool CallbackMouseDown(Vector2 vCurPos, long nButton);

		// Delegate for Keyboard Key Press Notification
		public delegate bool CallbackKeyboardKeyDown(Key	oKey, 
													 bool[] oState);

		// Delegate for Keyboard Key Release Notification
		public delegate bool CallbackKeyboardKeyUp(Key	oKey, 
												   bool[] oState);

		#endregion

		// Class Variables
		private bool					m_bFormHasFocus					= false;
		private Vector2					m_oMouseCursorLocation;
		private Thread					m_oMouseThreadData				= null;

		// Mouse
		private AutoResetEvent			m_oMouseEventFire				= null;
		private Device					m_oMouseDevice					= null;
		private Thread					m_oMouseAquireThread			= null;

		// Keyboard
		private bool					m_bCapsLockToggled				= false;
		private bool					m_bNumLockToggled				= false;
		private bool					m_bMouseInExclusiveMode			= false;
		private Device					m_oKeyboardDevice				= null;
		private Thread					m_oKBThreadData					= null;
		private AutoResetEvent			m_oKBEventFire					= null;
		private Thread					m_oKeyboardAquireThread			= null;
		private readonly object			m_oKeyboardLock					= new object();

		// Input States; 
		private bool[]					m_baLastKeyboardState			= null;
		private	bool[]					m_baLastMouseButtonState		= null;

		// CallBackFunctions...
		private CallbackMouseUp         m_odDelegate_MouseUp			= null;
		private CallbackMouseDown       m_odDelegate_MouseDown			= null;
		private CallbackMouseWheelMove  m_odDelegate_MouseWheelMove		= null;
		private CallbackMouseMoved      m_odDelegate_MouseMoved			= null;
		private CallbackKeyboardKeyDown m_odDelegate_KeyboardKeyDown	= null;
		private CallbackKeyboardKeyUp   m_odDelegate_KeyboardKeyUp		= null;
		private CallbackError			m_odDelegate_Error				= null;

		// Parent Forms
		private Control					m_oForm							= null;
		private Form					m_oTopmostForm					= null;

		// Debugging
		private bool					m_bDebugMode					= false;
		private string					m_sDebugPath					= "";
		private bool					m_bUseCLRMouseImput				= false;

		public void Initialize(Control oForm)
		{
			// Must be called before the form's Load event fires, since the devices are only
			// created in the Load handler. TopmostForm is resolved and cached here, so the control
			// must already be placed in its parent chain.
			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "DSInputWrapper Initialize...");

			// Store Form for calls to member functions
			m_oForm = oForm;

			// Register Form Load so we can create
			// Our DirectInput Devices
			TopmostForm.Load += new EventHandler(frmSource_Load);

			// Register Form Lost Focus and Gained Focus
			// for Mouse and Keyboard events primarily
			TopmostForm.Activated += new EventHandler(frmSource_Activated);
			TopmostForm.Deactivate += new EventHandler(frmSource_Deactivated);

			// Result array 
			m_baLastKeyboardState	= new bool[238];

			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "...DSInputWrapper Initialize");
		}

		// Fully dispose of the mouse threads, keyboard threads,
		// and terminate our kill our acquired and poll() enabled
		// DirectInput devices.  This function is not thread safe
		// however in almost all cases you will be initiating
		// a dispose() when the user is quitting your app.
		public virtual void Dispose()
		{
			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "Dispose...");

			//***************************************************************
			// Signal our threads to exit,
			// If for some reason, we did get interrupted
			// because the game was quitting, insure idle threads get cleaned
			// up and closed
			//***************************************************************
			if (null != m_oMouseEventFire)
			{
				// Set wakes the thread blocked in WaitOne; nulling the field afterwards makes its
				// loop condition false so it exits instead of waiting again.
				m_oMouseEventFire.Set();
				m_oMouseEventFire = null;
			}

			if (null != m_oKBEventFire)
			{
				m_oKBEventFire.Set();
				m_oKBEventFire = null;
			}

			// Make sure if our Thread is stuck in a aquire()
			// that we kill it, and release it to death
			if ((m_oMouseThreadData != null) &&
				(m_oMouseThreadData.ThreadState == ThreadState.Running))
			{
				m_oMouseThreadData.Suspend();
			}
			// Both event threads are background threads, so a thread left suspended here does not
			// keep the process alive.
			m_oMouseThreadData = null;

			if ((m_oKBThreadData != null) &&
				(m_oKBThreadData.ThreadState == ThreadState.Running))
			{
				m_oKBThreadData.Suspend();
			}
			m_oKBThreadData = null;

			// Dispose of our keyboard device
			lock (m_oKeyboardLock)
			{
				if (null != m_oKeyboardDevice)
				{
					// Releases any acquired devices 
					m_oKeyboardDevice.Unacquire();

					m_oKeyboardDevice.Dispose();
					m_oKeyboardDevice = null;
				}
			}// End if ">"

			if (null != m_oMouseDevice)
			{
				// Releases any acquired devices 
				m_oMouseDevice.Unacquire();

				m_oMouseDevice.Dispose();

				m_oMouseDevice = null;
			}// End if ">"

			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "...Dispose");
		}

		// Form_Load
		// Once the form loads up, we're ready to create our devices and launch
		// the threads that listen for device input.
		private void frmSource_Load(object	sender, 
									EventArgs e)
		{
			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "frmSource_Load...");

			this.InitMouse();
			this.InitKeyboard();

			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "...frmSource_Load");
		}

		// frmSource_Deactivated
		// We don't want to handle the keyboard and mouse input when
		// we loose focus....
		private void frmSource_Deactivated(object	sender, 
										   EventArgs e)
		{
			// Only the flag changes here; the event threads keep waking but skip processing while
			// it is false.
			m_bFormHasFocus = false;
			
		}// End Function "frmSource_Deactivated"

		// frmSource_Activated
		// When our form gains focus, launch threads to aquire the mouse and keyboard.
		private void frmSource_Activated(object	sender, 
										 EventArgs e)
		{
			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "frmSource_Activated...");

			// Set our useable focus state
			m_bFormHasFocus = true;

			// Foreground devices lose acquisition on deactivation, so both are reacquired each
			// time the form becomes active again.
			this.LaunchThreadBasedAttemptToAquireMouse();
			this.LaunchThreadBasedAttemptToAquireKeyboard();

			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "...frmSource_Activated");
		}

		// InitMouse
		// We need to aquire the mouse
		private void InitMouse()
		{
			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "InitMouse...");

			// Store the start position of our mouse cursor...
			m_oMouseCursorLocation = ConvertWinMousePointToOurMousePoint();

			// Create an Aquire Thread Event Handler
			// (before the thread starts, whose loop runs only while the event exists)
			m_oMouseEventFire = new AutoResetEvent(false);

			// Launch our MouseEvent Thread
			m_oMouseThreadData = new Thread(new ThreadStart(this.MouseEvent));
			// Background, so the thread's infinite wait never blocks process exit.
			m_oMouseThreadData.IsBackground = true;
			m_oMouseThreadData.Start();

			// Create the Mouse Device
			try
			{
				m_oMouseDevice = new Device(SystemGuid.Mouse);
				DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 3,"Device created");
			}
			catch (InputException)
			{
				DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 3,"Failed to create device, 'Unable to create mouse device.'");
				System.Windows.Forms.MessageBox.Show("Unable to create mouse device.");
				return;
			}

			// The cooperative level must be set before Acquire. With Foreground, DirectInput
			// releases the device when the window loses focus, which is why frmSource_Activated
			// reacquires it.
			if (m_bMouseInExclusiveMode)
			{
				// Let the system know what kind of device this is
				// Note That we want the Mouse to be exclusive to our form
				m_oMouseDevice.SetCooperativeLevel(TopmostForm,
					(CooperativeLevelFlags.Exclusive | CooperativeLevelFlags.Foreground));
			}
			else
			{
				// Let the system know what kind of device this is
				// Note That we want the Mouse to be shared with other applications
				m_oMouseDevice.SetCooperativeLevel(TopmostForm,
					(CooperativeLevelFlags.NonExclusive | CooperativeLevelFlags.Foreground));
			}
			

			// Trigger a fire event for mouse session changes
			m_oMouseDevice.SetEventNotification(m_oMouseEventFire);

			// Prime the Mouse
			//(Attempt to Acquire the mouse)
			LaunchThreadBasedAttemptToAquireMouse();

			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "...InitMouse");
		}

		// void InitKeyboard()
		// Sets up our Keyboard device.
		private void InitKeyboard()
		{
			// Create an Aquire Thread Event Handler
			// (before the thread starts, whose loop runs only while the event exists)
			m_oKBEventFire = new AutoResetEvent(false);

			// Launch our KB_KeyboardEvent Thread
			m_oKBThreadData		= new Thread(new ThreadStart(this.KeyboardEvent));
			// Background, so the thread's infinite wait never blocks process exit.
			m_oKBThreadData.IsBackground = true;
			m_oKBThreadData.Start();

			// Set the Cooperative Level
			CooperativeLevelFlags dwCoopFlags;
			// Foreground means the keyboard is released on deactivation and reacquired in
			// frmSource_Activated; NonExclusive leaves the keyboard usable by other applications.
			dwCoopFlags = CooperativeLevelFlags.NonExclusive;
			dwCoopFlags |= CooperativeLevelFlags.Foreground;

			// Create the device.
			try
			{
				m_oKeyboardDevice = new Device(SystemGuid.Keyboard);
			}
			catch (InputException)
			{
				System.Windows.Forms.MessageBox.Show("Unable to create Keyboard device.");
				return;
			}

			// Inform DirectInput of our registered cooperative level.
			m_oKeyboardDevice.SetCooperativeLevel(TopmostForm, dwCoopFlags);

			// Break the Keyboard buffer down to 8 elements
			// as we want immediate input
			// and we won't retrieve our input detail with the buf
			// anyway
			m_oKeyboardDevice.Properties.BufferSize = 8;

			// Trigger a fire event for keyboard session changes
			m_oKeyboardDevice.SetEventNotification(m_oKBEventFire);

			// Prime the keyboard
			// (Attempt to Acquire the keyboard)
			LaunchThreadBasedAttemptToAquireKeyboard();
		}

		// LaunchThreadBasedAttemptToAquireMouse
		// Handles launching the necessary mouse thread to test our ability
		// to acquire the Mouse....
		private void LaunchThreadBasedAttemptToAquireMouse()
		{
			// Only one acquire thread runs at a time; the thread clears m_oMouseAquireThread
			// itself when it finishes, so repeated activations during a retry do not stack
			// threads.
			if ((null == m_oMouseAquireThread) && (null != m_oMouseDevice))
			{
				DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Launch thread based attempt to aquire mouse");

				// Launch our LaunchThreadBasedAttemptToAquireMouse
				m_oMouseAquireThread = new Thread(new ThreadStart(this.ThreadBasedTryToAquireMouse));
				m_oMouseAquireThread.IsBackground = true;
				m_oMouseAquireThread.Start();
			}
			else
				
			{
				DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Cannot launch thread based attempt to aquire mouse");

				if (null != m_oMouseAquireThread)
				{
					DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 3, "Aquire thread is already busy");
				}
			}

		}

		// ThreadBasedTryToAquireMouse
		// We need a thread to try to aquire our mouse....  If we don't, we are
		// forced to expect failure when we try too many times....
		// Most of the time, the very first try works, but if we don't wait a few
		// moments for the mouse to change states, the aquire command will most certainly fail.
		private void ThreadBasedTryToAquireMouse()
		{
			int nTimes	= 0;
			bool bLocallyExited = false;

			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 3, "ThreadBasedTryToAquireMouse...");

			// The outer catch ensures the thread always reaches the line that clears
			// m_oMouseAquireThread, so later launches are not blocked.
			try
			{
				
				// Delay briefly before starting
				Thread.Sleep(100);

				// Continue to try until we reach 50 seconds....
				while ((false == bLocallyExited) && (nTimes < 5000))
				{
					// Wait 10 milliseconds before the next try
					Thread.Sleep(10);
					nTimes++;

					//Aquire and test our aquisition call
					try
					{
							m_oMouseDevice.Acquire();
							bLocallyExited = true;
							DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 4, "Mouse aquired!");
					}
					catch
					{
						DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 4, "Failed on attempt " + nTimes.ToString() + " to aquire the mouse.");
					}
				}
			}
			catch
			{
			}

			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 3, "...ThreadBasedTryToAquireMouse(" + bLocallyExited.ToString() +")");

			// Clearing this lets LaunchThreadBasedAttemptToAquireMouse start a new attempt on the
			// next activation.
			m_oMouseAquireThread = null;

		}// End Function "ThreadBasedTryToAquireMouse"

		// LaunchThreadBasedAttemptToAquireKeyboard
		// Handles launching the necessary Keyboard thread to test our ability
		// to acquire the Keyboard....
		private void LaunchThreadBasedAttemptToAquireKeyboard()
		{
			// Launch our Aquire Keyboard thread
			if ((null == m_oKeyboardAquireThread) && (null != m_oKeyboardDevice))
			{
				DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Launch thread based attempt to aquire Keyboard");

				m_oKeyboardAquireThread = new Thread(new ThreadStart(this.ThreadBasedTryToAquireKeyboard));
				m_oKeyboardAquireThread.IsBackground = true;
				m_oKeyboardAquireThread.Start();
			}
			else
				
			{
				DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Cannot launch thread based attempt to aquire Keyboard");

				if (null != m_oKeyboardAquireThread)
				{
					DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 3, "Aquire thread is already busy");
				}
			}
	
		}

		// ThreadBasedTryToAquireKeyboard
		// We need a thread to try to aquire our Keyboard....  If we don't, we are
		// forced to expect failure when we try too many times....
		// Most of the time, the very first try works, but if we don't wait a few
		// moments for the Keyboard to change states, the aquire command will most certainly fail.
		private void ThreadBasedTryToAquireKeyboard()
		{
			int nTimes	= 0;
			bool bLocallyExited = false;

			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 3, "ThreadBasedTryToAquireKeyboard...");

			// Delay briefly before starting
			Thread.Sleep(100);

			// Continue to try until we reach 50 seconds....
			while ((false == bLocallyExited) && (nTimes < 5000))
			{
				// Wait 10 milliseconds before the next try
				Thread.Sleep(10);
				nTimes++;

				//Aquire and test our aquisition call
				try
				{
					m_oKeyboardDevice.Acquire();
					bLocallyExited = true;
					DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 4, "Keyboard aquired!");
				}
				catch
				{
					DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 4, "Failed on attempt " + nTimes.ToString() + " to aquire the Keyboard.");
				}

			}// End While "no aquire of Keyboard and time has not expired"
			
			DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 3, "...ThreadBasedTryToAquireKeyboard");

			// Clearing this lets the next activation start a fresh keyboard acquire attempt.
			m_oKeyboardAquireThread = null;

		}// End Function "ThreadBasedTryToAquireKeyboard"

		// MouseEvent
		// Our Mouse Thread
		private void MouseEvent()
		{
			MouseState oMouseState								= null;
			bool bMouseButtonDown								= false;
			byte[] baButtons							= null;
			bool[]  baRemappedState					= null;

			// The thread only leaves this loop after Dispose nulls the event, and the wait has no
			// timeout, so only a device notification or Dispose wakes it.
			while (null != m_oMouseEventFire)
			{
				// Wait to hear of a received message
				m_oMouseEventFire.WaitOne(Timeout.Infinite, false);

				DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "Input: Mouse Event.");

				// Let the device driver know we're interested in sampling its state
				try
				{
					m_oMouseDevice.Poll();
					DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Succeded on mouse poll");
				}
				catch (Exception e)
				{
					DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Failed to poll mouse - " + e.Message);
					// A failed poll, for example while the device is not acquired, drops this
					// sample; the next notification tries again.
					continue;
				}

				if (true == m_bFormHasFocus)
				{
					try
					{
						oMouseState							= m_oMouseDevice.CurrentMouseState;

						baButtons						= oMouseState.GetMouseButtons();
						// A new array is needed on every event because m_baLastMouseButtonState
						// keeps a reference to it; reusing one array would make the previous and
						// current states always equal, and no MouseDown or MouseUp would ever
						// fire.
						baRemappedState							= new bool[baButtons.Length];

						for (int nButtons = 0; nButtons < baButtons.Length; nButtons++)
						{
							baRemappedState[nButtons]			= (0 == baButtons[nButtons]) ? false : true;
							bMouseButtonDown					= (bMouseButtonDown || baRemappedState[nButtons]);
						}

						if ((0 != (oMouseState.X | oMouseState.Y | oMouseState.Z)) || 
							(true == bMouseButtonDown))
						{
							// Do any of the axes have a valid recording?  If they do not, we have a inertial
							// movement result...  -1000 is just a guesstimate, because sometimes I recieve a incorrectly large
							// number for X and Y that the mouse can never really record....
							if ((oMouseState.X > -1000) && (oMouseState.X < 1000) && (oMouseState.Y > -1000) && (oMouseState.Y < 1000))
							{	

								// If we aren't simulating a absolute mouse cursor....
								if (m_bUseCLRMouseImput == false)
								{     
									// Update our mouse cursor
									// We keep track of the relative mouse movement
									// based upon our window whereever it moves to.
									m_oMouseCursorLocation.X	+= (oMouseState.X);
									m_oMouseCursorLocation.Y	+= (oMouseState.Y);

									// Min It off so we don't go above the viewport range
									m_oMouseCursorLocation.X = Math.Max(m_oMouseCursorLocation.X, 0);
									m_oMouseCursorLocation.X = Math.Min(m_oMouseCursorLocation.X, m_oForm.ClientSize.Width);

									m_oMouseCursorLocation.Y = Math.Max(m_oMouseCursorLocation.Y, 0);
									m_oMouseCursorLocation.Y = Math.Min(m_oMouseCursorLocation.Y, m_oForm.ClientSize.Height);
								}
								else
								{
									
									m_oMouseCursorLocation	= ConvertWinMousePointToOurMousePoint();
								}

								// Only Report Mouse Event if inside our viewport's window
								// and if the mouse has moved, or the button is down!
								if (((m_oMouseCursorLocation.X >= 0.0f) && (m_oMouseCursorLocation.X <= Form.Width)) &&
									((m_oMouseCursorLocation.Y >= 0.0) && (m_oMouseCursorLocation.Y <= Form.Height)))
								{

									// Report Mouse Move Event
									if ((oMouseState.X != 0) || (oMouseState.Y != 0))
									{
										this.MouseMoved(m_oMouseCursorLocation, oMouseState, baRemappedState);
									}

									// Report Mouse Wheel Directional Event
									if (0 != oMouseState.Z)
									{
										this.MouseWheelMove(oMouseState.Z);
									}

									// Did state change on any button?
									if (null == m_baLastMouseButtonState)
									{
										// First run?, save state
										m_baLastMouseButtonState = baRemappedState;
									}
									else  
									{	
										// Loop through and report all state changes
										for (int nBtn = 0; nBtn < baRemappedState.Length; nBtn++)
										{
											// Mouse Down
											if ((true == baRemappedState[nBtn]) &&
												(false == m_baLastMouseButtonState[nBtn]))
											{
												this.MouseDown(m_oMouseCursorLocation, nBtn);
											}
											else if ((false == baRemappedState[nBtn]) && 
												(true == m_baLastMouseButtonState[nBtn]))
											{
												// Mouse Up
												this.MouseUp(m_oMouseCursorLocation, nBtn);
											}
										}
									}// End If "saved state"

									// Save state
									// Even if nothing changed, save the state anyway
									m_baLastMouseButtonState		= baRemappedState;
								
								}// End if ">" "Viewport Border Test"

							}// End if ">" "Mouse State Results Test"
						}// End if ">" No mouse state change and no buttons currently down...
					}
					catch(Exception e)
					{
						DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Failed to process mouse event - " + e.Message);
					}
				}
			}
		}// End Function "MouseEvent()"

		// KeyboardEvent
		// Our Keyboard Thread
		private void KeyboardEvent()
		{
			bool[] baCurrentState							= null;

			while (null != m_oKBEventFire)
			{
				// Wait to hear of a received message
				m_oKBEventFire.WaitOne(Timeout.Infinite, false);

				// Dispose sets the event and then nulls it, so recheck after waking; otherwise a
				// shutdown wake-up would be handled as a keyboard change.
				if (null != m_oKBEventFire)
				{
					// Let the device driver know we're interested in sampling its state
					try
					{
						m_oKeyboardDevice.Poll();
					}
					catch 
					{
						continue;
					}

					if ((true == m_bFormHasFocus) && (null != m_oKBEventFire))
					{
						// On a failed read baCurrentState comes back null, so no key events fire
						// and the previous state is kept for the next comparison.
						GetKeyboardState(ref baCurrentState);

						if ((null != m_baLastKeyboardState) && (null != baCurrentState))
						{
							for (Key Entry = Key.Escape; Entry <= Key.MediaSelect; Entry++)
							{
								// Check each Key
								if (true == baCurrentState[(int) Entry])
								{
									if (false == m_baLastKeyboardState[(int) Entry])
									{
										// Perform any function key tasks
										ManditoryKeyboardKeyDownProcessing(Entry, baCurrentState);
										
										KeyboardKeyDown(Entry, baCurrentState);
									}// End if ">"
								}// End if ">"
								else
								{
									// KeyboardKeyUp
									if (true == m_baLastKeyboardState[(int) Entry])
									{
										KeyboardKeyUp(Entry, baCurrentState);
									}
								}// End if ">"
							}// End For "loop keys"
						}// End if ">"

						// Store Our Current State
						if (null != baCurrentState)
						{
							// A copy is stored because baCurrentState was just handed to the
							// handlers; changes they make to it cannot alter the state the next
							// comparison uses.
							m_baLastKeyboardState = this.CopyKeyboardState(baCurrentState);
						}
					}// End if ">"
				}// End if ">"
			}// End While "loop back around and process each key"

		}// End Function "KeyboardEvent()"

		// GetMouseButtonState
		// Retreives a copy of the current mouse button state
		public bool[] GetMouseButtonState()
		{
			// Only buttons 0 to 2 are copied, whatever number the device reports.
			// m_baLastMouseButtonState is set by the first mouse event inside the viewport;
			// before it, no button reads as pressed.
			bool[] baReturnState			= new bool[3];
			if (null != m_baLastMouseButtonState)
			{
				baReturnState[0]		= m_baLastMouseButtonState[0];
				baReturnState[1]		= m_baLastMouseButtonState[1];
				baReturnState[2]		= m_baLastMouseButtonState[2];
			}

			return baReturnState;
		}

		// GetKeyboardState
		// Get a copy of the Keyboard states!
		public bool GetKeyboardState(ref bool[] oState)
		{      
			// Create the return value, and assume most functions
			// will succeed....
			bool bReturn						= false;
			KeyboardState oKBState		= null;

			// The same lock is taken in Dispose, so the device cannot be disposed between the null
			// check and the read.
			lock (m_oKeyboardLock)
			{
				// This should never occur
				if (null == m_oKeyboardDevice)
				{
					throw new System.Exception("Unable to retreive Keyboard state, no Keyboard device found.");	
				}

				// Grab our KB State
				try
				{
					// Freeze our current state and
					// Just Read and release as we already have our copy
					oKBState					= m_oKeyboardDevice.GetCurrentKeyboardState();
					oState						= CopyKeyboardState(oKBState);
					oKBState					= null;
					bReturn						= true;
				}
				catch 
				{
					oState						= null;
					bReturn						= false;
				}// End Try-Catch Block "Get Keyboard State"


				// Perform Emperical Tests on Keyboard State,
				// I've noticed even with a valid call to GetCurrentKeyboardState()
				// the DirectInput library can return bogus results....
				// So we need to attempt a new device aquire and test again....
				if (null != oState)
				{
					// The plausibility test replaces the earlier success flag, so a read that
					// worked but shows 20 or more keys down still counts as a failure.
					bReturn					= this.PerformEmpericalKeyboardTest(oState);

					// If we don't have a result, and the returned state of the T/F keys
					// returns results consistantly, then we had a failed call to aquire()
					// Try another call to aquire and get our keyboard state
					if (false == bReturn)
					{
						// We must try aquire here because the first call may have failed from
						// our SetCooperativeLevel() function call at startup or because
						// the keyboard isn't actually acquired yet and our previous readings are
						// still valid
						m_oKeyboardDevice.Acquire();

						// Our single aquire() call this time
						// around fail though, return false as we don't
						// have a valid Keyboard Device...
						oKBState			= m_oKeyboardDevice.GetCurrentKeyboardState();
						oState				= CopyKeyboardState(oKBState);
						bReturn				= this.PerformEmpericalKeyboardTest(oState);

						if (false == bReturn)
						{
							// After two implausible reads the caller gets false and a null state,
							// never a partial array.
							oState			= null;
						}// End If "Failure - return false result"
					}// End If "   Can't read and perform fail"
				}// End If "Valid oState"
			}// End Lock On keyboard;

			return bReturn;
		}// End Function "GetKeyboardState"

		// GetKeyboardTextList
		// Obtains a string consisting of a delimitted list of Keyboard values indicating
		// which keys are currently being pressed....
		public string GetKeyboardTextList(bool[] oState)
		{
			// Note the Ctrl, Alt, and Shift keys are reported as true states
			// even though they are actually a mapped state known as left or right Keys....
			string sKeyNames						= "";

			for (Key oKeyName = Key.Escape; oKeyName <= Key.MediaSelect; oKeyName++)
			{
				// oState must have at least 238 entries. Names appear in enum order joined by ",
				// "; with no key pressed the result is an empty string.
				if (true == oState[(int)oKeyName])
				{
					// Add in any delimitation characters....
					if (0 < sKeyNames.Length)
						sKeyNames				+= ", ";

					sKeyNames					+= oKeyName.ToString();
				}
			}

			return sKeyNames;
		}
	
		// PerformEmpericalKeyboardTest 
		// Performs a number of tests against the return result....
		// Function Tests:
		// 1) Count the number of Keyboard buttons pressed - if 20 or more keys
		// are pressed we fail this test for the assumption that the function returned
		// all True and not an acurate result....
		private bool PerformEmpericalKeyboardTest(bool[] oState)
		{
			// Our Count Test
			long lCount						= 0;
			bool bTestPassed				= false;

			// Count the number of true states
			// if 20 or more keys are pressed, we must assume the driver failed and returned
			// all True....
			// enum Key values range from 1 - 237 
			for (Key i = Key.Escape; i <= Key.MediaSelect; i++)
			{
				if (true == oState[(int)i])
				{
					lCount++;
				}
			}

			// Determine results of our state tests....
			bTestPassed		= (lCount < 20) ? true : false;

			return bTestPassed;

		}//	End Function "PerformEmpericalKeyboardTest"

		// CopyKeyboardState
		// Copies a KeyboardState structure into our own bool[]
		public bool[] CopyKeyboardState(KeyboardState	oState)
		{
			bool[]	baNewState		= null;
			
			// Fail on invalid
			if (null == oState)
			{
				throw new System.Exception("Keyboard state passed in was invalid.");
			}

			// Copy our keyboard state
			// be sure not to overflow our bad data....
			baNewState						= new bool[238];

			// Entries below Key.Escape are never written and stay false.
			for (Key Entry = Key.Escape; Entry <= Key.MediaSelect; Entry++)
			{
				baNewState[(int) Entry]		= oState[Entry];
			}

			// Return our copy
			return baNewState;
		}// End Function "CopyKeyboardState"

		// CopyKeyboardState
		// Copies a bool[] structure into our own bool[]
		public bool[] CopyKeyboardState(bool[] baState)
		{
			bool[]	baNewState		=	null;
			
			// Fail on invalid
			if (null == baState)
			{
				throw new System.Exception("Keyboard state passed in was invalid.");
			}

			// Copy our bool keyboard state
			baNewState						= new bool[238];

			for (Key Entry = Key.Escape; Entry <= Key.MediaSelect; Entry++)
			{
				baNewState[(int) Entry]		= baState[(int)Entry];
			}

			// Return our copy
			return baNewState;
		
		}// End Function "CopyKeyboardState"

		// ConvertWinMousePointToOurMousePoint
		// Our Windows Cursor Point to our Client Space......
		private Vector2 ConvertWinMousePointToOurMousePoint()
		{
			// The window maps the screen point into its client space itself, so frame, title bar
			// and menu sizes need not be known. Example: cursor at (500, 300) over a client area
			// whose top left corner is at (103, 73) on screen gives (397, 227).
			System.Drawing.Point oLocalPoint					= Form.PointToClient(Control.MousePosition);
			
			return new Vector2(oLocalPoint.X, oLocalPoint.Y);
		}
		
		// Event Callback Processing Section 
		// Callback Event Processing Calls
		// Detailed Notes: A "Callback" is simply processed when the popup function is
		// overridden in the derived class.....
		public virtual bool MouseWheelMove(long nDirection)
		{
			if (null != m_odDelegate_MouseWheelMove)
			{
				m_odDelegate_MouseWheelMove(nDirection);
			}

			// Always returns false; the delegate's return value is ignored.
			return false;
		}

		public virtual bool MouseMoved(	Vector2	vCurPos, 
										MouseState oMouseStateData,
										bool[] baButtons)
		{
			if (null != m_odDelegate_MouseMoved)
			{
				// The handler receives m_oMouseCursorLocation as the position.
				m_odDelegate_MouseMoved(m_oMouseCursorLocation, oMouseStateData, baButtons);
			}

			return false;
		}

		public virtual bool MouseUp(Vector2	vCurPos, 
									long nButton)
		{
			if (null != m_odDelegate_MouseUp)
			{
				m_odDelegate_MouseUp(vCurPos, nButton);
			}

			return false;
		}

		public virtual bool MouseDown(Vector2	vCurPos, 
										long	nButton)
		{
			if (null != m_odDelegate_MouseDown)
			{
				m_odDelegate_MouseDown(vCurPos, nButton);
			}

			return false;
		}

		private void ManditoryKeyboardKeyDownProcessing(Key oKey, bool[] oState)
		{
			// Each KeyDown of the lock key flips the flag. The start value is false, so if the
			// lock was already on at startup the flag reads the opposite of the real lock state.
			if (oKey == Key.Numlock)
			{
				// Toggle our number lock	
				m_bNumLockToggled = !m_bNumLockToggled;				
			}
			else if (oKey == Key.CapsLock)
			{
				m_bCapsLockToggled = !m_bCapsLockToggled;
			}
		}

		public virtual bool KeyboardKeyDown(Key	oKey, 
											bool[] oState)
		{
			if (null != m_odDelegate_KeyboardKeyDown)
			{
				m_odDelegate_KeyboardKeyDown(oKey, oState);
			}

			return false;
		}

		public virtual bool KeyboardKeyUp(Key	oKey, 
										  bool[] oState)
		{
			if (null != m_odDelegate_KeyboardKeyUp)
			{
				m_odDelegate_KeyboardKeyUp(oKey, oState);
			}

			return false;
		}

		// Error - Display an error message
		public virtual void Error(System.Exception oError)
		{
			// With no registered handler, errors go to DSMisc.ShowErrors instead.
			if (null != m_odDelegate_Error)
			{
				m_odDelegate_Error(oError);
			}
			else
			{
				DSMisc.ShowErrors(oError);
			}
		}

		// RegisterCallbacks
		public void RegisterDelegate_MouseUp(CallbackMouseUp odMouseUp)
		{
			// Delegates are combined with +=, so registering the same handler twice calls it
			// twice; no method here removes one.
			m_odDelegate_MouseUp += odMouseUp;
			return;
		}// End Function "RegisterDelegate_MouseUp"

		public void RegisterDelegate_MouseDown(CallbackMouseDown	odMouseDown)
		{
			m_odDelegate_MouseDown += odMouseDown;
			return;
		}// End Function "RegisterDelegate_MouseDown"

		public void RegisterDelegate_MouseWheelMove(CallbackMouseWheelMove odMouseWheelMove)
		{
			m_odDelegate_MouseWheelMove += odMouseWheelMove;
			return;
		}

		public void RegisterDelegate_MouseMoved(CallbackMouseMoved odMouseMoved)
		{
			m_odDelegate_MouseMoved += odMouseMoved;
			return;
		}

		public void RegisterDelegate_KeyboardKeyDown(CallbackKeyboardKeyDown odKeyboardKeyDown)
		{
			m_odDelegate_KeyboardKeyDown += odKeyboardKeyDown;
			return;
		}

		public void RegisterDelegate_KeyboardKeyUp(CallbackKeyboardKeyUp odKeyboardKeyUp)
		{
			m_odDelegate_KeyboardKeyUp += odKeyboardKeyUp;
		}

		public void RegisterDelegate_Error(CallbackError odError)
		{
			m_odDelegate_Error += odError;
		}// End Function "RegisterError"

		//****************************************************************
		// Property Accessors...
		//****************************************************************
		//	Determines if the mouse is aquired at a low level or not....
		public bool MouseInExclusiveMode
		{
			get
			{
				return m_bMouseInExclusiveMode;
			}
			set
			{
				// Only do reinitialization if we have a device...
				if (null == m_oMouseDevice)
				{
					m_bMouseInExclusiveMode			= value;
				}
				else
				{
					// The device is rebuilt only on an actual change. InitMouse creates a new
					// device, event and event thread and applies the new cooperative level.
					if (m_bMouseInExclusiveMode != value)
					{
						m_bMouseInExclusiveMode		= value;
						m_oMouseDevice.Unacquire();
						this.InitMouse();
					}
				}
			}
		}// End PropGet/Set "MouseInExclusiveMode"


		// Current Form
		public Control Form
		{
			get
			{
				return m_oForm;
			}
		}

		// Topmost Form
		public Form TopmostForm
		{
			get
			{
				// The result is cached after the first call. The walk goes up the parents until it
				// finds a Form, however many classes its own derives through; if the control has
				// no parent, the control itself is cast to Form.
				Control oScanner							= m_oForm;

				if (null == m_oTopmostForm)
				{
					if (null != m_oForm.Parent)
					{
						oScanner							= m_oForm.Parent;
						while (	!(oScanner is System.Windows.Forms.Form) )
						{
							oScanner						= oScanner.Parent;
						}
					}

					m_oTopmostForm						= (Form)oScanner;
				}
	
				return m_oTopmostForm;
			}
		}

		// Mouse Cursor Positions
		public Vector2 MouseCursor
		{
			get
			{
				return m_oMouseCursorLocation;
			}
			set
			{
				m_oMouseCursorLocation				= value;
			}
		}

		public bool[] MouseButtonState
		{
			get
			{
				return this.GetMouseButtonState();
			}
		}// End Function "MouseButtonState"

		public bool DebugMode
		{
			get
			{
				return m_bDebugMode;
			}
			set
			{
				if ((false == m_bDebugMode) && (true == value))
				{
					// Check the debug file and make an output string if needed!
					if (0 == m_sDebugPath.Length)
					{
						m_sDebugPath					=	DSMisc.GetDevelopmentAppPath() + @"DSInputWrapper_DebugFile_" + 
							DateTime.Now.ToString("yyyy-MM-dd hh") + "h" +
							DateTime.Now.ToString("mm") + "m" + 
							DateTime.Now.ToString("ss") + "s" + 
							".OUT";
						DSMisc.WriteToDebugFile(m_sDebugPath,
							value,
							false,
							0,
							"\r\n\r\nStarting Debug Log File For DSInputWrapper\r\n--------------------------------------------");
					}// End If ">"

				}// End If "no Last Debug State - Must Begin Debug File if Applicable"
				else if ((true == m_bDebugMode) && (false == value))
				{
					// Just exiting....
					m_sDebugPath				=	"";
				}// End Else If "Ending debug Mode"

				m_bDebugMode			= value;
			}
		}

		// Debug File Path
		public string DebugPath
		{
			get
			{
				return m_sDebugPath;
			}
			set
			{
				// Store -
				m_sDebugPath			=	value;

				// Start or Create as needed....
				if (true == m_bDebugMode)
				{
					DebugMode				= false;
					m_sDebugPath			=	value;
					DebugMode				= true;
				}
			}
		}

		// Mouse Aquisition Status
		public bool MouseAquired
		{
			get
			{
				bool bReturn				=	false;

				// Here we just test our ability to read from the mouse,
				// we don't actually dig into the results....
				try
				{
					// Reading the state throws when the mouse is not acquired or no device exists,
					// and both cases report false.
					MouseState oState		=	m_oMouseDevice.CurrentMouseState;
					bReturn					=	true;
				}
				catch
				{
					bReturn					=	false;
				}

				return bReturn;
			}
		}

		// Use Absolute Mouse Coordinates
		public bool UseAbsoluteMouseCoordinates
		{
			get
			{
				return m_bUseCLRMouseImput;
			}
			set
			{
				// When true, MouseEvent takes the position from the Windows cursor each event
				// instead of adding up relative deltas.
				m_bUseCLRMouseImput			=	value;
			}
		}

		public bool CapsLockToggled
		{
			get
			{
				return m_bCapsLockToggled;
			}
		}

		public bool NumLockToggled
		{
			get
			{
				return m_bNumLockToggled;
			}
		}

		#region Current Mouse Button State
		public bool[] CurrentMouseButtonState
		{
			get
			{
				// This returns the stored array itself, not a copy, and it is null until the first
				// mouse event inside the viewport; MouseButtonState returns a three-element copy
				// instead.
				return m_baLastMouseButtonState;
			}
		}
		#endregion
	}
}
