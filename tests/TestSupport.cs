using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using IxtaLia;
using MetalMarines;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace Tests
{
    /// <summary>Shared by the tests that create a DSGameEngine: the program makes one engine per process, the tests several.</summary>
    public static class TestSupport
    {
        /// <summary>Drops the global resource manager, so the next engine loads its embedded textures afresh.</summary>
        public static void FreshResourceManager()
        {
            typeof(DSResourceManager).GetField("m_oSingletonInstanceOfMe", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>A loopback port that was free a moment ago.</summary>
        public static int FreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return nPort;
        }
    }

    /// <summary>
    /// Drives the game the way the program runs it: the engine's events on the application, and
    /// the mouse through DSForms.
    /// </summary>
    public abstract class GameDriver
    {
        protected MetalMarines.MetalMarines m_oApp;
        protected double m_nAppTime = 0;

        // A new run with its own INI file; each gets a fresh resource manager.
        protected static MetalMarines.MetalMarines NewApp(string sINIFileName)
        {
            MetalMarines.MetalMarines oApp = new MetalMarines.MetalMarines();

            TestSupport.FreshResourceManager();
            oApp.INIFileName = sINIFileName;
            oApp.CreateEngine();
            oApp.Show();
            Application.DoEvents();
            oApp.OnOneTimeSceneInitialization(oApp, EventArgs.Empty);
            return oApp;
        }

        protected DSForms Forms
        {
            get { return m_oApp.DSGameEngine.Forms; }
        }

        // One frame the way DSGameEngine.Run moves it: the forms, then the application.
        protected virtual void Frame(double nElapsedTime)
        {
            m_nAppTime += nElapsedTime;
            Forms.FrameMove(nElapsedTime, m_nAppTime);
            m_oApp.OnFrameMove(m_oApp, new DSGameEngineArgs(nElapsedTime, m_nAppTime));
        }

        // A key skips the splash; the game GOB loads and the main menu shows.
        protected void SkipTheSplash()
        {
            m_oApp.OnKeyboardKeyDown(Key.Space, new bool[256]);
            Frame(2);
            Frame(0.01);
            Frame(0.01);
        }

        protected void MouseTo(Point oPoint)
        {
            m_oApp.DSGameEngine.DirectInput.MouseCursor = new Vector2(oPoint.X, oPoint.Y);
            Forms.OnMouseMove(new Vector2(oPoint.X, oPoint.Y), new bool[8]);
        }

        protected void Click(Point oPoint, long nButton)
        {
            MouseTo(oPoint);
            Forms.OnMouseDown(new Vector2(oPoint.X, oPoint.Y), nButton);
            Forms.OnMouseUp(new Vector2(oPoint.X, oPoint.Y), nButton);
        }

        protected void Drag(Point oFrom, Point oTo)
        {
            MouseTo(oFrom);
            Forms.OnMouseDown(new Vector2(oFrom.X, oFrom.Y), 0);
            MouseTo(new Point((oFrom.X + oTo.X) / 2, (oFrom.Y + oTo.Y) / 2));
            MouseTo(oTo);
            Forms.OnMouseUp(new Vector2(oTo.X, oTo.Y), 0);
        }

        protected void ClickButton(string sForm, string sButton)
        {
            DSForm oForm = Forms.GetForm(sForm);
            DSBaseControl oButton = oForm.GetControl(sButton);

            Click(new Point(oForm.Location.X + oButton.Location.X + 5, oForm.Location.Y + oButton.Location.Y + 5), 0);
        }

        // The middle of a square on screen.
        protected static Point ScreenOf(MMIslandForm oForm, long nX, long nY)
        {
            Rectangle oRect = oForm.GetScrTerrainPosFromSquare(nX, nY);

            return new Point(oRect.X + oRect.Width / 2, oRect.Y + oRect.Height / 2);
        }

        // Shop cell (column, row), three to a row, in the order of the buildable rows.
        protected Point ShopCell(int nColumn, int nRow)
        {
            DSForm oShop = Forms.GetForm(Game.m_cFRM_PURCHASE);

            return new Point((int)(oShop.Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH + nColumn * Game.m_cSQRW_BLD + 20), (int)(oShop.Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH + nRow * Game.m_cSQRH_BLD + 20));
        }
    }
}
