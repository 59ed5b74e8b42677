/*
 * Shows short text alerts that appear near the bottom of the screen, drift upward and fade out.
 * AddMessage queues an Alert. Advance moves each alert and steps it from Rising to Fading and then
 * to removal. RenderAfterForms draws each alert with a dark outline, at an alpha taken from its
 * state and time. The constructor creates the bold font and registers it globally, and that must
 * happen before RenderAfterForms looks the font up by key.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using IxtaLia;
using System.Drawing;

namespace MetalMarines
{
/// <summary>
/// Summary description for AlertManager.
/// </summary>
public class AlertManager
{
    private const string            m_cALERTMESHKEY = "AlertManager - $ Font";
    private const string            m_cALERTFONTKEY = "Arial";
    /// <summary>
    /// These limits are compared with ElapsedTime, which Advance advances at twice real speed. In
    /// real time, the fade-in lasts 0.5 s, rising 7.5 s and fading 1 s.
    /// </summary>
    private const double            m_cRISINGFADEINTIMEINSECONDS = 1.0;
    private const double            m_cRISINGTIMEINSECONDS = 15;
    private const double            m_cFADETIMEINSECONDS = 2;

    private double                  m_nElapsedTime = 0;

    private ArrayList               m_oAlerts = new ArrayList();

    private DSGameEngine            m_oGameEngine = null;

    public AlertManager(DSGameEngine oGameEngine)
    {
        int                   nFontSize = 0;

        Microsoft.DirectX.Direct3D.Font                  oFont = null;

        m_oGameEngine = oGameEngine;

        nFontSize = m_oGameEngine.GetFontSize(10);

        oFont = new Microsoft.DirectX.Direct3D.Font(m_oGameEngine.Direct3DDevice , nFontSize , 0, FontWeight.Bold, 1, false, CharacterSet.Default, Precision.Default, FontQuality.Default, PitchAndFamily.DefaultPitch, m_cALERTFONTKEY);

        // The font is registered under the font-name constant, which RenderAfterForms uses to
        // fetch it again.
        DSResourceManager.GetGlobalInstance().AddFont(m_cALERTFONTKEY, oFont);
    }


    public void AddMessage(string sMessage)
    {
        Alert             oAlert = new Alert();

        // New alerts start at 80% of the screen height (for example, Y = 480 on a 600-pixel
        // screen) in the Rising state that Alert defaults to.
        oAlert.Y = m_oGameEngine.ScreenHeight * 0.8f;
        oAlert.Message = sMessage;
        oAlert.ElapsedTime = 0;

        m_oAlerts.Add(oAlert);
    }

    public void Advance(double nElapsedTime)
    {
        Alert         oAlert = null;
        long          nBpadding = 4;

        m_nElapsedTime += nElapsedTime * 2;

        for (int x = 0; x < m_oAlerts.Count; x++)
        {
            oAlert = (Alert)m_oAlerts[x];

            oAlert.ElapsedTime += nElapsedTime * 2;

            // Rising alerts only climb while Y is above 90 (0.05 * 1800), a fixed pixel height
            // that does not depend on screen size; fading alerts keep climbing. The speed is 18 *
            // 10 * 2 = 360 pixels per real second, so the example starting at 480 reaches 90 in
            // about 1.1 s.
            if (oAlert.State == enumAlertState.Fading || oAlert.Y > 0.05f * 1800)
            {
                oAlert.Y -= nElapsedTime * 18 * 10 * 2;
            }

            // Keeps each alert at least one font height plus 4 pixels below the alert before it,
            // so newer alerts queue up under older ones instead of overlapping them.
            if (x > 0)
            {
                if (oAlert.Y < ((Alert)m_oAlerts[x-1]).Y + DSResourceManager.GetGlobalInstance().GetFontSize().Y + nBpadding)
                {
                    oAlert.Y = ((Alert)m_oAlerts[x-1]).Y + DSResourceManager.GetGlobalInstance().GetFontSize().Y + nBpadding;
                }
            }


            if (oAlert.State == enumAlertState.Rising && oAlert.ElapsedTime > m_cRISINGTIMEINSECONDS)
            {
                oAlert.State = enumAlertState.Fading;
                oAlert.ElapsedTime = 0;
            }
            else if (oAlert.State == enumAlertState.Fading && oAlert.ElapsedTime > m_cFADETIMEINSECONDS)
            {
                // x is stepped back after RemoveAt so the alert that shifts into this slot is not
                // skipped.
                m_oAlerts.RemoveAt(x);
                x--;
            }
        }
    }

    public void RenderAfterForms()
    {
        Vector3                   oVec3Eye = new Vector3(0.0f, -0.0f, -20.0f);
        Vector3                   oVec3At = new Vector3(0.0f, 0.0f, 0.0f);
        Alert                     oAlert = null;

        int                       nAlpha = 0;


        // Render state is captured here and restored by ApplyStateBlock at the end, so the
        // lighting, camera, projection and texture set below do not carry over into later drawing.
        m_oGameEngine.CaptureStateBlock("Alerts Manager");

        m_oGameEngine.Direct3DDevice.RenderState.Lighting = true;

        m_oGameEngine.Set3DCameraTransformView(oVec3Eye, oVec3At, new Vector3(0.0f, 1.0f, 0));

        m_oGameEngine.Direct3DDevice.Transform.Projection = Microsoft.DirectX.Matrix.PerspectiveFovLH(0.78f, 1f, 1.0f, 1000.0f);

        m_oGameEngine.Direct3DDevice.SetTexture(0, (BaseTexture)DSResourceManager.GetGlobalInstance().GetTexture("Blue"));
        
        for(int x = 0; x < m_oAlerts.Count; x++)
        {
            oAlert = (Alert)m_oAlerts[x];

            if (oAlert.State == enumAlertState.Fading)
            {
                // Alpha falls linearly over the fade: at ElapsedTime 0.5 it is 255 * 0.75 =
                // 191.25, which converts to 191.
                nAlpha = Convert.ToInt32(255 * (1-(oAlert.ElapsedTime/m_cFADETIMEINSECONDS)));
            }
            else if (oAlert.State == enumAlertState.Rising)
            {
                if (oAlert.ElapsedTime >= m_cRISINGFADEINTIMEINSECONDS)
                {
                    nAlpha = 255;
                }
                else
                {
                    // Rising alerts ramp from 0 to 255 over the first 1.0 of scaled time, then
                    // stay opaque.
                    nAlpha = Convert.ToInt32(255 * (oAlert.ElapsedTime/m_cRISINGFADEINTIMEINSECONDS));
                }
            }


            // Four black copies offset by one pixel diagonally around x = 10 form an outline. The
            // coloured copy drawn last at (10, Y) sits on top of them.
            DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(m_oGameEngine.SpriteEngine, oAlert.Message, new System.Drawing.Rectangle(9,(int)oAlert.Y - 1,0,0), Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, System.Drawing.Color.FromArgb(nAlpha,0,0,0));
            DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(m_oGameEngine.SpriteEngine, oAlert.Message, new System.Drawing.Rectangle(9,(int)oAlert.Y + 1,0,0), Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, System.Drawing.Color.FromArgb(nAlpha,0,0,0));

            DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(m_oGameEngine.SpriteEngine, oAlert.Message, new System.Drawing.Rectangle(11,(int)oAlert.Y - 1,0,0), Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, System.Drawing.Color.FromArgb(nAlpha,0,0,0));
            DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(m_oGameEngine.SpriteEngine, oAlert.Message, new System.Drawing.Rectangle(11,(int)oAlert.Y + 1,0,0), Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, System.Drawing.Color.FromArgb(nAlpha,0,0,0));

            DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(m_oGameEngine.SpriteEngine, oAlert.Message, new System.Drawing.Rectangle(10,(int)oAlert.Y,0,0), Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, System.Drawing.Color.FromArgb(nAlpha,151,159,95));
        }

        m_oGameEngine.ApplyStateBlock("Alerts Manager");
    }


    public void Clear()
    {
        // Replaces the list instead of emptying it, so a reference taken from Alerts earlier still
        // holds the old alerts.
        m_oAlerts = new ArrayList();
    }

    #region Properties
    public ArrayList Alerts
    {
        get
        {
            return m_oAlerts;
        }
    }
    
    public DSGameEngine GameEngine
    {
        get
        {
            return m_oGameEngine;
        }
        set
        {
            m_oGameEngine = value;
        }
    }
    #endregion Properties

}

/// <summary>
/// Plain state for one alert: screen Y in pixels, the text, the time spent in the current state
/// (scaled by Advance), and the state itself, which starts as Rising.
/// </summary>
public class Alert
{
    private double                  m_nY = 0;
    private string                  m_sMessage = "";
    private double                  m_nElapsedTime = 0;
    private enumAlertState          m_nState = enumAlertState.Rising;

    public Alert()
    {
    }


    #region Properties
    public double Y
    {
        get
        {
            return m_nY;
        }
        set
        {
            m_nY = value;
        }
    }

    public string Message
    {
        get
        {
            return m_sMessage;
        }
        set
        {
            m_sMessage = value;
        }
    }

    public double ElapsedTime
    {
        get
        {
            return m_nElapsedTime;
        }
        set
        {
            m_nElapsedTime = value;
        }
    }

    public enumAlertState State
    {
        get
        {
            return m_nState;
        }
        set
        {
            m_nState = value;
        }
    }
    #endregion Properties
}

}
