/*
 * Draws a push button as two layers cut from the form texture, a face and a highlight, each with a
 * texture tint and a text color kept as per-state BlendColors. Mouse down or Space down arms
 * m_bIsPressed, and a mouse up or Space up while armed clears it and raises Click. Render picks
 * one state per frame, shifts the rectangle for it, blends all four colors toward that state and
 * draws the face and its text, then the highlight and its text on top.
 */
using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using System.Drawing;

namespace IxtaLia
{
    public class DSButton : DSLabel
    {
        #region CONSTANTS
        public const int m_cButtonLayer = 0;
        public const int m_cFillLayer = 1;
        #endregion

        #region OBJECTS
        /// <summary>
        /// Texture tints are turned into ARGB for RenderTexture2D, while the font BlendColors are
        /// passed whole to RenderText.
        /// </summary>
        protected BlendColor m_oBackLayer_TextureState;
        protected BlendColor m_oBackLayer_FontColor;
        protected BlendColor m_oFillLayer_TextureState;
        protected BlendColor m_oFillLayer_FontColor;

        /// <summary>
        /// Source cells in the form texture: the face at 0,0 and the highlight beside it at 128,0,
        /// each 128 by 32.
        /// </summary>
        protected System.Drawing.Rectangle m_oBackLayer_TextureRect;
        protected System.Drawing.Rectangle m_oFillLayer_TextureRect;

        protected DrawTextFormat m_oFontFormat;
        #endregion

        #region VARIABLES
        protected bool m_bIsPressed = false;
        #endregion

        #region PROPERTIS
        /// <summary>
        /// Gets or Sets the text color of the button.
        /// </summary>
        override public System.Drawing.Color FontColor
        {
            get { return base.FontColor; }
            set
            {
                base.FontColor = value;

                // Only Normal, Focus and Pressed take the new color on both layers; the other
                // states keep their earlier text colors.
                ColorValue oMyColor = new ColorValue(base.FontColor.R, base.FontColor.G, base.FontColor.B, base.FontColor.A);
                m_oBackLayer_FontColor.States[(int)ControlState.Normal] = oMyColor;
                m_oFillLayer_FontColor.States[(int)ControlState.Normal] = oMyColor;
                m_oBackLayer_FontColor.States[(int)ControlState.Focus] = oMyColor;
                m_oFillLayer_FontColor.States[(int)ControlState.Focus] = oMyColor;
                m_oBackLayer_FontColor.States[(int)ControlState.Pressed] = oMyColor;
                m_oFillLayer_FontColor.States[(int)ControlState.Pressed] = oMyColor;

            }
        }
        #endregion

        #region EVENTARGS
        public event EventHandler Click;

        protected void RaiseClickEvent(DSButton sender, bool wasTriggeredByUser)
        {
            // With no subscribers Click is null and the call is skipped; wasTriggeredByUser is not
            // read here.
            if (Click != null)
            {
                Click(sender, EventArgs.Empty);
            }
        } 
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// The back layer is the button face; the fill layer shows only under the mouse and while
        /// pressed.
        /// </summary>
        public DSButton(DSForms oForms, DSForm oForm) : base(oForms, oForm)
        {
            m_oBackLayer_TextureRect = new System.Drawing.Rectangle(0, 0, 128, 32);
            m_oFillLayer_TextureRect = new System.Drawing.Rectangle(128, 0, 128, 32);

            // The face is 60% opaque white in Normal, Focus and MouseOver and full white when
            // pressed; Disabled and Hidden keep Initialize's defaults.
            m_oBackLayer_TextureState.Initialize(new ColorValue(1.0f, 1.0f, 1.0f, 0.6f));
            m_oBackLayer_TextureState.States[(int)ControlState.Pressed] = DSForm.WhiteColorValue;
            // The highlight is invisible by default, 60% opaque under the mouse and 30% while
            // pressed.
            m_oFillLayer_TextureState.Initialize(new ColorValue(1.0f, 1.0f, 1.0f, 0.0f));
            m_oFillLayer_TextureState.States[(int)ControlState.MouseOver] = new ColorValue(1.0f, 1.0f, 1.0f, 0.6f);
            m_oFillLayer_TextureState.States[(int)ControlState.Pressed] = new ColorValue(1.0f, 1.0f, 1.0f, 0.3f);

            m_oBackLayer_FontColor.Initialize(DSForm.WhiteColorValue);
            // Highlight text starts transparent except in Disabled and Hidden, which take
            // Initialize's defaults, until FontColor fills Normal, Focus and Pressed.
            m_oFillLayer_FontColor.Initialize(new ColorValue(1.0f, 1.0f, 1.0f, 0.0f));
            m_oFontFormat = DrawTextFormat.Center | DrawTextFormat.VerticalCenter;
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Returns true when enabled and visible, marking the event handled, and arms the press
        /// that OnMouseUp or a Space release turns into a click.
        /// </summary>
        override public bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                m_bIsPressed = true;

                bResult = true;
            }

            return bResult;
        }
        override public bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                base.OnMouseUp(vMousePosInControlSpace, nButton);

                // Without an armed press the release is ignored and false is returned; a press
                // armed by Space down also completes here.
                if (m_bIsPressed == true)
                {
                    m_bIsPressed = false;
                    bResult = true;
                    RaiseClickEvent(this, true);
                }
            }
            return bResult;
        }
        override public bool OnKeyUp(Key oKey, bool[] oState)
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                base.OnKeyUp(oKey, oState);

                if (oKey == Key.Space && m_bIsPressed == true)
                {
                    // Space release clicks only after a press armed on this button.
                    m_bIsPressed = false;
                    bResult = true;
                    RaiseClickEvent(this, true);
                }
            }

            return bResult;
        }
        /// <summary>
        /// Space down arms the press, yet the method returns false in every case.
        /// </summary>
        override public bool OnKeyDown(Key oKey, bool[] oState) 
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                base.OnKeyDown(oKey, oState);

                if (oKey == Key.Space)
                {
                    m_bIsPressed = true;
                }
            }

            return bResult;
        }

        override public void Render() 
        {
            int nOffsetX = 0;
            int nOffsetY = 0;
            float fAlphaChangeSpeed;
            ControlState oState = ControlState.Normal;

            // Pick which state the control is currently in
            if (Visible == false)
            {
                oState = ControlState.Hidden;
            }
            else if (Enabled == false)
            {
                oState = ControlState.Disabled;
            }
            else if (m_bIsPressed == true)
            {
                oState = ControlState.Pressed;
                // Pressed draws 1 right and 2 down and mouse-over 1 left and 2 up, so the button
                // looks lifted on hover and sunk when held.
                nOffsetX = 1;
                nOffsetY = 2;
            }
            else if (m_bIsMouseOver == true)
            {
                oState = ControlState.MouseOver;
                nOffsetX = -1;
                nOffsetY = -2;
            }
            else if (m_oForm.ControlWithFocus == this)
            {
                oState = ControlState.Focus;
            }

            if (oState == ControlState.Pressed)
            {
                // A rate of 0 makes Blend jump to the Pressed colors at once; 0.8 elsewhere moves
                // 20% of the way per thirtieth of a second.
                fAlphaChangeSpeed = 0.0f;
            }
            else
            {
                fAlphaChangeSpeed = 0.8f;
            }

            // Size is truncated to whole pixels; Rectangle is a struct, so Offset moves only the
            // copy, which both layers and both texts use.
            Rectangle oTextureRect = new Rectangle(this.Location.X, this.Location.Y, (int)this.Size.X, (int)this.Size.Y);
            Rectangle oShiftedRect = oTextureRect;
            oShiftedRect.Offset(nOffsetX, nOffsetY);

            // The face and its text are drawn before the highlight so the highlight tints over
            // them.
            m_oBackLayer_TextureState.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);
            m_oBackLayer_FontColor.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);

            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, oShiftedRect, m_oBackLayer_TextureState.Current.ToArgb(), m_oBackLayer_TextureRect);
            m_oForm.RenderText(base.Font, Label, oShiftedRect, m_oBackLayer_FontColor, m_oFontFormat);

            m_oFillLayer_TextureState.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);
            m_oFillLayer_FontColor.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);

            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, oShiftedRect, m_oFillLayer_TextureState.Current.ToArgb(), m_oFillLayer_TextureRect);
            m_oForm.RenderText(base.Font, Label, oShiftedRect, m_oFillLayer_FontColor, m_oFontFormat);
        }

        public override bool CanHaveFocus
        {
            // Focus follows the same Enabled and Visible test the input handlers use.
            get { return (Visible == true && Enabled == true); }
        }

        public override void OnHotKey()
        {
            // Raises Click directly, without the Enabled and Visible checks and without touching
            // the pressed flag.
            RaiseClickEvent(this, true);
        }
        #endregion
    }
}
