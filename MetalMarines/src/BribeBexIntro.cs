/*
 * Plays a short startup splash: a logo texture centred on screen for about four seconds, then a
 * grey overlay that fades over about one second. After the fade, DoneWithIntro becomes true and
 * nothing more is drawn. Advance drives the timing, UserHitKey starts the fade early, and
 * Render2DAfterForms draws the current frame.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

using IxtaLia;
using System.Drawing;

namespace MetalMarines
{
public class BribeBexIntro
{
    private const string            m_cBMP_DSSHOOTER = "DS Intro BribeBexr Shooter BMP";
    private const string            m_cBMP_DSWALKER = "DS Intro BribeBexr Walker BMP";
    private const string            m_cBMP_DSMETAL = "DS Intro Metal BMP";
    private const string            m_cBMP_GREY = "DS Intro Grey Fade BMP";
    private const string            m_cMESH_HAMMER = "DS Intro Hammer Mesh";
    private const string            m_cMESH_DSTEXT = "DS Intro Text Mesh";

    private bool                    m_bFadeStarted = false;
    private double                  m_nFadeAmount = 1.0;
    private bool                    m_bDoneWithIntro = false;

    private DSGraphicsWrapper        m_oGraphicsWrapper = null;

    private double                  m_nIntroElapsedTime = 0;

    public BribeBexIntro(DSGraphicsWrapper oGraphicsWrapper)
    {
        DSMesh                    oMesh = null;

        m_oGraphicsWrapper = oGraphicsWrapper;

        // Builds a red 3D text mesh and registers it with the global resource manager under the
        // text-mesh key.
        oMesh = new DSMesh(oGraphicsWrapper.Direct3DDevice);
        oMesh.CreateMeshText("Northwind Games", 15, System.Drawing.Color.Red);
        DSResourceManager.GetGlobalInstance().LoadMesh(m_cMESH_DSTEXT, oMesh);
    }

    public void Advance(double nElapsedTime)
    {
        // The intro clock stops once the fade has finished.
        if (!m_bDoneWithIntro)
        {
            m_nIntroElapsedTime += nElapsedTime;
        }

        if (m_nIntroElapsedTime > 4)
        {
            m_bFadeStarted = true;
        }

        if (m_bFadeStarted)
        {
            // The fade amount drops by 1.0 per second from 1.0, so the fade ends about one second
            // after it starts; it is clamped at 0.
            m_nFadeAmount -= 1.0 * nElapsedTime;

            if (m_nFadeAmount < 0)
            {
                m_nFadeAmount = 0;
                m_bDoneWithIntro = true;
            }
        }
    }

    public void Render3D()
    {
    }

    public void Render2DAfterForms()
    {
        Rectangle                   rFadeRect = Rectangle.Empty;
        LoadedTexture               oLogoTexture = null;

        if (!m_bDoneWithIntro)
        {
            // The logo texture is looked up for its size, so the logo can be centred by taking
            // half its size away from half the screen size.
            oLogoTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(m_cBMP_DSMETAL);

            m_oGraphicsWrapper.RenderTexture2D(m_cBMP_DSMETAL, 
                System.Drawing.Rectangle.Empty, 
                new System.Drawing.Rectangle((int)(m_oGraphicsWrapper.ScreenWidth/2-(oLogoTexture.Size.X/2)), (int)(m_oGraphicsWrapper.ScreenHeight/2-(oLogoTexture.Size.Y/2)),0,0), 
                new Vector2(), 
                0,
                0,
                false,
                System.Drawing.Color.White.ToArgb());

            if (m_bFadeStarted)
            {
                // The overlay rectangle is twice the screen size and is given the current fade
                // amount, which falls toward 0 as the fade runs.
                rFadeRect = new System.Drawing.Rectangle(0,0,m_oGraphicsWrapper.ScreenWidth*2, m_oGraphicsWrapper.ScreenHeight*2);
                m_oGraphicsWrapper.RenderTexture2D(m_cBMP_GREY, 
                    System.Drawing.Rectangle.Empty, 
                    rFadeRect, 
                    new Vector2(), 
                    0,
                    m_nFadeAmount,
                    false,
                    System.Drawing.Color.Black.ToArgb());
            }
        }
    }

    /// <summary>
    /// Skips the rest of the logo time by starting the fade now.
    /// </summary>
    public void UserHitKey()
    {
        m_bFadeStarted = true;
    }

    #region Properties
    public bool DoneWithIntro
    {
        get
        {
            return m_bDoneWithIntro;
        }
        set
        {
            m_bDoneWithIntro = value;
        }
    }
    #endregion Properties
}

}
