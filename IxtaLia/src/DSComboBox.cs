/*
 * A drop-down selector drawn from the form texture: the box shows the selected item's text and,
 * while the list is open, each item is drawn as a row under it. AddItem appends an item and calls
 * OnResize, which places every row directly below the box at the box's height and marks the rows
 * visible only while the list is open. When the control is enabled and visible, each click on it
 * toggles the open flag and, if the click hit a row, selects that row first. ContainsPoint counts
 * the open rows as part of the control. FrameMove blends the text colour, and Render draws the
 * box, the selected text and each visible row.
 */
using System;
using System.Collections;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;

namespace IxtaLia
{
    /// <summary>
    /// A box showing the selected item. A click opens the list of items below it; a click on an
    /// item selects it and closes the list again.
    /// </summary>
    public class DSComboBox : DSBaseControl
    {
        #region OBJECTS
        /// <summary>
        /// Colour blends for the box, the dropdown rows and the text; all three start from
        /// DSForm.WhiteColorValue in the constructor.
        /// </summary>
        protected BlendColor m_oMainLayer_TextureState;
        protected BlendColor m_oDropdownLayer_TextureState;
        protected BlendColor m_oFontColor;
        /// <summary>
        /// Source rectangles in the form texture: a 128x24 area for the box and a 128x48 area for
        /// each row.
        /// </summary>
        protected System.Drawing.Rectangle m_oMainLayer_TextureRect;
        protected System.Drawing.Rectangle m_oDropdownLayer_TextureRect;
        protected DrawTextFormat m_oTextFormat;
        #endregion

        #region VARIABLES
        protected ArrayList m_oItems = new ArrayList(); // Stores ComboBoxItem(s)
        /// <summary>
        /// -1 means no item is selected, and Render then draws no text in the box.
        /// </summary>
        protected int m_nSelected = -1;
        /// <summary>
        /// Set only by OnMouseDown; OnResize and GetItemAt read it.
        /// </summary>
        protected bool m_bOpened = false;
        #endregion

        #region CONSTRUCTOR
        public DSComboBox(DSForms oForms, DSForm oForm)
        {
            m_oForms = oForms;
            m_oForm = oForm;

            m_oMainLayer_TextureRect = new System.Drawing.Rectangle(0, 160, 128, 24);
            m_oDropdownLayer_TextureRect = new System.Drawing.Rectangle(0, 184, 128, 48);
            m_oMainLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oDropdownLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oFontColor.Initialize(DSForm.WhiteColorValue);
            m_oTextFormat = DrawTextFormat.Left | DrawTextFormat.VerticalCenter;
        }
        #endregion

        #region METHODS
        /// <summary>
        /// The item at the point (form space), while the list is open: the rows lie below the box,
        /// each as high as the box.
        /// </summary>
        protected int GetItemAt(Point oPt)
        {
            ComboBoxItem oItem;

            // The open flag is part of the loop test, so a closed list hits nothing. Rows use the
            // rectangles from the last OnResize.
            for (int i = 0; m_bOpened && i < m_oItems.Count; i++)
            {
                oItem = (ComboBoxItem)m_oItems[i];
                if (oItem.ItemRect.Contains(oPt))
                    return i;
            }
            return -1;
        }

        public void AddItem(string sText, object oData)
        {
            ComboBoxItem oItem = new ComboBoxItem();

            oItem.ItemText = sText;
            oItem.ItemData = oData;
            m_oItems.Add(oItem);
            // Lays out the new row, along with every earlier one, against the current box.
            OnResize();
        }

        public ComboBoxItem GetSelectedItem()
        {
            // Precondition: an item must be selected, because with m_nSelected at -1 the ArrayList
            // indexer throws; Render checks this before calling.
            return (ComboBoxItem)m_oItems[m_nSelected];
        }

        override public void OnResize()
        {
            ComboBoxItem oItem;

            for (int i = 0; i < m_oItems.Count; i++)
            {
                oItem = (ComboBoxItem)m_oItems[i];
                // Row i sits i+1 box-heights down. For example, a 100x24 box at (10,20) puts row 0
                // at y=44 and row 1 at y=68.
                oItem.ItemRect = new Rectangle(Location.X, Location.Y + (i + 1) * (int)Size.Y, (int)Size.X, (int)Size.Y);
                oItem.IsItemVisible = m_bOpened;
                // Stores the changed item back, so that GetItemAt and Render read the new
                // rectangle and visibility.
                m_oItems[i] = oItem;
            }
        }

        override public bool ContainsPoint(Point oPointInFormSpace)
        {
            // Open rows count as part of the control, so clicks below the box reach it.
            return base.ContainsPoint(oPointInFormSpace) || GetItemAt(oPointInFormSpace) != -1;
        }

        override public bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            // Converts control space to form space, which is the space ItemRect is stored in.
            int nItem = GetItemAt(new Point((int)vMousePosInControlSpace.X + Location.X, (int)vMousePosInControlSpace.Y + Location.Y));

            if (Enabled == false || Visible == false)
                return false;

            base.OnMouseDown(vMousePosInControlSpace, nButton);
            // A click on a row selects it, and the toggle below then closes the list. A click on
            // the closed box finds no row and only opens it.
            if (nItem != -1)
                m_nSelected = nItem;
            m_bOpened = !m_bOpened;
            // Re-runs the layout so that each row's visibility follows the new open state.
            OnResize();
            return true;
        }

        override public void FrameMove(double dElapsedTime, double dAppTime)
        {
            base.FrameMove(dElapsedTime, dAppTime);
            m_oFontColor.Blend(Enabled ? ControlState.Normal : ControlState.Disabled, dElapsedTime);
        }

        override public void Render()
        {
            ComboBoxItem oItem;
            Rectangle oRect = new Rectangle(Location.X, Location.Y, (int)Size.X, (int)Size.Y);

            if (Visible == false)
                return;

            base.Render();
            // The box fades toward Disabled when the control is disabled; the rows below always
            // blend toward Normal.
            m_oMainLayer_TextureState.Blend(Enabled ? ControlState.Normal : ControlState.Disabled, m_dElapsedTime);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, oRect, m_oMainLayer_TextureState.Current.ToArgb(), m_oMainLayer_TextureRect);
            if (m_nSelected != -1)
                m_oForm.RenderText(Font, GetSelectedItem().ItemText, oRect, m_oFontColor, m_oTextFormat);

            m_oDropdownLayer_TextureState.Blend(ControlState.Normal, m_dElapsedTime);
            for (int i = 0; i < m_oItems.Count; i++)
            {
                oItem = (ComboBoxItem)m_oItems[i];
                if (oItem.IsItemVisible)
                {
                    m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, oItem.ItemRect, m_oDropdownLayer_TextureState.Current.ToArgb(), m_oDropdownLayer_TextureRect);
                    m_oForm.RenderText(Font, oItem.ItemText, oItem.ItemRect, m_oFontColor, m_oTextFormat);
                }
            }
        }
        #endregion
    }
}
