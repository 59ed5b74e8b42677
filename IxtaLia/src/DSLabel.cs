/*
 * A text control that holds a label string and one font BlendColor. FrameMove eases that color
 * toward Normal or Disabled each frame, and Render, when visible, draws the base background and
 * then the text in that color. Serialize appends the label after the base record; DeSerialize
 * reads it back and returns the fields after it for subclasses.
 */
using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;

namespace IxtaLia
{
    public class DSLabel : DSBaseControl
    {
        #region CONSTANTS

        #endregion

        #region OBJECTS
        /// <summary>
        /// Blended in FrameMove rather than Render, so the text color changes only as frames
        /// advance.
        /// </summary>
        protected BlendColor m_oFontColor;
        #endregion

        #region VARIABLES
        private String m_sLabel;

        protected DrawTextFormat m_oTextFormat;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets or Sets the text of the label.
        /// </summary>
        public String Label
        {
            get { return m_sLabel; }
            set { m_sLabel = value; }
        }
        /// <summary>
        /// Gets or Sets the text color of the label.
        /// </summary>
        override public System.Drawing.Color FontColor
        {
            get { return base.FontColor; }
            set
            {
                base.FontColor = value;

                ColorValue oMyColor = new ColorValue(base.FontColor.R, base.FontColor.G, base.FontColor.B, base.FontColor.A);
                // Only Normal and Focus take the new color; the other states keep theirs.
                m_oFontColor.States[(int)ControlState.Normal] = oMyColor;
                m_oFontColor.States[(int)ControlState.Focus] = oMyColor;
            }
        }
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Stores the owning forms, since Render draws through m_oForm; the label starts empty
        /// rather than null.
        /// </summary>
        public DSLabel(DSForms oForms, DSForm oForm)
        {
            m_oForms = oForms;
            m_oForm = oForm;
            m_sLabel = "";
            m_oFontColor.Initialize(DSForm.WhiteColorValue);
            m_oTextFormat = DrawTextFormat.Left | DrawTextFormat.VerticalCenter;
        }
        #endregion

        #region METHODS
        override public void FrameMove(double dElapsedTime, double dAppTime)
        {
            ControlState oState = ControlState.Normal;

            try
            {
                base.FrameMove(dElapsedTime, dAppTime);

                // Only Normal and Disabled are targets here, at Blend's default rate of 0.7.
                if (!base.Enabled)
                {
                    oState = ControlState.Disabled;
                }
                m_oFontColor.Blend(oState, dElapsedTime); 
            }
            catch (Exception e)
            {
                // Any exception from the base step or the blend is shown and swallowed, so the
                // frame goes on.
                DSMisc.ShowErrors(e);
            }
        }
        override public void Render()
        {
            if (Visible == true)
            {
                base.Render(); //The background is drawn in DSBaseControls::Render()
                m_oForm.RenderText(base.Font, m_sLabel, this.Location.X, this.Location.Y, this.Size.X, (double)this.Size.Y, true, this.m_oFontColor, this.m_oTextFormat);
            }
        }

        override public String Serialize()
        {
            String sRecord = "";

            // The label is written last, after the base fields and one separator.
            sRecord = base.Serialize() + m_cSEP + this.m_sLabel;

            return sRecord;
        }

        override public String DeSerialize(String sRecord)
        {
            String sResult = "";
            String sBase = "";
            String [] oTokens = null;

            sBase = base.DeSerialize(sRecord);
            oTokens = DSMisc.Split(sBase, m_cSEP);

            // Token 0 is the label; the rest are rejoined with the separator and returned for the
            // subclass to read.
            this.m_sLabel = oTokens[0];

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
        #endregion
    }
}
