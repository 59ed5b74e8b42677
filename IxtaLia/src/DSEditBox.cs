/*
 * A focusable single-line text input drawn over a back layer from the form texture. OnKeyDown
 * edits the text only while the box is enabled and visible, and its return value tells whether the
 * key changed anything. The back layer is translucent normally and opaque while the form gives
 * this box the focus; Render works out that state each frame. Serialize appends the text to the
 * base record, and DeSerialize takes the text back and passes on whatever tokens follow it.
 */
using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;
using System.Drawing;

namespace IxtaLia
{
    /// <summary>
    /// A one-line text box. While it has the focus, typed keys are added to the end of the text
    /// (through DSMisc.KeyToChar) and BackSpace removes the last character; each such change
    /// raises Changed. Setting Text from code raises nothing.
    /// </summary>
    public class DSEditBox : DSBaseControl
    {
        #region OBJECTS
        /// <summary>
        /// Colour blends for the back layer and the text, plus the back layer's source rectangle in
        /// the form texture.
        /// </summary>
        protected BlendColor m_oBackLayer_TextureState;
        protected BlendColor m_oFontColor;
        protected System.Drawing.Rectangle m_oBackLayer_TextureRect;
        protected DrawTextFormat m_oTextFormat;
        #endregion

        #region VARIABLES
        private string m_sText = "";
        #endregion

        #region EVENTARGS
        public event EventHandler Changed;

        /// <summary>
        /// Raises Changed with empty arguments, and does nothing when no handler is attached.
        /// </summary>
        protected void RaiseChangedEvent(DSEditBox sender)
        {
            if (Changed != null)
            {
                Changed(sender, EventArgs.Empty);
            }
        }
        #endregion

        #region PROPERTIES
        public string Text
        {
            get { return m_sText; }
            set { m_sText = value; }
        }

        override public System.Drawing.Color FontColor
        {
            get { return base.FontColor; }
            set
            {
                base.FontColor = value;
                ColorValue oMyColor = new ColorValue(base.FontColor.R, base.FontColor.G, base.FontColor.B, base.FontColor.A);
                // Only the Normal and Focus states take the new colour; Disabled keeps its own, so
                // a disabled box still fades to it.
                m_oFontColor.States[(int)ControlState.Normal] = oMyColor;
                m_oFontColor.States[(int)ControlState.Focus] = oMyColor;
            }
        }
        #endregion

        #region CONSTRUCTOR
        public DSEditBox(DSForms oForms, DSForm oForm)
        {
            m_oForms = oForms;
            m_oForm = oForm;

            m_oBackLayer_TextureRect = new System.Drawing.Rectangle(0, 64, 128, 24);
            // The back layer is 60% opaque white normally; the next line makes it fully opaque
            // while the box is focused.
            m_oBackLayer_TextureState.Initialize(new ColorValue(1.0f, 1.0f, 1.0f, 0.6f));
            m_oBackLayer_TextureState.States[(int)ControlState.Focus] = DSForm.WhiteColorValue;
            m_oFontColor.Initialize(DSForm.WhiteColorValue);
            m_oTextFormat = DrawTextFormat.Left | DrawTextFormat.VerticalCenter;
        }
        #endregion

        #region METHODS
        override public bool OnKeyDown(Key oKey, bool[] oState)
        {
            // True only when the text changed; every other key, including ignored ones, returns
            // false.
            bool bResult = false;
            string sChar = "";

            if (Enabled == true && Visible == true)
            {
                base.OnKeyDown(oKey, oState);

                if (oKey == Key.Back)
                {
                    // BackSpace on an empty box changes nothing, raises nothing and returns false.
                    if (m_sText.Length > 0)
                    {
                        m_sText = m_sText.Substring(0, m_sText.Length - 1);
                        RaiseChangedEvent(this);
                        bResult = true;
                    }
                }
                else if (oKey != Key.Return && oKey != Key.NumPadEnter)
                {
                    // Return and NumPadEnter never get here, so they are never typed. KeyToChar
                    // maps the key using the key states and the Caps Lock and Num Lock toggles; an
                    // empty result leaves the text and the return value unchanged.
                    sChar = DSMisc.KeyToChar(oKey, oState, m_oForms.DSInputWrapper.CapsLockToggled, m_oForms.DSInputWrapper.NumLockToggled);
                    if (sChar.Length > 0)
                    {
                        m_sText += sChar;
                        RaiseChangedEvent(this);
                        bResult = true;
                    }
                }
            }
            return bResult;
        }

        override public void FrameMove(double dElapsedTime, double dAppTime)
        {
            base.FrameMove(dElapsedTime, dAppTime);
            m_oFontColor.Blend(Enabled ? ControlState.Normal : ControlState.Disabled, dElapsedTime);
        }

        override public void Render()
        {
            ControlState oState = ControlState.Normal;
            Rectangle oRect = new Rectangle(Location.X, Location.Y, (int)Size.X, (int)Size.Y);

            if (Visible == false)
                return;

            // Disabled wins over focus, and the focus is read from the form, not from the box.
            if (Enabled == false)
                oState = ControlState.Disabled;
            else if (m_oForm.ControlWithFocus == this)
                oState = ControlState.Focus;

            base.Render();
            m_oBackLayer_TextureState.Blend(oState, m_dElapsedTime);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, oRect, m_oBackLayer_TextureState.Current.ToArgb(), m_oBackLayer_TextureRect);
            // Insets the text 4 pixels on each side: a 128-wide box gives a 120-wide text area
            // starting 4 pixels in.
            oRect.Inflate(-4, 0);
            m_oForm.RenderText(Font, m_sText, oRect, m_oFontColor, m_oTextFormat);
        }

        public override bool CanHaveFocus
        {
            // The box can take the focus only while it is both visible and enabled.
            get { return (Visible == true && Enabled == true); }
        }

        override public String Serialize()
        {
            // The text goes last, so it must not contain the separator.
            return base.Serialize() + m_cSEP + m_sText;
        }

        override public String DeSerialize(String sRecord)
        {
            String sResult = "";
            // base.DeSerialize consumes its own fields and returns the rest, so the first
            // remaining token is this box's text.
            String[] oTokens = DSMisc.Split(base.DeSerialize(sRecord), m_cSEP);

            m_sText = oTokens[0];
            // Rejoins the tokens after the text with the separator and returns them for a
            // subclass. Example: a rest of "Hi", SEP, "7" sets the text to "Hi" and returns "7".
            for (int i = 1; i < oTokens.Length; i++)
            {
                sResult += oTokens[i];
                if (i < oTokens.Length - 1)
                    sResult += m_cSEP;
            }
            return sResult;
        }
        #endregion
    }
}
