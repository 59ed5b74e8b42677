/*
 * Draws a list of text rows and lets the mouse pick among them. Items sit in an ArrayList and each
 * row is m_cItemHeight pixels tall from the top of the control. OnMouseDown turns the click's Y
 * into a row index, changes that item's selection flag as Style allows and raises Selection.
 * SelectItem changes a flag the same way from code but raises nothing. Render draws the
 * background, then the selection highlight and text for each row that fits. Serialize and
 * DeSerialize add the Style to the base control's record.
 */
using System;
using System.Collections;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;
using System.Drawing;

namespace IxtaLia
{
    /// <summary>
    /// A list of text items, one row each from the top. A click selects the row under the mouse
    /// as the Style allows and raises Selection.
    /// </summary>
    public class DSListBox : DSBaseControl
    {
        #region CONSTANTS
        /// <summary>
        /// Row height in pixels, shared by hit-testing in OnMouseDown and row layout in Render, so
        /// a click at Y = 40 lands on row 2 (40 / 16 = 2.5, truncated).
        /// </summary>
        protected const int m_cItemHeight = 16;
        #endregion

        #region OBJECTS
        /// <summary>
        /// Colour state of the background layer; Render blends it toward Normal or Disabled
        /// depending on Enabled.
        /// </summary>
        protected BlendColor m_oBackLayer_TextureState;
        /// <summary>
        /// Colour state of the highlight drawn behind selected rows; Render always blends it toward
        /// Normal.
        /// </summary>
        protected BlendColor m_oSelectionLayer_TextureState;
        protected BlendColor m_oFontColor;

        /// <summary>
        /// Source regions in the form texture, stretched to the whole control and to one row.
        /// </summary>
        protected System.Drawing.Rectangle m_oBackLayer_TextureRect;
        protected System.Drawing.Rectangle m_oSelectionLayer_TextureRect;

        protected DrawTextFormat m_oTextFormat;
        #endregion

        #region VARIABLES
        /// <summary>
        /// Selection is kept on the items themselves, so each change reads an item, sets its flag
        /// and writes it back at the same index.
        /// </summary>
        protected ArrayList m_oItems = new ArrayList(); // Stores ListBoxItem(s)
        protected ListBoxStyle m_nStyle = ListBoxStyle.SingleSelection;
        #endregion

        #region EVENTARGS
        public event EventHandler Selection;

        protected void RaiseSelectionEvent(DSListBox sender)
        {
            if (Selection != null)
            {
                Selection(sender, EventArgs.Empty);
            }
        }
        #endregion

        #region PROPERTIES
        public ListBoxStyle Style
        {
            get { return m_nStyle; }
            set { m_nStyle = value; }
        }

        public long NumberItems
        {
            get { return m_oItems.Count; }
        }

        /// <summary>
        /// Setting the colour updates only the Normal and Focus blend states; the Disabled state
        /// keeps its constructor value.
        /// </summary>
        override public System.Drawing.Color FontColor
        {
            get { return base.FontColor; }
            set
            {
                base.FontColor = value;
                ColorValue oMyColor = new ColorValue(base.FontColor.R, base.FontColor.G, base.FontColor.B, base.FontColor.A);
                m_oFontColor.States[(int)ControlState.Normal] = oMyColor;
                m_oFontColor.States[(int)ControlState.Focus] = oMyColor;
            }
        }
        #endregion

        #region CONSTRUCTOR
        public DSListBox(DSForms oForms, DSForm oForm)
        {
            m_oForms = oForms;
            m_oForm = oForm;

            m_oBackLayer_TextureRect = new System.Drawing.Rectangle(0, 96, 128, 64);
            m_oSelectionLayer_TextureRect = new System.Drawing.Rectangle(128, 96, 128, 16);

            // All three colour states start white.
            m_oBackLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oSelectionLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oFontColor.Initialize(DSForm.WhiteColorValue);
            m_oTextFormat = DrawTextFormat.Left | DrawTextFormat.VerticalCenter;
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Items are appended at the end, so the new item takes index NumberItems - 1.
        /// </summary>
        public void AddItem(string sText, object oData)
        {
            ListBoxItem oItem = new ListBoxItem();

            oItem.ItemText = sText;
            oItem.ItemData = oData;
            m_oItems.Add(oItem);
        }

        public void Clear()
        {
            m_oItems.Clear();
        }

        /// <summary>
        /// Selects the item from code; raises no event. A single-selection list drops its other
        /// selection.
        /// </summary>
        public void SelectItem(int nIndex)
        {
            ListBoxItem oItem;

            // Only a Multiselection list keeps earlier selections when an item is selected.
            if (m_nStyle != ListBoxStyle.Multiselection)
                ClearSelection();
            oItem = (ListBoxItem)m_oItems[nIndex];
            oItem.IsItemSelected = true;
            m_oItems[nIndex] = oItem;
        }

        /// <summary>
        /// The first selected index, or -1.
        /// </summary>
        public int GetSelectedIndex()
        {
            // Scans from the top, so with rows 1 and 3 selected this returns 1.
            for (int i = 0; i < m_oItems.Count; i++)
            {
                if (((ListBoxItem)m_oItems[i]).IsItemSelected)
                    return i;
            }
            return -1;
        }

        public ListBoxItem GetSelectedItem()
        {
            return (ListBoxItem)m_oItems[GetSelectedIndex()];
        }

        protected void ClearSelection()
        {
            ListBoxItem oItem;

            for (int i = 0; i < m_oItems.Count; i++)
            {
                oItem = (ListBoxItem)m_oItems[i];
                oItem.IsItemSelected = false;
                m_oItems[i] = oItem;
            }
        }

        override public bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bResult = false;
            // Truncates the Y coordinate to a row number; the range check below drops rows past
            // the end of the list.
            int nIndex = (int)(vMousePosInControlSpace.Y / m_cItemHeight);
            ListBoxItem oItem;

            // A disabled or hidden list returns false and ignores the click.
            if (Enabled == true && Visible == true)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                // NoSelection lists still consume the click but change nothing and raise no event.
                if (m_nStyle != ListBoxStyle.NoSelection && nIndex >= 0 && nIndex < m_oItems.Count)
                {
                    // A multi-selection list toggles the row; a single-selection list moves the
                    // selection to it.
                    oItem = (ListBoxItem)m_oItems[nIndex];
                    if (m_nStyle == ListBoxStyle.Multiselection)
                        oItem.IsItemSelected = !oItem.IsItemSelected;
                    else
                    {
                        // Clearing first leaves exactly one selected row in a single-selection
                        // list.
                        ClearSelection();
                        oItem.IsItemSelected = true;
                    }
                    m_oItems[nIndex] = oItem;
                    RaiseSelectionEvent(this);
                }
                // The click is reported handled whenever the list is enabled and visible, even if
                // it hit no row.
                bResult = true;
            }
            return bResult;
        }

        override public void FrameMove(double dElapsedTime, double dAppTime)
        {
            base.FrameMove(dElapsedTime, dAppTime);
            // Text colour fades toward the Disabled state while the list is disabled.
            m_oFontColor.Blend(Enabled ? ControlState.Normal : ControlState.Disabled, dElapsedTime);
        }

        override public void Render()
        {
            Rectangle oRowRect;
            ListBoxItem oItem;

            if (Visible == false)
                return;

            base.Render();
            m_oBackLayer_TextureState.Blend(Enabled ? ControlState.Normal : ControlState.Disabled, m_dElapsedTime);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, new Rectangle(Location.X, Location.Y, (int)Size.X, (int)Size.Y), m_oBackLayer_TextureState.Current.ToArgb(), m_oBackLayer_TextureRect);

            // Example of the fit test below: with a height of 50, rows 0 to 2 are drawn (3 × 16 =
            // 48 ≤ 50) and row 3 (needs 64) is not.
            m_oSelectionLayer_TextureState.Blend(ControlState.Normal, m_dElapsedTime);
            // Rows that do not fit fully in the control are not drawn.
            for (int i = 0; i < m_oItems.Count && (i + 1) * m_cItemHeight <= (int)Size.Y; i++)
            {
                oItem = (ListBoxItem)m_oItems[i];
                oRowRect = new Rectangle(Location.X, Location.Y + i * m_cItemHeight, (int)Size.X, m_cItemHeight);
                // The highlight is drawn before the text so the text stays on top of it.
                if (oItem.IsItemSelected)
                    m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, oRowRect, m_oSelectionLayer_TextureState.Current.ToArgb(), m_oSelectionLayer_TextureRect);
                m_oForm.RenderText(Font, oItem.ItemText, oRowRect, m_oFontColor, m_oTextFormat);
            }
        }

        public override bool CanHaveFocus
        {
            get { return (Visible == true && Enabled == true); }
        }

        override public String Serialize()
        {
            // Appends the style as its integer value after the base record, separated by m_cSEP.
            return base.Serialize() + m_cSEP + System.Convert.ToInt32(m_nStyle).ToString();
        }

        override public String DeSerialize(String sRecord)
        {
            String sResult = "";
            // The base class consumes its own fields and returns the rest, so the first remaining
            // token is the style written by Serialize.
            String[] oTokens = DSMisc.Split(base.DeSerialize(sRecord), m_cSEP);

            m_nStyle = (ListBoxStyle)System.Convert.ToInt32(oTokens[0]);
            // Leftover tokens are rejoined with m_cSEP and returned for a derived class to read.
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
