/*
 * A check box drawn from other texture cells and grouped by an integer ButtonGroup. A mouse
 * release after a press, a Space press or a hot key first unchecks each DSRadioButton of the same
 * group on the form through SetChecked, which raises no events. It then toggles or sets this one
 * and raises Click and Changed. Serialize adds the group index after the check box record.
 */
using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;

namespace IxtaLia
{
    public partial class DSRadioButton : DSCheckBox
    {
        #region CONSTANTS

        #endregion

        #region OBJECTS

        #endregion

        #region VARIABLES
        /// <summary>
        /// Buttons with equal values are unchecked together.
        /// </summary>
        protected int m_nButtonGroupIndex;
        #endregion

        #region EVENTARGS

        #endregion

        #region PROPERTIES
        public int ButtonGroup
        {
            set { m_nButtonGroupIndex = value; }
            get { return m_nButtonGroupIndex; }
        }
        #endregion

        #region CONSTRUCTOR
        public DSRadioButton(DSForms oForms, DSForm oForm) : base(oForms, oForm)
        {
            // Box at 48,32 and mark at 72,32 replace the check box cells; both stay 24 by 24.
            m_oBoxLayer_TextureRect = new System.Drawing.Rectangle(48, 32, 24, 24);
            m_oCheckLayer_TextureRect = new System.Drawing.Rectangle(72, 32, 24, 24);
        }
        #endregion

        #region METHODS
        public void SetChecked(bool ischecked, bool clear)
        {
            // The clear argument is not read, and passing false to RaiseChangedEvent keeps this
            // silent.
            m_bBoxIsChecked = ischecked;
            RaiseChangedEvent(this, false);
        }

        override public void OnHotKey()
        {
            // A hot key always checks the button and never unchecks it; the other buttons in the
            // group are cleared first, as a click clears them.
            ClearRadioButtonGroup(m_nButtonGroupIndex);
            m_bBoxIsChecked = true;
            RaiseChangedEvent(this, true);
        }

        public void ClearRadioButtonGroup(int groupIndex)
        {
            DSBaseControl cControl = null;
            // This instance only supplies its Type for the comparison below.
            DSRadioButton oRadioButton = new DSRadioButton(null, null);

            for (int i = 0; i < base.m_oForm.Controls.Count; i++)
            {
                cControl = (DSBaseControl)m_oForm.Controls.GetByIndex(i);

                // An exact type match, so a control of a class derived from DSRadioButton is
                // skipped.
                if (cControl.GetType() == oRadioButton.GetType())
                {
                    oRadioButton = (DSRadioButton)cControl;
                    if (oRadioButton.ButtonGroup == groupIndex)
                    {
                        oRadioButton.SetChecked(false, false);
                    }
                }
            }
        }

        override public String Serialize()
        {
            String sRecord = "";

            // The full record is the base fields, the label, the checked flag, then the group
            // index.
            sRecord = base.Serialize() + m_cSEP +
                      this.m_nButtonGroupIndex.ToString();

            return sRecord;
        }

        override public String DeSerialize(String sRecord)
        {
            String sResult = "";
            String sBase = "";
            String[] oTokens = null;

            sBase = base.DeSerialize(sRecord);
            oTokens = DSMisc.Split(sBase, m_cSEP);

            // Convert.ToInt32 throws on a token that is not an integer.
            this.m_nButtonGroupIndex = Convert.ToInt32(oTokens[0]);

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

        override public bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                // The check box handler arms the press too.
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
                // The check box's OnMouseUp is not called, since it would toggle a second time.
                if (m_bIsPressed == true)
                {
                    m_bIsPressed = false;
                    bResult = true;
                    ClearRadioButtonGroup(m_nButtonGroupIndex);
                    // If this button is on its form, the clear above has just unchecked it, so the
                    // toggle leaves it checked.
                    base.m_bBoxIsChecked = !base.m_bBoxIsChecked; //CHECKED STATE
                    base.RaiseChangedEvent(this, true);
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
                // Space press has already done the checking, so here the release only resets the
                // pressed flag and reports the key handled.
                if (oKey == Key.Space)
                {
                    m_bIsPressed = false;
                    bResult = true;
                }
            }

            return bResult; 
        }
        override public bool OnKeyDown(Key oKey, bool[] oState) 
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                base.OnKeyDown(oKey, oState);
                if (oKey == Key.Space)
                {
                    // The base call armed the press on Space; clearing it at once means Space
                    // never shows the Pressed state.
                    m_bIsPressed = false;
                    bResult = true;
                    ClearRadioButtonGroup(m_nButtonGroupIndex);
                    base.m_bBoxIsChecked = !base.m_bBoxIsChecked; //CHECKED STATE
                    base.RaiseChangedEvent(this, true);

                }
            }

            return bResult; 
        }
        #endregion
    }
}
