/*
 * A horizontal slider whose integer Value is held between a minimum and maximum. A mouse-down maps
 * the click's X position across the control's width onto that range, stores it through the
 * clamping Value setter and raises Changed. Render places the button proportionally along the
 * track from the stored value, drawing a 12-pixel track centred vertically and a 16-pixel-wide
 * button.
 */
using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;

namespace IxtaLia
{
    /// <summary>
    /// A horizontal track with a button on it; a click on the track moves the button there and
    /// sets Value between Minimum and Maximum.
    /// </summary>
    public class DSSlider : DSBaseControl
    {
        #region OBJECTS
        protected BlendColor m_oTrackLayer_TextureState;
        protected BlendColor m_oButtonLayer_TextureState;
        protected System.Drawing.Rectangle m_oTrackLayer_TextureRect;
        protected System.Drawing.Rectangle m_oButtonLayer_TextureRect;
        #endregion

        #region VARIABLES
        /// <summary>
        /// Range defaults to 0 to 100 with the value in the middle.
        /// </summary>
        protected int m_nMin = 0;
        protected int m_nMax = 100;
        protected int m_nValue = 50;
        #endregion

        #region EVENTARGS
        public event EventHandler Changed;
        #endregion

        #region PROPERTIES
        public int Value
        {
            get { return m_nValue; }
            // Clamps into the range: with 0 to 100, setting 150 stores 100 and setting -5 stores
            // 0.
            set { m_nValue = Math.Max(m_nMin, Math.Min(m_nMax, value)); }
        }
        #endregion

        #region CONSTRUCTOR
        public DSSlider(DSForms oForms, DSForm oForm)
        {
            m_oForms = oForms;
            m_oForm = oForm;

            m_oTrackLayer_TextureRect = new System.Drawing.Rectangle(0, 232, 128, 12);
            m_oButtonLayer_TextureRect = new System.Drawing.Rectangle(128, 232, 16, 24);
            m_oTrackLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oButtonLayer_TextureState.Initialize(DSForm.WhiteColorValue);
        }
        #endregion

        #region METHODS
        override public bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            // A zero or negative width is rejected before it can divide the click position below.
            if (Enabled == false || Visible == false || Size.X <= 0)
                return false;

            base.OnMouseDown(vMousePosInControlSpace, nButton);
            // Example: width 200, range 0 to 100, click at X = 50 gives 0 + round(50 × 100 / 200)
            // = 25; the setter then clamps clicks beyond the edges.
            Value = m_nMin + (int)Math.Round(vMousePosInControlSpace.X * (m_nMax - m_nMin) / Size.X);
            // Changed is raised on every accepted click, even when the value stays the same.
            if (Changed != null)
                Changed(this, EventArgs.Empty);
            return true;
        }

        override public void Render()
        {
            ControlState oState = Enabled ? ControlState.Normal : ControlState.Disabled;
            int nButtonX = 0;

            if (Visible == false)
                return;

            base.Render();
            // The button travels over width minus its own 16 pixels; value 25 on a 200-wide slider
            // gives 25 × 184 / 100 = 46. Math.Max keeps the divisor at least 1 when minimum equals
            // maximum.
            nButtonX = Location.X + (int)((m_nValue - m_nMin) * (Size.X - 16) / Math.Max(1, m_nMax - m_nMin));
            m_oTrackLayer_TextureState.Blend(oState, m_dElapsedTime);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, new Rectangle(Location.X, Location.Y + (int)Size.Y / 2 - 6, (int)Size.X, 12), m_oTrackLayer_TextureState.Current.ToArgb(), m_oTrackLayer_TextureRect);
            m_oButtonLayer_TextureState.Blend(oState, m_dElapsedTime);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, new Rectangle(nButtonX, Location.Y, 16, (int)Size.Y), m_oButtonLayer_TextureState.Current.ToArgb(), m_oButtonLayer_TextureRect);
        }
        #endregion
    }
}
