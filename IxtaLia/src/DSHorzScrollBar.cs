/*
 * A horizontal scroll bar that keeps a position inside an item range and draws a track, two arrow
 * buttons and a thumb from the form texture. SetTrackRange, Scroll and the position and page-size
 * setters each change their value, clamp the position with Cap, and then rebuild the thumb with
 * UpdateThumbRectangle. OnResize lays out the arrows and the track in form space from Location and
 * Size, and because the thumb is computed against that track, a layout change rebuilds the thumb
 * too. OnMouseDown turns a click on an arrow or on the bare track into a small or large step.
 * Render draws all four parts, blending their colours toward one state chosen from visibility,
 * enablement, whether a thumb is shown, mouse-over and focus.
 */
using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using Microsoft.DirectX;
using System.Drawing;

namespace IxtaLia
{
    /// <summary>
    /// The horizontal twin of DSVertScrollBar: a bar over the item range [start, end) showing a
    /// page of items starting at the position, with a left and a right arrow.
    /// </summary>
    public class DSHorzScrollBar : DSBaseControl
    {
        #region CONSTANTS
        /// <summary>
        /// Minimum thumb width in pixels, used when the proportional width is smaller: a 100-pixel
        /// track over 50 items with a page of 2 gives 4, which is raised to 8.
        /// </summary>
        protected const int m_cMinimumThumbSize = 8;
        #endregion

        #region OBJECTS
        protected BlendColor m_oTrackLayer_TextureState;
        protected BlendColor m_oLeftArrowLayer_TextureState;
        protected BlendColor m_oRightArrowLayer_TextureState;
        protected BlendColor m_oThumbLayer_TextureState;

        /// <summary>
        /// Source rectangles in the form texture: 32x16 for the track and the thumb, and 16x16 for
        /// each arrow.
        /// </summary>
        protected System.Drawing.Rectangle m_oTrackLayer_TextureRect;
        protected System.Drawing.Rectangle m_oLeftArrowLayer_TextureRect;
        protected System.Drawing.Rectangle m_oRightArrowLayer_TextureRect;
        protected System.Drawing.Rectangle m_oThumbLayer_TextureRect;
        #endregion

        #region VARIABLES
        private int m_nSmallChange;		// Step for the arrow buttons
        private int m_nLargeChange;	    // Step for a click on the track

        protected bool m_bShowingThumb; // Whether the range is larger than a page
        protected Rectangle m_oLeftButtonRect;  // All rectangles are in form space
        protected Rectangle m_oRightButtonRect;
        protected Rectangle m_oTrackRect;
        protected Rectangle m_oThumbRect;
        protected int m_nPosition;			// Position of the first displayed item
        protected int m_nPageSize;		// How many items are displayable in one page
        protected int m_nStart;			// First item
        protected int m_nEnd;			// Last item
        #endregion

        #region PROPERTIES
        public int EndRange
        {
            get { return m_nEnd; }
        }

        public int TrackPosition
        {
            get { return m_nPosition; }
            set
            {
                // Any value is accepted and then clamped. With a range of 0..10 and a page of 4,
                // setting 100 gives 6 and setting -3 gives 0.
                m_nPosition = value;
                Cap();
                UpdateThumbRectangle();
            }
        }

        public int PageSize
        {
            get { return m_nPageSize; }
            set
            {
                // A new page size can move the position: at position 6 in 0..10, a page of 8 moves
                // it to 2.
                m_nPageSize = value;
                Cap();
                UpdateThumbRectangle();
            }
        }

        public int SmallChange
        {
            get { return m_nSmallChange; }
            // Not clamped; it takes effect on the next arrow click.
            set { m_nSmallChange = value; }
        }

        public int LargeChange
        {
            get { return m_nLargeChange; }
            set { m_nLargeChange = value; }
        }
        #endregion

        #region CONSTRUCTOR
        public DSHorzScrollBar(DSForms oForms, DSForm oForm)
        {
            m_oForms = oForms;
            m_oForm = oForm;

            m_oTrackLayer_TextureRect = new Rectangle(160, 64, 32, 16);
            m_oLeftArrowLayer_TextureRect = new Rectangle(192, 64, 16, 16);
            m_oRightArrowLayer_TextureRect = new Rectangle(208, 64, 16, 16);
            m_oThumbLayer_TextureRect = new Rectangle(224, 64, 32, 16);

            m_oTrackLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oLeftArrowLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oRightArrowLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oThumbLayer_TextureState.Initialize(DSForm.WhiteColorValue);

            // The range starts as 0..0, so no thumb is shown until SetTrackRange gives a range
            // wider than one page.
            m_nPageSize = 1;
            m_nSmallChange = 1;
            m_nLargeChange = 1;
        }
        #endregion

        #region METHODS
        override public String Serialize()
        {
            // Same fields and order as DSVertScrollBar.
            return base.Serialize() + m_cSEP +
                   this.m_bShowingThumb.ToString() + m_cSEP +
                   this.m_nPosition.ToString() + m_cSEP +
                   this.m_nPageSize.ToString() + m_cSEP +
                   this.m_nStart.ToString() + m_cSEP +
                   this.m_nEnd.ToString() + m_cSEP +
                   this.m_nSmallChange.ToString() + m_cSEP +
                   this.m_nLargeChange.ToString();
        }

        override public String DeSerialize(String sRecord)
        {
            String sResult = "";
            // The base record is read first; the seven fields follow in Serialize's order, and any
            // tokens after them are rejoined and returned for a subclass.
            String[] oTokens = DSMisc.Split(base.DeSerialize(sRecord), m_cSEP);

            // The thumb rectangle is not rebuilt here; that happens at the next OnResize, Scroll,
            // SetTrackRange or setter call.
            this.m_bShowingThumb = Convert.ToBoolean(oTokens[0]);
            this.m_nPosition = Convert.ToInt32(oTokens[1]);
            this.m_nPageSize = Convert.ToInt32(oTokens[2]);
            this.m_nStart = Convert.ToInt32(oTokens[3]);
            this.m_nEnd = Convert.ToInt32(oTokens[4]);
            this.m_nSmallChange = Convert.ToInt32(oTokens[5]);
            this.m_nLargeChange = Convert.ToInt32(oTokens[6]);

            for (int i = 7; i < oTokens.Length; i++)
            {
                sResult += oTokens[i];
                if (i < oTokens.Length - 1)
                    sResult += m_cSEP;
            }
            return sResult;
        }

        override public void Render()
        {
            ControlState oState = ControlState.Normal;

            // The first matching state wins: hidden, then disabled or nothing to scroll, then
            // mouse-over, then focus.
            if (Visible == false)
                oState = ControlState.Hidden;
            else if (Enabled == false || m_bShowingThumb == false)
                oState = ControlState.Disabled;
            else if (m_bIsMouseOver == true)
                oState = ControlState.MouseOver;
            else if (m_oForm.ControlWithFocus == this)
                oState = ControlState.Focus;

            // Only the base drawing is skipped when the bar is hidden; the four parts are still
            // drawn, blending toward the Hidden state.
            if (Visible == true)
                base.Render();

            m_oTrackLayer_TextureState.Blend(oState, m_dElapsedTime, 0.8f);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oTrackRect, m_oTrackLayer_TextureState.Current.ToArgb(), m_oTrackLayer_TextureRect);
            m_oLeftArrowLayer_TextureState.Blend(oState, m_dElapsedTime, 0.8f);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oLeftButtonRect, m_oLeftArrowLayer_TextureState.Current.ToArgb(), m_oLeftArrowLayer_TextureRect);
            m_oRightArrowLayer_TextureState.Blend(oState, m_dElapsedTime, 0.8f);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oRightButtonRect, m_oRightArrowLayer_TextureState.Current.ToArgb(), m_oRightArrowLayer_TextureRect);
            m_oThumbLayer_TextureState.Blend(oState, m_dElapsedTime, 0.8f);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oThumbRect, m_oThumbLayer_TextureState.Current.ToArgb(), m_oThumbLayer_TextureRect);
        }

        /// <summary>
        /// Keeps m_nStart &lt;= position &lt;= m_nEnd - page size. With a range of 0..10 and a page
        /// of 4, 8 becomes 6 and -2 becomes 0; if the whole range fits in one page, the position is
        /// set to the start.
        /// </summary>
        protected void Cap() // Clips position at boundaries
        {
            if (m_nPosition < m_nStart || m_nEnd - m_nStart <= m_nPageSize)
                m_nPosition = m_nStart;
            else if (m_nPosition + m_nPageSize > m_nEnd)
                m_nPosition = m_nEnd - m_nPageSize;
        }

        protected void UpdateThumbRectangle()
        {
            if (m_nEnd - m_nStart > m_nPageSize)
            {
                // The width is proportional to the page's share of the range: a 100-pixel track, a
                // range of 0..10 and a page of 4 give 40.
                int nThumbWidth = Math.Max(m_oTrackRect.Width * m_nPageSize / (m_nEnd - m_nStart), m_cMinimumThumbSize);
                int nMaxPosition = m_nEnd - m_nStart - m_nPageSize;
                // Maps positions 0..nMaxPosition onto offsets 0..(track width - thumb width). With
                // the numbers above, position 3 of 6 gives left + 3*60/6 = left + 30, and position
                // 6 puts the thumb's right edge on the track's right edge. nMaxPosition is
                // positive in this branch, so the division is defined.
                m_oThumbRect.Location = new Point(m_oTrackRect.Left + (m_nPosition - m_nStart) *
                    (m_oTrackRect.Width - nThumbWidth) / nMaxPosition, m_oThumbRect.Top);
                m_oThumbRect.Size = new System.Drawing.Size(nThumbWidth, m_oThumbRect.Height);
                m_bShowingThumb = true;
            }
            else
            {
                // With nothing to scroll the thumb gets zero width, so no click falls inside it;
                // Render then uses the Disabled state.
                m_oThumbRect.Width = 0;
                m_bShowingThumb = false;
            }
        }

        public void Scroll(int delta) // Scroll by delta items (positive for right, negative for left)
        {
            // Not clamped until Cap, so a large delta simply lands on the nearest end of the
            // range.
            m_nPosition += delta;
            Cap();
            UpdateThumbRectangle();
        }

        public void SetTrackRange(int startRange, int endRange)
        {
            // The current position is kept if it still fits; otherwise Cap moves it into the new
            // range.
            m_nStart = startRange; m_nEnd = endRange;
            this.Cap();
            UpdateThumbRectangle();
        }

        /// <summary>
        /// The arrows are squares as high as the bar at its ends; the track lies between them.
        /// </summary>
        override public void OnResize()
        {
            // Example: a bar at (0,0) sized 200x16 gives a left arrow of (0,0,16,16), a right
            // arrow of (184,0,16,16) and a track starting at 16 that is 168 wide.
            m_oLeftButtonRect = new Rectangle(Location.X, Location.Y, (int)Size.Y, (int)Size.Y);
            m_oRightButtonRect = new Rectangle(Location.X + (int)Size.X - (int)Size.Y, Location.Y, (int)Size.Y, (int)Size.Y);
            m_oTrackRect = new Rectangle(m_oLeftButtonRect.Right, Location.Y, m_oRightButtonRect.Left - m_oLeftButtonRect.Right, (int)Size.Y);
            m_oThumbRect.Y = Location.Y;
            m_oThumbRect.Height = (int)Size.Y;
            // The thumb depends on the track width, so it is rebuilt whenever the layout changes;
            // before the first OnResize the track rectangle is empty.
            UpdateThumbRectangle();
        }

        override public bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bResult = false;
            // Converts to form space, the space that all the stored rectangles use.
            Point oPt = new Point((int)(vMousePosInControlSpace.X + this.Location.X), (int)(vMousePosInControlSpace.Y + this.Location.Y));

            if (Enabled == true && Visible == true)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                // The arrows step by SmallChange; a click on the thumb itself moves nothing here.
                if (m_oLeftButtonRect.Contains(oPt))
                    Scroll(-m_nSmallChange);
                else if (m_oRightButtonRect.Contains(oPt))
                    Scroll(m_nSmallChange);
                else if (m_oTrackRect.Contains(oPt) && !m_oThumbRect.Contains(oPt))
                {
                    // A click on the track left of the thumb pages left, right of it pages right.
                    if (oPt.X < m_oThumbRect.X)
                        Scroll(-m_nLargeChange);
                    else
                        Scroll(m_nLargeChange);
                }
                // Reports the click as handled whenever the bar is enabled and visible, even if it
                // hit no part.
                bResult = true;
            }

            return bResult;
        }
        #endregion
    }
}
