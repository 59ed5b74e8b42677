/*
 * Runs a Direct3D game loop on a Windows Forms control. Each pass is timed with the performance
 * counter and can be capped in frame rate; unless the window is minimized it draws 2D sprites, the
 * forms, an optional sky box and the 3D content, then it advances input, network, particles and
 * forms. Construction wires up sound, input, forms, particles and the network error callback, and
 * loads embedded graphics as textures. Run then raises the one-time and device-state events and
 * loops until the top form is gone. Timing fields are shared by Run, OnRender and the statistics
 * properties, and a resize resets the device and raises SetDeviceStates again.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;

namespace IxtaLia
{
    /// <summary>
    /// Builds on DSGraphicsWrapper, whose device, form, sprite engine and polygon counter it uses,
    /// and adds the loop, timing, events and engine subsystems.
    /// </summary>
    public class DSGameEngine : DSGraphicsWrapper
    {
        private const string m_cPARTICLESYSTEM_STATEBLOCKKEY = "Particle System State Block Key";
        private const string m_cMOUSECURSOR_VERTEXBUFFERKEY = "SYS_MouseCursor_VertexBuffer";
        /// <summary>
        /// Textures whose key begins with this prefix are loaded with Black passed as an extra
        /// colour argument; other embedded graphics are loaded without it.
        /// </summary>
        public const string m_cMOUSECURSORNAME = "System_MouseCursor_";

        #region Frame Statistics Variables

        /// <summary>
        /// Appended as it is to the end of FrameStats, so a caller who wants it on its own line
        /// must start it with a newline.
        /// </summary>
        private string m_sUserFrameStats;
        private double m_nSecondsSpentRendering;
        private double m_nSecondsSpentMoving;
        /// <summary>
        /// Frames presented divided by the seconds in the last window of at least one second,
        /// recomputed only when that window closes.
        /// </summary>
        private double m_dFPS;
        /// <summary>
        /// Counted up only in OnRender after Present, so passes skipped while minimized add no
        /// frames.
        /// </summary>
        private long m_nFramesSinceLastFPSCalc;
        /// <summary>
        /// Seconds since the first loop pass, sleeps included; it only grows.
        /// </summary>
        private double m_dAppTime;
        /// <summary>
        /// Seconds measured for the current pass, limiter sleep included; Run sets it back to zero
        /// once render and move have used it.
        /// </summary>
        private double m_dElapsedTime;
        private double m_dElapsedTimeSinceLastFPSCalc;
        private double m_dLastFrameTime;
        private long m_nLastCounterQuery;
        private long m_nTicksPerSecond;
        private long m_nPolygonsRenderedLastFPSCalc;
        private long m_nPolygonsRenderedForCurrentFPSCalc;
        /// <summary>
        /// Value of PolygonsRendered at the previous pass, subtracted from the current value to get
        /// the per-frame count.
        /// </summary>
        private long m_nPolygonsRenderedSinceLastFrame;
        private long m_nPolygonsRenderedPerFrame;
        /// <summary>
        /// Zero turns the frame limiter off; any other value is the largest frame rate Run lets
        /// through.
        /// </summary>
        private double m_nMaxFPS;

        #endregion Frame Statistics Variables

        /// <summary>
        /// Holds the state blocks made by CaptureStateBlock under the caller's keys; OnResize
        /// disposes them all and replaces the list.
        /// </summary>
        private DSSortedList m_oLoadedStateBlocks;
        private DSParticleSystem m_oParticleSystem;
        private DSForms m_oForms;
        private bool m_bPaused;
        private bool m_bShowSkyBox;
        private DSMesh m_oSkyBox;
        private DSSoundWrapper m_oSound;
        private DSGameEngineInput m_oInput;
        private LoadedTexture m_oMouseCursor_Texture;
        private Microsoft.DirectX.Vector2 m_cMOUSECURSORSIZE = new Microsoft.DirectX.Vector2(28f, 32f);
        private DSNetworkBuffered m_oNetwork;
        /// <summary>
        /// Written by NetworkError from the network callback and taken and cleared by
        /// CheckForNetworkErrors on the loop thread.
        /// </summary>
        private Exception m_oDirectPlayError;
        private Microsoft.DirectX.Vector3 m_vWorldTransformView_From;
        private Microsoft.DirectX.Vector3 m_vWorldTransformView_At;
        private RenderMode m_oRenderMode;
        private System.Drawing.Color m_oBackgroundClearColor;
        private bool m_bDebugMode;
        private string m_sDebugPath = "";

        #region Event Handlers

        public event EventHandler OneTimeSceneInitialization;
        public event EventHandler SetDeviceStates;
        public event EventHandler FrameMove;
        public event EventHandler Render2DBeforeForms;
        public event EventHandler Render2DAfterForms;
        public event EventHandler Render3D;
        public event EventHandler Dispose;

        #endregion Event Handlers

        /// <summary>
        /// Creates the input, network and state block holders that Constructor and Run use,
        /// then sets the engine up on the given control.
        /// </summary>
        public DSGameEngine(System.Windows.Forms.Control oForm, RenderMode oMode, bool bDebugMode)
        {
            m_oInput = new DSGameEngineInput();
            m_oNetwork = new DSNetworkBuffered();
            m_oLoadedStateBlocks = new DSSortedList();

            // The three objects above exist before Constructor runs, because Constructor and the
            // DebugMode setter it calls use the input object straight away.
            Constructor(oForm, oMode, bDebugMode);
        }

        /// <summary>
        /// The order matters: the device must exist (Initialize) before the resource manager, the
        /// textures and the particle system are given it, and the input must be initialized before
        /// the forms are built on it and linked back to it.
        /// </summary>
        private void Constructor(System.Windows.Forms.Control oForm, RenderMode oMode, bool bDebugMode)
        {
            DebugMode = bDebugMode;
            m_oRenderMode = oMode;

            // Ticks per second of the performance counter; every counter difference in Run is
            // divided by it to get seconds.
            m_nTicksPerSecond = DSMisc.GetQueryPerformanceFrequency();
            DSMisc.GetQueryPerformanceCounter();

            Initialize(oForm);

            m_oSound = new DSSoundWrapper(oForm);

            DSResourceManager.GetGlobalInstance().OnCreateDevice(Direct3DDevice);

            LoadEmbededResourcesFromProject();
            m_oInput.Initialize(Form);

            m_oForms = new DSForms(m_oInput, this);
            m_oInput.Forms = m_oForms;

            m_oParticleSystem = new DSParticleSystem(Direct3DDevice);

            m_oNetwork.RegisterDelegate_Error(new DSNetworkWrapper.CallbackError(NetworkError));

            Form.Resize += new EventHandler(OnResize);

            // The message hook and the hardware cursor are set up only when the control's direct
            // base type is DSWinForm; any other control gets neither.
            if (oForm.GetType().BaseType == typeof(DSWinForm))
            {
                ((DSWinForm)oForm).MessageReceived += new EventHandler(OnWndProcMsg);

                SetupTheMouse();
            }
        }

        /// <summary>
        /// Loads every manifest resource under the "IxtaLia.Graphics." prefix as a texture. The key
        /// is "System_" plus the rest of the name with its last four characters removed, so
        /// "IxtaLia.Graphics.Arrow.png" becomes "System_Arrow".
        /// </summary>
        private void LoadEmbededResourcesFromProject()
        {
            Assembly oAssembly = null;
            string[] sResources;
            string sKeyName;
            string sStartName = "IxtaLia.Graphics.";

            oAssembly = Assembly.GetExecutingAssembly();
            sResources = oAssembly.GetManifestResourceNames();

            foreach (string sResourceName in sResources)
            {
                // Compares the start of each name by exact, case-sensitive match; names shorter
                // than the prefix are skipped before Substring is called.
                if (sResourceName.Length >= sStartName.Length && sResourceName.Substring(0, sStartName.Length).Equals(sStartName))
                {

                    sKeyName = sResourceName.Substring(sStartName.Length);
                    sKeyName = "System_" + sKeyName.Substring(0, sKeyName.Length - 4);

                    if (DSMisc.Left(sKeyName, m_cMOUSECURSORNAME.Length).Equals(m_cMOUSECURSORNAME))
                    {
                        DSResourceManager.GetGlobalInstance().LoadTexture(sKeyName, sResourceName, System.Drawing.Color.Black, true);
                    }
                    else
                    {
                        DSResourceManager.GetGlobalInstance().LoadTexture(sKeyName, sResourceName, true);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks until the top form is closed. Each pass measures time, applies the frame limiter,
        /// updates the statistics, rethrows any stored network error, renders, then moves. After
        /// the loop the input and network are disposed and Dispose is raised.
        /// </summary>
        public void Run()
        {
            double dDelayForSpeedLimit = 0d;
            double dTempTimeHolder = 0d;
            long nLimiterCounter = 0;
            long nRenderCounter = 0;
            long nRenderStart = 0;
            long nRenderEnd = 0;
            long nMoveEnd = 0;

            // Handlers for these two events run before the form is shown, so scene setup and
            // device states are ready for the first frame.
            RaiseOneTimeSceneInitializationEvent();
            RaiseSetDeviceStatesEvent();

            TopmostForm.Show();

            while (TopmostForm != null && TopmostForm.Created == true)
            {
                m_nLastCounterQuery = nRenderCounter;
                nRenderCounter = DSMisc.GetQueryPerformanceCounter();

                // On the first pass there is no earlier reading, so the previous reading is set to
                // the current one and that pass measures zero seconds.
                if (m_nLastCounterQuery == 0)
                {
                    m_nLastCounterQuery = nRenderCounter;
                }

                dTempTimeHolder = (nRenderCounter - m_nLastCounterQuery) / (double)m_nTicksPerSecond;

                m_dElapsedTime += dTempTimeHolder;
                m_dElapsedTimeSinceLastFPSCalc += dTempTimeHolder;

                if (m_nLastCounterQuery != 0)
                    m_dAppTime += dTempTimeHolder;

                // With MaxFPS 60 the target is 1/60 = 0.01667 s; if the pass took 0.010 s the
                // delay is 6.67 ms, which the int cast makes a 6 ms sleep. With MaxFPS 0 the
                // division gives infinity, and the second test is what skips the limiter.
                if (m_dElapsedTime < (1.0d / m_nMaxFPS) && m_nMaxFPS != 0)
                {
                    DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 0, "Too Fast To Render, ElapsedTime:" + m_dElapsedTime.ToString());
        
                    dDelayForSpeedLimit = (((1.0d / m_nMaxFPS) - m_dElapsedTime) * 1000.0d);
                    System.Threading.Thread.Sleep((int)dDelayForSpeedLimit);

                    nLimiterCounter = DSMisc.GetQueryPerformanceCounter();
                    // The time actually slept is measured against the counter, not taken from the
                    // requested delay, and is added to all three clocks. The next pass measures from
                    // after the sleep, so the sleep is not counted twice.
                    dTempTimeHolder = (nLimiterCounter - nRenderCounter) / (double)m_nTicksPerSecond;
                    nRenderCounter = nLimiterCounter;

                    m_dElapsedTime += dTempTimeHolder;
                    m_dElapsedTimeSinceLastFPSCalc += dTempTimeHolder;
                    m_dAppTime += dTempTimeHolder;
                }

                m_dLastFrameTime = m_dAppTime;
                // PolygonsRendered is used as a running total: readings of 12000 and then 12500
                // give 500 polygons for the frame.
                m_nPolygonsRenderedPerFrame = PolygonsRendered - m_nPolygonsRenderedSinceLastFrame;
                m_nPolygonsRenderedSinceLastFrame = PolygonsRendered;

                // Once a second or more has built up, FPS is frames over the real window length:
                // 72 frames in 1.2 s gives 60. The polygon total for the same window is stored
                // without dividing by its length.
                if (m_dElapsedTimeSinceLastFPSCalc >= 1)
                {
                    m_nPolygonsRenderedForCurrentFPSCalc = PolygonsRendered - m_nPolygonsRenderedLastFPSCalc;
                    m_nPolygonsRenderedLastFPSCalc = PolygonsRendered;

                    m_dFPS = (double)m_nFramesSinceLastFPSCalc / m_dElapsedTimeSinceLastFPSCalc;
                    m_dElapsedTimeSinceLastFPSCalc = 0;
                    m_nFramesSinceLastFPSCalc = 0;
                }

                // Runs on the loop thread, so a network error stored by the callback leaves Run as
                // an exception before this pass renders.
                CheckForNetworkErrors();

                nRenderStart = DSMisc.GetQueryPerformanceCounter();

                // Nothing is drawn while minimized, but frame move still runs with the measured
                // time, so the game keeps advancing.
                if (TopmostForm.WindowState != System.Windows.Forms.FormWindowState.Minimized)
                    OnRender();

                nRenderEnd = DSMisc.GetQueryPerformanceCounter();

                // The engine's own frame move (input, network, particles, forms) runs before the
                // FrameMove handlers, and both get the same times.
                OnFrameMove(m_dElapsedTime, m_dAppTime);
                RaiseFrameMoveEvent(m_dElapsedTime, m_dAppTime);

                nMoveEnd = DSMisc.GetQueryPerformanceCounter();

                // Reset after move has used it; any sleep below is counted in the next pass,
                // because that pass measures from the counter reading taken at this pass's start.
                m_dElapsedTime = 0;

                // Sleeping here keeps the loop from spinning: 100 ms while minimized, 10 ms while
                // the engine lacks focus or another form is active.
                if (TopmostForm.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                {
                    System.Threading.Thread.Sleep(100);
                }
                else if (HasFocus == false || System.Windows.Forms.Form.ActiveForm != TopmostForm)
                {
                    System.Threading.Thread.Sleep(10);
                }

                // Pumps the window messages; input, resize and the close that ends the loop are
                // all handled only through this call.
                System.Windows.Forms.Application.DoEvents();

                // Render time covers only OnRender; move time covers the engine frame move plus
                // the FrameMove handlers.
                m_nSecondsSpentRendering = (nRenderEnd - nRenderStart) / (double)m_nTicksPerSecond;
                m_nSecondsSpentMoving = (nMoveEnd - nRenderEnd) / (double)m_nTicksPerSecond;
            }

            m_oInput.Dispose();
            m_oNetwork.Dispose();

            RaiseDisposeEvent();
        }

        /// <summary>
        /// Order inside the scene: 2D handler, forms and 2D handler inside one alpha-blended sprite
        /// batch, then the sky box, then the 3D handler. Because the sprites end before any 3D is
        /// drawn, later 3D drawing can cover them.
        /// </summary>
        private void OnRender()
        {
            Microsoft.DirectX.Matrix oWorldTransform;
            Microsoft.DirectX.Matrix oUserProjection;
            Microsoft.DirectX.Vector3 vSkyBoxFrom;
            float dAspect = 0.0f;

            DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 0, "Starting Render3DEnvironment( Time:" + m_dAppTime.ToString() + " Elapsed:" + m_dElapsedTime.ToString() + " )");

            if ((Direct3DDevice != null) && (TopmostForm.WindowState != System.Windows.Forms.FormWindowState.Minimized) || Form.Visible)
            {
                // If there is a VB_Form passed to this engine,
                // then redraw only the part of the app window that falls inside the VB_Form.
                // The Application Window will likely be larger than the VB_Form.
                if (Direct3DDevice.Viewport.X != 0 || Direct3DDevice.Viewport.Y != 0 || Direct3DDevice.Viewport.Width != Form.ClientSize.Width || Direct3DDevice.Viewport.Height != Form.ClientSize.Height)
                {
                    Microsoft.DirectX.Direct3D.Viewport oViewPort = Direct3DDevice.Viewport;
                    oViewPort.X = 0;
                    oViewPort.Y = 0;
                    oViewPort.MinZ = 0;
                    oViewPort.MaxZ = 1;
                    oViewPort.Width = Form.ClientSize.Width;
                    oViewPort.Height = Form.ClientSize.Height;

                    Direct3DDevice.Viewport = oViewPort;
                }

                // Clears colour to BackgroundClearColor and depth to 1.0 (the far plane) before
                // any drawing, so each frame starts empty.
                Direct3DDevice.Clear(Microsoft.DirectX.Direct3D.ClearFlags.Target | Microsoft.DirectX.Direct3D.ClearFlags.ZBuffer, m_oBackgroundClearColor, 1.0f, 0);

                Direct3DDevice.BeginScene();

                // Everything drawn by the two 2D handlers and the forms must go through
                // SpriteEngine between this Begin and the End below.
                SpriteEngine.Begin(Microsoft.DirectX.Direct3D.SpriteFlags.AlphaBlend);

                RaiseRender2DBeforeFormsEvent(m_dElapsedTime, m_dAppTime);

                m_oForms.Render();

                RaiseRender2DAfterFormsEvent(m_dElapsedTime, m_dAppTime);

                SpriteEngine.End();

                if (m_bShowSkyBox)
                {
                    // The sky box uses its own 45° projection with near 1 and far 100. An 800x600
                    // back buffer gives an aspect of 1.333. The user's projection is put back after
                    // it, for the 3D handlers.
                    oUserProjection = Direct3DDevice.Transform.Projection;
                    dAspect = (float)(Direct3DDevice.PresentationParameters.BackBufferWidth) / Direct3DDevice.PresentationParameters.BackBufferHeight;
                    Direct3DDevice.Transform.Projection = Microsoft.DirectX.Matrix.PerspectiveFovLH((float)(Math.PI / 4.0d), dAspect, 1.0f, 100.0f);

                    // The box is moved to the camera position read back from the current view
                    // matrix, so it stays centred on the viewer however the camera travels.
                    vSkyBoxFrom = DSMath.FromVectorFromALHViewMatrix(Direct3DDevice.Transform.View);
                    oWorldTransform = Microsoft.DirectX.Matrix.Translation(vSkyBoxFrom.X, vSkyBoxFrom.Y, vSkyBoxFrom.Z);

                    m_oSkyBox.Render(oWorldTransform);
                    Direct3DDevice.Transform.Projection = oUserProjection;
                }

                RaiseRender3DEvent(m_dElapsedTime, m_dAppTime);

                Direct3DDevice.EndScene();

                // Update the screen with what we rendered.
                Direct3DDevice.Present();

                DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 0, "Starting Direct3DDevice.Present");
                // Counted only when a frame is presented, which is what the FPS value in Run
                // divides by.
                m_nFramesSinceLastFPSCalc++;
            }
        }

        /// <summary>
        /// Called for every Resize of the form. The state blocks belong to the old device state and
        /// are disposed before the Reset. Device resources are restored after it, and
        /// SetDeviceStates is raised last so handlers set their states on the reset device.
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {
            Microsoft.DirectX.Direct3D.StateBlock oItem = null;
            int nIndex;

            for (nIndex = 0; nIndex < m_oLoadedStateBlocks.Count; ++nIndex)
            {
                oItem = (Microsoft.DirectX.Direct3D.StateBlock)(m_oLoadedStateBlocks.GetByIndex(nIndex));
                oItem.Dispose();
                oItem = null;
            }

            // A fresh list means ApplyStateBlock throws for any key until it is captured again
            // after the resize.
            m_oLoadedStateBlocks = new DSSortedList();

            // Resets with the device's current presentation parameters, so the back buffer
            // settings carry over.
            Direct3DDevice.Reset(new Microsoft.DirectX.Direct3D.PresentParameters[] { Direct3DDevice.PresentationParameters });

            DSResourceManager.GetGlobalInstance().OnRestore3DDeviceObjects();

            RaiseSetDeviceStatesEvent();
        }

        /// <summary>
        /// The form texture for the current mouse position comes first; an empty key counts as
        /// none. If there is none, the texture set through MouseTextureKey is used, and if neither
        /// exists the cursor is left unchanged. The chosen texture's stream becomes a surface that
        /// is set as the cursor with its hot spot at 0,0, then released.
        /// </summary>
        private void SetupTheMouse()
        {
            string sMouseCursorKey = "";
            string sLoadedKey = "";
            Microsoft.DirectX.Direct3D.Surface oSurface = null;
            LoadedTexture oTexture = null;

            sMouseCursorKey = m_oForms.GetCurrentCursorTextureKey(DirectInput.MouseCursor);

            if (sMouseCursorKey != null && sMouseCursorKey.Length == 0)
            {
                sMouseCursorKey = null;
            }

            if (sMouseCursorKey != null)
            {
                sLoadedKey = sMouseCursorKey;
            }
            else if (m_oMouseCursor_Texture != null)
            {
                sLoadedKey = m_oMouseCursor_Texture.sFileName;
            }
            else
            {
                sLoadedKey = "";
            }

            if (sLoadedKey.Length > 0)
            {
                oTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sLoadedKey);

                oSurface = Microsoft.DirectX.Direct3D.Surface.FromStream(Direct3DDevice, oTexture.oStream, Microsoft.DirectX.Direct3D.Pool.Default);

                Direct3DDevice.SetCursorProperties(0, 0, oSurface);
                Direct3DDevice.ShowCursor(true);

                oSurface.ReleaseGraphics();
                oSurface.Dispose();
            }
        }

        /// <summary>
        /// Hooked only for DSWinForm controls; shows the device cursor again on each mouse-move or
        /// set-cursor message.
        /// </summary>
        public void OnWndProcMsg(object sender, EventArgs e)
        {
            DSMessageArgs oMsg = (DSMessageArgs)e;

            if (oMsg.Msg == DSNativeMethods.WindowMessage.MouseMove || oMsg.Msg == DSNativeMethods.WindowMessage.SetCursor)
            {
                Direct3DDevice.ShowCursor(true);
            }
        }

        private void OnFrameMove(double dElapsedTime, double dAppTime)
        {
            DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "Starting FrameMove( Time:" + dAppTime.ToString() + " Elapsed:" + dElapsedTime.ToString() + " )");
            DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Starting m_oInput.ProccessBufferedEvents");

            // Buffered input and network events are handled first each pass, so the particles, the
            // forms and the FrameMove handlers see this pass's input.
            m_oInput.ProccessBufferedEvents();
            m_oNetwork.ProccessBufferedEvents();

            // Particles stop advancing while the engine lacks focus or is paused, but the forms
            // still get frame move.
            if (HasFocus && !Paused)
            {
                DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Starting m_oParticleSystem.Advance");
                m_oParticleSystem.Advance(dElapsedTime);
            }

            DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Starting m_odDelegate_FrameMove");
            m_oForms.FrameMove(dElapsedTime, dAppTime);
            DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 1, "Stopping FrameMove");
        }

        /// <summary>
        /// Reuses the block already stored under the key, or creates one covering all device state
        /// and stores it; either way the current device state is captured now, replacing what the
        /// key held before.
        /// </summary>
        public Microsoft.DirectX.Direct3D.StateBlock CaptureStateBlock(string sKey)
        {
            Microsoft.DirectX.Direct3D.StateBlock oReturn = null;

            oReturn = (Microsoft.DirectX.Direct3D.StateBlock)(m_oLoadedStateBlocks.GetByKey(sKey));

            if (oReturn == null)
            {
                oReturn = new Microsoft.DirectX.Direct3D.StateBlock(Direct3DDevice, Microsoft.DirectX.Direct3D.StateBlockType.All);
                m_oLoadedStateBlocks.Add(sKey, oReturn);
            }

            oReturn.Capture();

            return oReturn;
        }

        /// <summary>
        /// Applies the block last captured under the key. It throws if the key was never captured,
        /// or was captured before a resize cleared the list.
        /// </summary>
        public void ApplyStateBlock(string sKey)
        {
            Microsoft.DirectX.Direct3D.StateBlock oStateBlock = null;

            oStateBlock = (Microsoft.DirectX.Direct3D.StateBlock)(m_oLoadedStateBlocks.GetByKey(sKey));

            if (oStateBlock == null)
            {
                throw new Exception("StateBlock with key of <" + sKey + "> not found.");
            }

            oStateBlock.Apply();
        }

        /// <summary>
        /// Called from the network wrapper's error callback; merges the new error with any still
        /// waiting, so none is lost before the loop collects it.
        /// </summary>
        private void NetworkError(Exception oError)
        {
            m_oDirectPlayError = DSMisc.MergeErrors(oError, m_oDirectPlayError);
        }

        /// <summary>
        /// Takes the waiting error and clears the field inside a lock, then throws it wrapped in a
        /// new exception, so each error is thrown once.
        /// </summary>
        private void CheckForNetworkErrors()
        {
            Exception oTransferError = null;

            if ((m_oDirectPlayError != null))
            {
                lock (m_oDirectPlayError)
                {
                    oTransferError = m_oDirectPlayError;
                    m_oDirectPlayError = null;
                }

                if ((oTransferError != null))
                    throw new Exception("DirectPlay Threw an error", oTransferError);
            }
        }

        /// <summary>
        /// Builds a left-handed look-at view and stores From and At for CameraFrom and CameraAt;
        /// the up vector is not kept.
        /// </summary>
        public void Set3DCameraTransformView(Microsoft.DirectX.Vector3 vFrom, Microsoft.DirectX.Vector3 vAt, Microsoft.DirectX.Vector3 vUp)
        {
            Microsoft.DirectX.Matrix oCameraView = Microsoft.DirectX.Matrix.LookAtLH(vFrom, vAt, vUp);

            m_vWorldTransformView_From = vFrom;
            m_vWorldTransformView_At = vAt;

            Direct3DDevice.Transform.View = oCameraView;
        }

        /// <summary>
        /// Turns on sky box drawing in OnRender; throws if the resource manager has no mesh under
        /// the key.
        /// </summary>
        public void SetSkyBox(string sMeshKey)
        {
            m_bShowSkyBox = true;
            m_oSkyBox = DSResourceManager.GetGlobalInstance().GetMesh(sMeshKey);

            if (m_oSkyBox == null)
            {
                throw new Exception("Unable to find DSMesh <" + sMeshKey + "> in internal DSMesh collection.");
            }
        }

        /// <summary>
        /// Turns a point size into a negative logical height, size times vertical DPI over 72: 12
        /// points at 96 DPI gives -16, and 10 points gives -960/72, which integer division makes
        /// -13.
        /// </summary>
        public int GetFontSize(int nFontSize)
        {
            int nReturn = 0;
            int iLogPels = 0;
            System.Drawing.Graphics oGraph = null;

            oGraph = Form.CreateGraphics();
            iLogPels = (int)oGraph.DpiY;

            nReturn = (-nFontSize * iLogPels) / 72;

            return nReturn;
        }

        #region Events

        /// <summary>
        /// Each Raise method below calls its handlers only if one is attached; the timed ones build
        /// DSGameEngineArgs with the elapsed and app times only in that case.
        /// </summary>
        protected void RaiseOneTimeSceneInitializationEvent()
        {
            EventArgs e = new EventArgs();

            if ((OneTimeSceneInitialization != null))
            {
                OneTimeSceneInitialization(this, e);
            }
        }

        protected void RaiseSetDeviceStatesEvent()
        {
            EventArgs e = new EventArgs();

            if ((SetDeviceStates != null))
            {
                SetDeviceStates(this, e);
            }
        }

        protected void RaiseFrameMoveEvent(double dElapsedTime, double dAppTime)
        {
            DSGameEngineArgs e = null;

            if ((FrameMove != null))
            {
                e = new DSGameEngineArgs(dElapsedTime, dAppTime);
                FrameMove(this, e);
            }
        }

        protected void RaiseRender2DBeforeFormsEvent(double dElapsedTime, double dAppTime)
        {
            DSGameEngineArgs e = null;

            if ((Render2DBeforeForms != null))
            {
                e = new DSGameEngineArgs(dElapsedTime, dAppTime);
                Render2DBeforeForms(this, e);
            }
        }

        protected void RaiseRender2DAfterFormsEvent(double dElapsedTime, double dAppTime)
        {
            DSGameEngineArgs e = null;

            if ((Render2DAfterForms != null))
            {
                e = new DSGameEngineArgs(dElapsedTime, dAppTime);
                Render2DAfterForms(this, e);
            }
        }

        protected void RaiseRender3DEvent(double dElapsedTime, double dAppTime)
        {
            DSGameEngineArgs e = null;

            if ((Render3D != null))
            {
                e = new DSGameEngineArgs(dElapsedTime, dAppTime);
                Render3D(this, e);
            }
        }

        protected void RaiseDisposeEvent()
        {
            EventArgs e = new EventArgs();

            if ((Dispose != null))
            {
                Dispose(this, e);
            }
        }

        #endregion Events

        public DSParticleSystem ParticleSystem
        {
            get
            {
                return m_oParticleSystem;
            }
        }

        public bool MouseInExclusiveMode
        {
            get
            {
                return m_oInput.MouseInExclusiveMode;
            }
            // Absolute mouse coordinates are used exactly when the mouse is not exclusive, so
            // setting one flag always sets the other.
            set
            {
                m_oInput.MouseInExclusiveMode = value;
                m_oInput.UseAbsoluteMouseCoordinates = !(m_oInput.MouseInExclusiveMode);
            }
        }

        public Microsoft.DirectX.Vector3 CameraFrom
        {
            get
            {
                return m_vWorldTransformView_From;
            }
        }

        public Microsoft.DirectX.Vector3 CameraAt
        {
            get
            {
                return m_vWorldTransformView_At;
            }
        }

        public DSForms Forms
        {
            get
            {
                return m_oForms;
            }
        }

        public Microsoft.DirectX.Vector2 MouseCursor
        {
            get
            {
                return m_oInput.MouseCursor;
            }
            set
            {
                m_oInput.MouseCursor = value;
            }
        }

        public bool[] MouseButtonState
        {
            get
            {
                return m_oInput.MouseButtonState;
            }
        }

        public DSGameEngineInput DirectInput
        {
            get
            {
                return m_oInput;
            }
        }

        /// <summary>
        /// Replacing the instance does not register NetworkError on the new one; only the instance
        /// made in the constructor reports into CheckForNetworkErrors.
        /// </summary>
        public DSNetworkBuffered DirectPlay
        {
            get
            {
                return m_oNetwork;
            }
            set
            {
                m_oNetwork = value;
            }
        }

        public RenderMode RenderMode
        {
            get
            {
                return m_oRenderMode;
            }
            set
            {
                m_oRenderMode = value;
            }
        }

        public System.Drawing.Color BackgroundClearColor
        {
            get
            {
                return m_oBackgroundClearColor;
            }
            set
            {
                m_oBackgroundClearColor = value;
            }
        }

        public bool DebugMode
        {
            get
            {
                return m_bDebugMode;
            }
            // Turning on with no path builds a file name under the development app path of the
            // form DSGameEngine_DebugFile_, then date, hour (12-hour, since the format uses hh),
            // h, minutes, m, seconds, s, .OUT, and writes a header. Turning off clears the path,
            // so the next turn-on makes a new file.
            set
            {
                if (m_bDebugMode == false && value == true)
                {
                    if (m_sDebugPath.Length == 0)
                    {
                        m_sDebugPath = DSMisc.GetDevelopmentAppPath() + "DSGameEngine_DebugFile_"
                                           + DateTime.Now.ToString("yyyy-MM-dd hh") + "h"
                                           + DateTime.Now.ToString("mm") + "m" + DateTime.Now.ToString("ss") + "s.OUT";

                        DSMisc.WriteToDebugFile(m_sDebugPath, value, false, 0, "\r\n\r\nStarting Debug Log File For BribeBexEngine\r\n--------------------------------------------");
                    }
                }
                else if (m_bDebugMode == true && value == false)
                {
                    m_sDebugPath = "";
                }

                m_bDebugMode = value;

                // The null checks are needed because Constructor sets DebugMode before the
                // particle system exists; the particle system gets the setting only from a later
                // set.
                if (m_oParticleSystem != null)
                {
                    m_oParticleSystem.DebugPath = m_sDebugPath;
                    m_oParticleSystem.DebugMode = value;
                }

                if (m_oInput != null)
                {
                    m_oInput.DebugPath = m_sDebugPath;
                    m_oInput.DebugMode = value;
                }
            }
        }

        public string DebugPath
        {
            get
            {
                return m_sDebugPath;
            }
            set
            {
                m_sDebugPath = value;

                // Toggling off and on re-runs the setter so the new path reaches the subsystems.
                // Turning it off clears m_sDebugPath, so the value is set again before turning it
                // back on.
                if (m_bDebugMode == true)
                {
                    DebugMode = false;
                    m_sDebugPath = value;
                    DebugMode = true;
                }
            }
        }

        public double MaxFPS
        {
            get
            {
                return m_nMaxFPS;
            }
            set
            {
                m_nMaxFPS = value;
            }
        }

        /// <summary>
        /// The getter returns the file name of the stored texture; the setter looks the key up in
        /// the resource manager and sets the cursor again through SetupTheMouse.
        /// </summary>
        public string MouseTextureKey
        {
            get
            {
                return m_oMouseCursor_Texture.sFileName;
            }
            set
            {
                m_oMouseCursor_Texture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(value);
                SetupTheMouse();
            }
        }

        public bool Paused
        {
            get
            {
                return m_bPaused;
            }
            set
            {
                m_bPaused = value;
            }
        }

        /// <summary>
        /// Shows FPS, back buffer size, polygons per frame, and render and move times in seconds
        /// with four decimals, one per line, followed by UserFrameStats.
        /// </summary>
        public string FrameStats
        {
            get
            {
                string sReturn = "FPS: " + m_dFPS.ToString("f2")
                                 + "\nResolution: " + this.BackBufferSize
                                 + "\nPolygons per Frame: " + m_nPolygonsRenderedPerFrame.ToString()
                                 + "\nRender Time: " + m_nSecondsSpentRendering.ToString("f4") + "s"
                                 + "\nMove Time: " + m_nSecondsSpentMoving.ToString("f4") + "s"
                                 + m_sUserFrameStats;

                return sReturn;
            }
        }

        public string UserFrameStats
        {
            get
            {
                return m_sUserFrameStats;
            }
            set
            {
                m_sUserFrameStats = value;
            }
        }

        public double AppTime
        {
            get
            {
                return m_dAppTime;
            }
        }

        public double ElapsedTime
        {
            get
            {
                // Read outside the frame move handlers this is usually zero, because Run resets it
                // at the end of each pass; the handlers get the pass's value in their args.
                return m_dElapsedTime;
            }
        }

        public long PolygonsRenderedPerFrame
        {
            get
            {
                return m_nPolygonsRenderedPerFrame;
            }
        }

        /// <summary>
        /// This is the polygon count over the last window of at least one second, not divided by
        /// the window's length in seconds.
        /// </summary>
        public long PolygonsRenderedPerSecond
        {
            get
            {
                return m_nPolygonsRenderedForCurrentFPSCalc;
            }
        }

        public DSSoundWrapper DirectSound
        {
            get
            {
                return m_oSound;
            }
        }
    }
}
