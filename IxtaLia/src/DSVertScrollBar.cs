using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using System.Drawing;

namespace IxtaLia
{
    /// <summary>
    /// A vertical bar over the item range [start, end) showing a page of items starting at the
    /// position.
    /// </summary>
    public class DSVertScrollBar : DSBaseControl
    {
        #region CONSTANTS
        public const int m_cTrackLayer = 0;
        public const int m_cUpButtonLayer = 1;
        public const int m_cDownButtonLayer = 2;
        public const int m_cThumbLayer = 3;
        protected const int m_cMinimumThumbSize = 8;

        #endregion

        #region OBJECTS
        protected BlendColor m_oTrackLayer_TextureState;
        protected BlendColor m_oUpArrowLayer_TextureState;
        protected BlendColor m_oDownArrowLayer_TextureState;
        protected BlendColor m_oThumbLayer_TextureState;

        protected System.Drawing.Rectangle m_oTrackLayer_TextureRect;
        protected System.Drawing.Rectangle m_oUpArrowLayer_TextureRect;
        protected System.Drawing.Rectangle m_oDownArrowLayer_TextureRect;
        protected System.Drawing.Rectangle m_oThumbLayer_TextureRect;
        #endregion

        #region VARIABLES
        // ARROW BUTTON STEPS
        private int m_nSmallChange;		// Step value for increasing/decreasing with scroll wheel and up/down arrow press
        private int m_nLargeChange;	    // Step value for increasing/decreasing with page-up/page-down

        /// <summary>
        /// Kept in step with the thumb height by UpdateThumbRectangle and drawn as Disabled when
        /// false.
        /// </summary>
        protected bool m_bShowingThumb; // Whether or not the thumb is showing because the page size extends beyond trackstart/trackend 
        protected Rectangle m_oUpButtonRect;  // Rectangle corresponding to the up button
        protected Rectangle m_oDownButtonRect;// Rectangle corresponding to the down button
        protected Rectangle m_oTrackRect;     // Rectangle corresponding to the 'track' or 'groove'
        protected Rectangle m_oThumbRect; // Rectangle corresponding to the thumb
        protected int m_nPosition;			// Position of the first displayed item
        protected int m_nPageSize;		// How many items are displayable in one page
        protected int m_nStart;			// First item
        protected int m_nEnd;			// Last item
        private int m_nThumbOffsetY;	// Y-Offset of the mouse position from the top of the thumb

        private bool m_bIsDragging; // Whether or not the slider is being dragged
        #endregion

        #region EVENTARGS

        #endregion

        #region PROPERTIES
        /// <summary>
        /// The Track range is defined by the start & end parameters.
        /// </summary>
        public int StartRange
        {
            get { return m_nStart; }
        }

        /// <summary>
        /// The Track range is defined by the start & end parameters.
        /// </summary>
        public int EndRange
        {
            get { return m_nEnd; }
        }

        /// <summary>
        /// The current first item displayed to the User.
        /// </summary>
        public int TrackPosition
        {
            get { return m_nPosition; }
            set
            {
                m_nPosition = value;
                Cap();
                UpdateThumbRectangle();
            }
        }

        /// <summary>
        /// The maximum number of items that can be displayed at one time.
        /// </summary>
        public int PageSize
        {
            get { return m_nPageSize; }
            set
            {
                m_nPageSize = value;
                Cap();
                UpdateThumbRectangle();
            }
        }

        /// <summary>
        /// The number of items to scroll up/down when the Arrow Buttons are used.
        /// </summary>
        public int SmallChange
        {
            get { return m_nSmallChange; }
            set { m_nSmallChange = value; }
        }

        /// <summary>
        /// The number of items to scroll up/down when the Paging keys or Scroll Wheel is used.
        /// </summary>
        public int LargeChange
        {
            get { return m_nLargeChange; }
            set { m_nLargeChange = value; }
        }
        #endregion

        #region CONSTRUCTOR
        public DSVertScrollBar(DSForms oForms, DSForm oForm)
        {
            m_oForms = oForms;
            m_oForm = oForm;

            m_oTrackLayer_TextureRect = new Rectangle(160, 32, 16, 32);
            m_oUpArrowLayer_TextureRect = new Rectangle(176, 32, 16, 16);
            m_oDownArrowLayer_TextureRect = new Rectangle(192, 32, 16, 16);
            m_oThumbLayer_TextureRect = new Rectangle(208, 32, 16, 32);

            m_oTrackLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oUpArrowLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oDownArrowLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oThumbLayer_TextureState.Initialize(DSForm.WhiteColorValue);

            m_nPageSize = 1;
            m_nSmallChange = 1;
            m_nLargeChange = 1;
        }
        #endregion

        #region METHODS
        override public String Serialize()
        {
            String sRecord = "";

            // Field order must match the token indexes read back in DeSerialize.
            sRecord = base.Serialize() + m_cSEP +
                      this.m_bShowingThumb.ToString() + m_cSEP +
                      this.m_nPosition.ToString() + m_cSEP +
                      this.m_nPageSize.ToString() + m_cSEP +
                      this.m_nStart.ToString() + m_cSEP +
                      this.m_nEnd.ToString() + m_cSEP +
                      this.m_nSmallChange.ToString() + m_cSEP +
                      this.m_nLargeChange.ToString();

            return sRecord;
        }

        override public String DeSerialize(String sRecord)
        {
            String sResult = "";
            String sBase = "";
            String[] oTokens = null;
            int nIndex = 5;

            sBase = base.DeSerialize(sRecord);
            oTokens = DSMisc.Split(sBase, m_cSEP);

            this.m_bShowingThumb = Convert.ToBoolean(oTokens[0]);
            this.m_nPosition = Convert.ToInt32(oTokens[1]);
            this.m_nPageSize = Convert.ToInt32(oTokens[2]);
            this.m_nStart = Convert.ToInt32(oTokens[3]);
            this.m_nEnd = Convert.ToInt32(oTokens[4]);
            // Records with 7 or more tokens after the base part carry the small and large step
            // values; shorter ones keep the current steps and the trailing data starts at index 5.
            if (oTokens.Length > 6)
            {
                this.m_nSmallChange = Convert.ToInt32(oTokens[5]);
                this.m_nLargeChange = Convert.ToInt32(oTokens[6]);
                nIndex = 7;
            }

            for (int i = nIndex; i < oTokens.Length; i++)
            {
                sResult += oTokens[i];
                if (i < oTokens.Length - 1)
                {
                    sResult += m_cSEP;
                }
            }

            return sResult;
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
            else if (Enabled == false || m_bShowingThumb == false)
            {
                oState = ControlState.Disabled;
            }
            else if (m_bIsMouseOver == true)
            {
                oState = ControlState.MouseOver;
            }
            else if (m_oForm.ControlWithFocus == this)
            {
                oState = ControlState.Focus;
            }

            if (Visible == true)
            {
                base.Render();
            }

            // The scroll bar never picks Pressed, so it always fades at 0.8.
            if (oState == ControlState.Pressed)
            {
                fAlphaChangeSpeed = 0.0f;
            }
            else
            {
                fAlphaChangeSpeed = 0.8f;
            }

            // Blend current color
            m_oTrackLayer_TextureState.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);

            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oTrackRect, m_oTrackLayer_TextureState.Current.ToArgb(), m_oTrackLayer_TextureRect);

            m_oUpArrowLayer_TextureState.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);

            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oUpButtonRect, m_oUpArrowLayer_TextureState.Current.ToArgb(), m_oUpArrowLayer_TextureRect);

            m_oDownArrowLayer_TextureState.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);

            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oDownButtonRect, m_oDownArrowLayer_TextureState.Current.ToArgb(), m_oDownArrowLayer_TextureRect);

            m_oThumbLayer_TextureState.Blend(oState, m_dElapsedTime, fAlphaChangeSpeed);

            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oThumbRect, m_oThumbLayer_TextureState.Current.ToArgb(), m_oThumbLayer_TextureRect);
        }

        protected void Cap() // Clips position at boundaries
        {
            // Pins to the start when the whole range fits in one page, so nothing can be scrolled.
            if (m_nPosition < m_nStart || m_nEnd - m_nStart <= m_nPageSize)
            {
                m_nPosition = m_nStart;
            }
            else if (m_nPosition + m_nPageSize > m_nEnd)
            {
                // Keeps the last page full; e.g. start 0, end 100, page 10 and position 95 becomes
                // 90.
                m_nPosition = m_nEnd - m_nPageSize;
            }
        }

        protected void UpdateThumbRectangle()
        {
            // The guard also keeps nMaxPosition above zero, so the division below cannot divide by
            // zero.
            if (m_nEnd - m_nStart > m_nPageSize)
            {
                // Thumb height is proportional to the visible fraction but never below the
                // minimum; e.g. track 200, page 10, range 100 gives 20.
                int nThumbHeight = Math.Max(m_oTrackRect.Height * m_nPageSize / (m_nEnd - m_nStart), m_cMinimumThumbSize);
                int nMaxPosition = m_nEnd - m_nStart - m_nPageSize;
                // Maps position onto the free track space; e.g. position 45, max 90, track 200,
                // thumb 20 gives top + 90.
                m_oThumbRect.Location = new Point(m_oThumbRect.Left, m_oTrackRect.Top + (m_nPosition - m_nStart) *
                    (m_oTrackRect.Height - nThumbHeight) / nMaxPosition);
                m_oThumbRect.Size = new System.Drawing.Size(m_oThumbRect.Width, nThumbHeight);
                m_bShowingThumb = true;
            }
            else
            {
                // No content to scroll
                m_oThumbRect.Height = 0;
                m_bShowingThumb = false;
            }
        }

        public void Scroll(int delta) // Scroll by nDelta items (positive for down, negative for up)
        {
            // Perform scroll
            m_nPosition += delta;

            // Cap position
            Cap();

            // Update thumb rectangle
            UpdateThumbRectangle();
        }

        /// <summary>
        /// Sets the bar to ShowItem {int Item}
        /// </summary>
        public void ShowItem(int index)
        {
            // Cap lower range.
            if (index < 0)
            {
                // Clamps to 0, not to the start of the range.
                index = 0;
            }

            // Cap upper range.
            if (index >= m_nEnd)
            {
                // The last valid item is one below the end of the range.
                index = m_nEnd - 1;
            }

            // Adjust position
            if (m_nPosition > index)
            {
                m_nPosition = index;
            }
            else if (m_nPosition + m_nPageSize <= index)
            {
                // Scrolls just far enough that the item sits on the last row of the page; e.g.
                // page 10, index 25 gives position 16.
                m_nPosition = index - m_nPageSize + 1;
            }

            // Update thumb rectangle
            UpdateThumbRectangle();
        }

        /// <summary>
        /// The Track Range is defined by the startrange and endrange parameters
        /// The current first item and paging are set after this method call, by setting TrackPosition and PageSize
        /// </summary>
        public void SetTrackRange(int startRange, int endRange)
        {
            // Position is re-capped against the new range before the thumb is recomputed, because
            // the thumb maths assumes a capped position.
            m_nStart = startRange; m_nEnd = endRange;
            this.Cap();
            UpdateThumbRectangle();
        }

        override public bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                // Check for click on up button
                if (m_oUpButtonRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X), (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                {
                    m_nPosition -= m_nSmallChange;
                    m_nPosition = DSMisc.Max(m_nStart, m_nPosition);
                    UpdateThumbRectangle();
                }
                else
                // Check for click on down button
                    if (m_oDownButtonRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X), (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                    {
                        m_nPosition += m_nSmallChange;
                        // Kept on the last page, and at the start when the page exceeds the range.
                        m_nPosition = DSMisc.Max(m_nStart, DSMisc.Min(m_nEnd - m_nPageSize, m_nPosition));
                        UpdateThumbRectangle();
                    }
                    else
                    // Check for click on thumb
                        if (m_oThumbRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X), (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                        {
                            m_bIsDragging = true;
                            // Remembers where inside the thumb the grab happened so a drag keeps
                            // that offset.
                            m_nThumbOffsetY = (int)vMousePosInControlSpace.Y - m_oThumbRect.Top;
                        }
                        else
                        // Check for click on track in thumb position (the rectangles are in form space)
                            if (m_oThumbRect.Left <= vMousePosInControlSpace.X + this.Location.X && m_oThumbRect.Right > vMousePosInControlSpace.X + this.Location.X)
                            {
                                if (m_oThumbRect.Top > vMousePosInControlSpace.Y + this.Location.Y && m_oTrackRect.Top <= vMousePosInControlSpace.Y + this.Location.Y)
                                {
                                    // Pages by one less than a page so one item stays in view
                                    // across the jump.
                                    Scroll(-(m_nPageSize - 1));
                                }
                                else if (m_oThumbRect.Bottom <= vMousePosInControlSpace.Y + this.Location.Y && m_oTrackRect.Bottom > vMousePosInControlSpace.Y + this.Location.Y)
                                {
                                    Scroll(m_nPageSize - 1);
                                }
                            }
                            else if (m_oTrackRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X), (int)(vMousePosInControlSpace.Y + this.Location.Y))) // Check for click on track
                            {
                                if ((int)(vMousePosInControlSpace.Y + this.Location.Y) < m_oThumbRect.Y)
                                {
                                    m_nPosition -= m_nLargeChange;
                                    m_nPosition = DSMisc.Max(m_nStart, m_nPosition);
                                }
                                else
                                {
                                    m_nPosition += m_nLargeChange;
                                    // This branch changes position without refreshing the thumb;
                                    // it moves on the next mouse up, which calls
                                    // UpdateThumbRectangle.
                                    m_nPosition = DSMisc.Max(m_nStart, DSMisc.Min(m_nEnd - m_nPageSize, m_nPosition));
                                }
                            }
                // The press is reported as handled even when it hit none of the parts.
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// The arrows are squares as wide as the bar at its ends; the track lies between them. All
        /// the rectangles are in form space.
        /// </summary>
        override public void OnResize()
        {
            m_oUpButtonRect = new Rectangle(Location.X, Location.Y, (int)Size.X, (int)Size.X);
            m_oDownButtonRect = new Rectangle(Location.X, Location.Y + (int)Size.Y - (int)Size.X, (int)Size.X, (int)Size.X);
            m_oTrackRect = new Rectangle(Location.X, m_oUpButtonRect.Bottom, (int)Size.X, m_oDownButtonRect.Top - m_oUpButtonRect.Bottom);
            m_oThumbRect.X = Location.X;
            m_oThumbRect.Width = (int)Size.X;
            UpdateThumbRectangle();
        }

        override public bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bResult = false;

            if (Enabled == true && Visible == true)
            {
                base.OnMouseUp(vMousePosInControlSpace, nButton);

                // Any mouse up inside the control ends a drag.
                m_bIsDragging = false;

                bResult = true;

                UpdateThumbRectangle();
            }
            return bResult;
        }
        #endregion
    }
}
