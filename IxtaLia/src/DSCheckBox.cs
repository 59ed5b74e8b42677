/*
 * Draws a check box as a box square at the left with text beside it, and a check mark over the box
 * that shows only while checked. It reuses the button's pressed flag: mouse down or Space down
 * arms it, and the matching release toggles the checked flag and raises Click, then Changed.
 * OnResize sets the box and text rectangles that Render and ContainsPoint use, and serialization
 * adds the checked flag after the label record.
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
    public class DSCheckBox : DSButton
    {
        #region CONSTANTS
        public const int m_cBoxLayer = 0;
        public const int m_cCheckLayer = 1;
        #endregion

        #region OBJECTS
        protected BlendColor m_oBoxLayer_TextureState;
        protected BlendColor m_oBoxLayer_FontColor;
        protected BlendColor m_oCheckLayer_TextureState;

        protected System.Drawing.Rectangle m_oBoxLayer_TextureRect;
        protected System.Drawing.Rectangle m_oCheckLayer_TextureRect;

        /// <summary>
        /// Hides the label's field of the same name; Render here passes this one.
        /// </summary>
        protected DrawTextFormat m_oTextFormat;
        #endregion

        #region VARIABLES
        /// <summary>
        /// Form-space rectangles set by OnResize; before its first call they are empty.
        /// </summary>
        protected Rectangle m_oButtonRect;
        protected Rectangle m_oTextRect;

        protected bool m_bBoxIsChecked;
        #endregion

        #region EVENTARGS
        public event EventHandler Changed;

        protected void RaiseChangedEvent(DSCheckBox sender, bool wasTriggeredByUser)
        {
            // Programmatic changes return here, so neither Click nor Changed is raised for them.
            if (wasTriggeredByUser == false) return;

            // User changes raise the button's Click first, then Changed.
            base.RaiseClickEvent(sender, wasTriggeredByUser);

            if (Changed != null)
            {
                Changed(sender, EventArgs.Empty);
            }
        } 
        #endregion

        #region PROPERTIS
        virtual public bool IsChecked
        {
            get { return m_bBoxIsChecked; }
            set
            {
                m_bBoxIsChecked = value;
                // Setting IsChecked raises no event, since this call passes false.
                RaiseChangedEvent(this, false);
            }
        }
        /// <summary>
        /// Gets or Sets the text color of the checkbox.
        /// </summary>
        override public System.Drawing.Color FontColor
        {
            get { return base.FontColor; }
            set
            {
                base.FontColor = value;

                // The base setter has already updated the button layers; here only the box text's
                // Normal and Focus colors change.
                ColorValue oMyColor = new ColorValue(base.FontColor.R, base.FontColor.G, base.FontColor.B, base.FontColor.A);
                m_oBoxLayer_FontColor.States[(int)ControlState.Normal] = oMyColor;
                m_oBoxLayer_FontColor.States[(int)ControlState.Focus] = oMyColor;
            }
        }
        #endregion

        #region CONSTRUCTOR
        public DSCheckBox(DSForms oForms, DSForm oForm) : base(oForms, oForm)
        {
            // The box cell sits at 0,32 and the check mark beside it at 24,32, both 24 by 24.
            m_oBoxLayer_TextureRect = new System.Drawing.Rectangle(0, 32, 24, 24);
            m_oCheckLayer_TextureRect = new System.Drawing.Rectangle(24, 32, 24, 24);

            // The box is 60% opaque white and fully white under the mouse; the check mark is white
            // in all states but Disabled and Hidden.
            m_oBoxLayer_TextureState.Initialize(new ColorValue(1.0f, 1.0f, 1.0f, 0.6f));
            m_oBoxLayer_TextureState.States[(int)ControlState.MouseOver] = DSForm.WhiteColorValue;
            m_oBoxLayer_FontColor.Initialize(DSForm.WhiteColorValue);
            m_oCheckLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oTextFormat = DrawTextFormat.Left | DrawTextFormat.VerticalCenter;
        }
        #endregion

        #region METHODS
        override public String Serialize()
        {
            String sRecord = "";

            // bool.ToString writes True or False, which Convert.ToBoolean reads back in
            // DeSerialize.
            sRecord = base.Serialize() + m_cSEP +
                      this.m_bBoxIsChecked.ToString();

            return sRecord;
        }

        override public String DeSerialize(String sRecord)
        {
            String sResult = "";
            String sBase = "";
            String[] oTokens = null;

            // The base calls strip their own fields and the label, and return what follows them.
            sBase = base.DeSerialize(sRecord);
            oTokens = DSMisc.Split(sBase, m_cSEP);
            
            // A missing or empty first token leaves the checked flag as it was.
            if (oTokens.Length > 0 && oTokens[0].Length > 0)
            {
                m_bBoxIsChecked = Convert.ToBoolean(oTokens[0]);
            }

            // The remaining tokens are joined again with the separator for a subclass: tokens True
            // and 3 set the flag and return 3.
            for (int i = 1; i < oTokens.Length; i++)
            {
                sResult += oTokens[i];
                if (i < oTokens.Length - 1)
                {
                    sResult += m_cSEP;
                }
            }

            return sResult;
        }

        override public bool ContainsPoint(Point pt)
        {
            Rectangle rc = new Rectangle(Location.X, Location.Y, (int)Size.X, (int)Size.Y);
            // A point hits if it lies in the whole control or in the box.
            return rc.Contains(pt) || m_oButtonRect.Contains(pt);
        }

        override public void Render() 
        {
            ControlState oState = ControlState.Normal;
            float fAlphaChangeSpeed = 0.0f;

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
            }
            else if (m_bIsMouseOver == true)
            {
                oState = ControlState.MouseOver;
            }
            else if (m_oForm.ControlWithFocus == this)
            {
                oState = ControlState.Focus;
            }

            if (oState == ControlState.Pressed)
            {
                fAlphaChangeSpeed = 0.0f;
            }
            else
            {
                fAlphaChangeSpeed = 0.8f;
            }

            m_oBoxLayer_TextureState.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);
            m_oBoxLayer_FontColor.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oButtonRect, m_oBoxLayer_TextureState.Current.ToArgb(), m_oBoxLayer_TextureRect);
            m_oForm.RenderText(base.Font, Label, m_oTextRect, m_oBoxLayer_FontColor, this.m_oTextFormat);

            // An unchecked box blends the check layer toward Hidden, so the mark fades out;
            // checking fades it back in toward the current state's color.
            if (m_bBoxIsChecked == false)
            {
                oState = ControlState.Hidden;
            }

            m_oCheckLayer_TextureState.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oButtonRect, m_oCheckLayer_TextureState.Current.ToArgb(), m_oCheckLayer_TextureRect);
        }

        override public bool OnKeyUp(Key oKey, bool[] oState)
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                // The button's handler is not called; the release toggles only when a press is
                // armed, and RaiseChangedEvent supplies the Click.
                if (oKey == Key.Space && m_bIsPressed == true)
                {
                    m_bIsPressed = false;
                    bResult = true;
                    m_bBoxIsChecked = !m_bBoxIsChecked;
                    RaiseChangedEvent(this, true);
                }
            }

            return bResult;
        }
        override public bool OnKeyDown(Key oKey, bool[] oState)
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                if (oKey == Key.Space)
                {
                    m_bIsPressed = true;
                    // Unlike the button's handler, this one reports Space down as handled.
                    bResult = true;
                }
            }

            return bResult;
        }

        override public bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                // The button's handler also arms the press, so the next line repeats it.
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                m_bIsPressed = true;

                bResult = true;
            }

            return bResult;
        }
        override public bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bResult = false;

            // Skipping the button's OnMouseUp keeps it from raising Click a second time, since
            // RaiseChangedEvent raises Click as well.
            if (Enabled == true && Visible == true && m_bIsPressed == true)
            {
                
                m_bIsPressed = false;
                m_bBoxIsChecked = !m_bBoxIsChecked;

                RaiseChangedEvent(this, true);

                bResult = true;
            }
            return bResult;
        }

        override public void OnHotKey()
        {
            // Toggles even when disabled or hidden, since no state is checked here.
            m_bBoxIsChecked = !m_bBoxIsChecked;
            RaiseChangedEvent(this, true);
        }

        /// <summary>
        /// The box is a square as high as the control at its left; the text takes the rest. Both
        /// are in form space.
        /// </summary>
        override public void OnResize()
        {
            // Location 10,20 and Size 200,24 give a box at 10,20 of 24 by 24, and text starting at
            // x 38 and 172 wide after a 4-pixel gap.
            m_oButtonRect = new Rectangle(Location.X, Location.Y, (int)Size.Y, (int)Size.Y);
            m_oTextRect = new Rectangle(m_oButtonRect.Right + 4, Location.Y, (int)Size.X - m_oButtonRect.Width - 4, (int)Size.Y);
        }
        #endregion
    }
}
