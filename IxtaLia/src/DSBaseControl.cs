using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.JScript;
using System.Reflection;

namespace IxtaLia
{
    public abstract partial class DSBaseControl
    {
        #region Protected_Statics

        /// <summary>
        /// The key of the shared texture holding form and control graphics.
        /// </summary>
        protected static string m_cFORMTEXTUREKEY = "System_FormAndControlGraphics";

        // Saving and loading constants
        protected static string m_cSEP = "[CSep;]";
        /// <summary>
        /// These are older serialized format tags, and only the 3.2 tag is written by Serialize.
        /// </summary>
        protected static string m_cVERSION_20 = "CtrlVrsn2.0";
        protected static string m_cVERSION_30 = "CtrlVrsn3.0";
        protected static string m_cVERSION_31 = "CtrlVrsn3.1";
        protected static string m_cVERSION_32 = "CtrlVrsn3.2";

        #endregion

        #region Member_Vars

        // Protected Members
        protected double m_dElapsedTime;
        protected double m_dAppTime;
        protected bool m_bIsMouseOver;
        protected DSForms m_oForms;
        protected DSForm m_oForm;
        protected Vector2 m_vSize;
        protected Vector2 m_vPos;
        private string m_sName;
        private string m_sMouseCursorTextureKey;
        private Color m_oFontColor;
        private System.Drawing.Font m_oFont;
        protected DSGraphicsWrapper m_oDSGraphicsWrapper;
        protected Key m_oHotKey;
        protected bool m_bVisible;
        protected object m_oUserData;
        protected bool m_bEnabled;
        protected AnchorStyles m_nAnchorStyle;
        protected string m_sGobBorderKey;

        // Mouse hover members
        private Vector2 m_vMouseHoverLocationInControlSpace;  // Mouse position at the moment it started hovering
        /// <summary>
        /// Both hover times are in seconds, and the event fires only once the hover time strictly
        /// exceeds the required time.
        /// </summary>
        private double m_nTimeMouseHasHovered;   // Amount of time the mouse has hovered over this control in seconds
        private double m_nTimeMouseHasToHover;   // Amount of time the mouse has to hover over this control in seconds before the Hover event will fire
        private bool m_bMouseHoverEventFired;    // Becomes true when the mouse is hovering over this object long enough that the Hover event becomes active

        #endregion

        #region Constructor

        /// <summary>
        /// Every control and form starts visible and enabled, with no border.
        /// </summary>
        protected DSBaseControl()
        {
            m_bVisible = true;
            m_bEnabled = true;
            m_sGobBorderKey = "";
        }

        #endregion

        #region Events

        public event EventHandler MouseWheelMove;
        /// <summary>
        /// Each Raise helper builds its event arguments only when there is at least one subscriber.
        /// </summary>
        protected void RaiseMouseWheelMoveEvent(DSBaseControl oSender, long nDirection)
        {
            DSMouseWheelMoveEventArgs oArgs = null;
            if (MouseWheelMove != null)
            {
                oArgs = new DSMouseWheelMoveEventArgs(nDirection);
                MouseWheelMove(oSender, oArgs);
            }
        } // End of RaiseMouseWheelMoveEvent

        public event EventHandler MouseDown;
        protected void RaiseMouseDownEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, long nButton)
        {
            DSMouseClickEventArgs oArgs = null;
            if (MouseDown != null)
            {
                oArgs = new DSMouseClickEventArgs(vMousePosInControlSpace, nButton);
                MouseDown(oSender, oArgs);
            }
        } // End of RaiseMouseDownEvent

        public event EventHandler MouseUp;
        protected void RaiseMouseUpEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, long nButton)
        {
            DSMouseClickEventArgs oArgs = null;
            if (MouseUp != null)
            {
                oArgs = new DSMouseClickEventArgs(vMousePosInControlSpace, nButton);
                MouseUp(oSender, oArgs);
            }
        } // End of RaiseMouseUpEvent

        public event EventHandler MouseClick;
        protected void RaiseMouseClickEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, long nButton)
        {
            DSMouseClickEventArgs oArgs = null;
            if (MouseClick != null)
            {
                oArgs = new DSMouseClickEventArgs(vMousePosInControlSpace, nButton);
                MouseClick(oSender, oArgs);
            }
        } // End of RaiseMouseClickEvent

        public event EventHandler MouseMove;
        protected void RaiseMouseMoveEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, bool[] baButtons)
        {
            DSMouseMoveEventArgs oArgs = null;
            if (MouseMove != null)
            {
                oArgs = new DSMouseMoveEventArgs(vMousePosInControlSpace, baButtons);
                MouseMove(oSender, oArgs);
            }
        } // End of RaiseMouseMoveEvent

        public event EventHandler MouseEnter;
        protected void RaiseMouseEnterEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, bool[] baButtons)
        {
            DSMouseMoveEventArgs oArgs = null;
            if (MouseEnter != null)
            {
                oArgs = new DSMouseMoveEventArgs(vMousePosInControlSpace, baButtons);
                MouseEnter(oSender, oArgs);
            }
        } // End of RaiseMouseEnterEvent

        public event EventHandler MouseHover;
        protected void RaiseMouseHoverEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace)
        {
            DSMouseMoveEventArgs oArgs = null;
            if (MouseHover != null)
            {
                // Button state is not tracked for hover, so handlers receive null buttons.
                oArgs = new DSMouseMoveEventArgs(vMousePosInControlSpace, null);
                MouseHover(oSender, oArgs);
            }
        } // End of RaiseMouseHoverEvent

        public event EventHandler MouseLeave;
        protected void RaiseMouseLeaveEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, bool[] baButtons)
        {
            DSMouseMoveEventArgs oArgs = null;
            if (MouseLeave != null)
            {
                oArgs = new DSMouseMoveEventArgs(vMousePosInControlSpace, baButtons);
                MouseLeave(oSender, oArgs);
            }
        } // End of RaiseMouseLeaveEvent

        public event EventHandler KeyUp;
        protected void RaiseKeyUpEvent(DSBaseControl oSender, Key oKey, bool[] oState)
        {
            DSKeyEventArgs oArgs = null;
            if (KeyUp != null)
            {
                oArgs = new DSKeyEventArgs(oKey, oState);
                KeyUp(oSender, oArgs);
            }
        } // End of RaiseKeyUpEvent

        public event EventHandler KeyDown;
        protected void RaiseKeyDownEvent(DSBaseControl oSender, Key oKey, bool[] oState)
        {
            DSKeyEventArgs oArgs = null;
            if (KeyDown != null)
            {
                oArgs = new DSKeyEventArgs(oKey, oState);
                KeyDown(oSender, oArgs);
            }
        } // End of RaiseKeyDownEvent

        public event EventHandler DragDrop;
        protected void RaiseDragDropEvent(DSBaseControl oSender)
        {
            DSDragEventArgs oArgs = null;
            if (DragDrop != null)
            {
                // The drag arguments carry the forms collection, so handlers can read the drag
                // data and source from it.
                oArgs = new DSDragEventArgs(oSender, m_oForms);
                DragDrop(oSender, oArgs);
            }
        } // End of RaiseDragDropEvent

        public event EventHandler DragOver;
        protected void RaiseDragOverEvent(DSBaseControl oSender)
        {
            DSDragEventArgs oArgs = null;
            if (DragOver != null)
            {
                oArgs = new DSDragEventArgs(oSender, m_oForms);
                DragOver(oSender, oArgs);
            }
        } // End of RaiseDragOverEvent

        public event EventHandler DragEnter;
        protected void RaiseDragEnterEvent(DSBaseControl oSender)
        {
            DSDragEventArgs oArgs = null;
            if (DragEnter != null)
            {
                oArgs = new DSDragEventArgs(oSender, m_oForms);
                DragEnter(oSender, oArgs);
            }
        } // End of RaiseDragEnterEvent

        public event EventHandler DragLeave;
        protected void RaiseDragLeaveEvent(DSBaseControl oSender)
        {
            DSDragEventArgs oArgs = null;
            if (DragLeave != null)
            {
                oArgs = new DSDragEventArgs(oSender, m_oForms);
                DragLeave(oSender, oArgs);
            }
        } // End of RaiseDragLeaveEvent

        public event EventHandler RenderEvent;
        protected void RaiseRenderEvent(DSBaseControl oSender)
        {
            EventArgs oArgs = null;
            if (RenderEvent != null)
            {
                oArgs = new EventArgs();
                RenderEvent(oSender, oArgs);
            }
        }

        #endregion

        #region Public_Methods

        public virtual void Render()
        {
            // Draw the border if there is one
            DSGobTable oGobTable = null;
            System.Drawing.Rectangle oRect = Rectangle.Empty;
            // A border key must not be null, because its Length is read here. An empty key means
            // no border and no fill, and only the render event is raised.
            if (m_sGobBorderKey.Length > 0) // ie- if there is a border to draw
            {
                // Lookup the gob table information
                oGobTable = DSResourceManager.GetGlobalInstance().GetGobTable(m_sGobBorderKey);
                if (oGobTable != null)
                {
                    // Fill the background. The form adds its own place onscreen; a control's place
                    // on its form is added here, so the fill lies under the control's border.
                    oRect = new System.Drawing.Rectangle((int)oGobTable.BorderFillDiffPoint_Left, (int)oGobTable.BorderFillDiffPoint_Top, (int)(Size.X - oGobTable.BorderFillDiffPoint_Left - oGobTable.BorderFillDiffPoint_Right), (int)(Size.Y - oGobTable.BorderFillDiffPoint_Top - oGobTable.BorderFillDiffPoint_Bottom));
                    if (!(this is DSForm))
                        oRect.Offset(Location.X, Location.Y);
                    if (oGobTable.BorderFillType == enumBorderFillType.Graphic)
                        m_oForm.RenderTexture2D(oGobTable.BorderFillGraphicKey, oRect, oGobTable.BorderFillColor, Rectangle.Empty);
                    else if (oGobTable.BorderFillType == enumBorderFillType.Color)
                        m_oForm.RenderRect2D(oRect, oGobTable.BorderFillColor);
                    // No fill if set to none

                    // Draw the border
                    DrawBorder(oGobTable.BorderGraphicKey[0], oGobTable.BorderGraphicKey[1], oGobTable.BorderGraphicKey[2], oGobTable.BorderGraphicKey[3], oGobTable.BorderGraphicKey[4], oGobTable.BorderGraphicKey[5], oGobTable.BorderGraphicKey[6], oGobTable.BorderGraphicKey[7]);
                }
                else
                {
                    // A key that is set but missing from the loaded gob tables is a hard error on
                    // every frame, not a silent skip.
                    throw new Exception("Unable to find border <" + m_sGobBorderKey + "> in the Gob files loaded.");
                }
            }
            // Subscribers draw after the fill and border, so what they draw appears on top.
            RaiseRenderEvent(this);
        } // End of Render

        public void DrawBorder(string sGraphicKey_UpperLeft, string sGraphicKey_UpperMiddle, string sGraphicKey_UpperRight, string sGraphicKey_MiddleLeft, string sGraphicKey_MiddleRight, string sGraphicKey_LowerLeft, string sGraphicKey_LowerMiddle, string sGraphicKey_LowerRight)
        {
            // Sizes are truncated to whole pixels, so a width of 99.7 becomes 99. A control's
            // Location is on its form, so the form's place onscreen is added.
            System.Drawing.Rectangle oRect = new System.Drawing.Rectangle(Location.X, Location.Y, (int)Size.X, (int)Size.Y);
            if (!(this is DSForm))
                oRect.Offset(m_oForm.Location.X, m_oForm.Location.Y);

            // Render the border
            this.DSGraphicsWrapper.RenderBorder(oRect, sGraphicKey_UpperLeft, sGraphicKey_UpperMiddle, sGraphicKey_UpperRight, sGraphicKey_MiddleLeft, sGraphicKey_MiddleRight, sGraphicKey_LowerLeft, sGraphicKey_LowerMiddle, sGraphicKey_LowerRight);
        } // End of DrawBorder

        public virtual string GetCurrentCursorTextureKey(Vector2 vMousePosInControlSpace)
        {
            return m_sMouseCursorTextureKey;
        } // End of GetCurrentCursorTextureKey

        public virtual void FrameMove(double dElapsedTime, double dAppTime)
        {
            DSBaseControl oFormUnderCursor = null;
            // This is the cursor position in control space, taken by subtracting the control's
            // location. A cursor at (110,40) over a control at (100,30) gives (10,10).
            Vector2 vMouseLocation = new Vector2(m_oForms.DSInputWrapper.MouseCursor.X - Location.X, m_oForms.DSInputWrapper.MouseCursor.Y - Location.Y);

            m_dElapsedTime = dElapsedTime;
            m_dAppTime = dAppTime;

            // Is this control not visible, or is the mouse not over us, or is the mouse outside of our bounding box
            if (!Visible || !ContainsPoint(new Point((int)m_oForms.DSInputWrapper.MouseCursor.X, (int)m_oForms.DSInputWrapper.MouseCursor.Y)) || (vMouseLocation - m_vMouseHoverLocationInControlSpace).Length() > 10)
            {   // Yes
                m_nTimeMouseHasHovered = 0;
                // The new anchor point is stored in control space, so a later frame measures drift
                // from here. Without this, the 10-unit check would compare against a stale spot
                // and never settle.
                m_vMouseHoverLocationInControlSpace = vMouseLocation;
                m_bMouseHoverEventFired = false;
                return;
            }

            // Who is the control directly underneath the mouse
            oFormUnderCursor = m_oForms.GetFormAt(m_oForms.DSInputWrapper.MouseCursor);

            // Increment the amount of time the mouse has stayed here, regardless if it is the control directly under the cursor
            m_nTimeMouseHasHovered += dElapsedTime;

            // Has the mouse hovered over us long enough for a OnMouseHover event to fire
            if (m_nTimeMouseHasHovered > m_nTimeMouseHasToHover && !m_bMouseHoverEventFired && oFormUnderCursor == this)
            {   // yes
                m_bMouseHoverEventFired = true;
                // Handlers receive the position where hovering began, not the current cursor
                // position.
                OnMouseHover(m_vMouseHoverLocationInControlSpace);
            }
        } // End of FrameMove

        public virtual void SetFocus()
        {
            // This requires the control to be attached to a form, since m_oForm must not be null.
            m_oForm.SetFocus(this);
        }

        public virtual void DoDragDrop(object oData)
        {
            // Starting a drag makes this control both the source and the first drop target. A
            // release with no movement therefore drops onto the control that started the drag.
            m_oForms.DragAndDropInProgress = true;
            m_oForms.DragAndDropData = oData;
            m_oForms.CurrentlyDragAndDropOver = this;
            m_oForms.DragAndDropSourceControl = this;
        }

        public virtual void OnDragOver()
        { // Control is being dragged over by the mouse
            RaiseDragOverEvent(this);
        }

        public virtual void OnDragLeave()
        { // Control was being dragged over by the mouse, but the mouse has moved past us
            RaiseDragLeaveEvent(this);
        }

        public virtual void OnDragEnter()
        { // Control is now being dragged over by the mouse, even though it wasn't before
            RaiseDragEnterEvent(this);
        }

        public virtual void OnDragDrop()
        { // Control received a drag and drop event
            RaiseDragDropEvent(this);
            // This runs after handlers have run, so DragAndDropData is still set while they read
            // it. Only the in-progress flag is cleared here, and the data and source control are
            // left as they were.
            m_oForms.DragAndDropInProgress = false;
        }
        
        public virtual bool OnMouseWheelMove(long nDirection)
        { // Return true to disable the forms from handling the mouse wheel
            // The base handlers always return false, so the forms still process the message.
            // Overrides return true to stop that.
            bool bHandledEvent = false;

            // Call event
            RaiseMouseWheelMoveEvent(this, nDirection);

            return bHandledEvent;
        } // End of OnMouseWheelMove

        public virtual bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        { // Return true to disable the forms from handling the mouse clicking message
            bool bHandledEvent = false;

            // Call event
            RaiseMouseDownEvent(this, vMousePosInControlSpace, nButton);

            return bHandledEvent;
        } // End of OnMouseDown

        public virtual bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
        { // Return true to disable the forms from handling the mouse clicking message
            bool bHandledEvent = false;

            // Call event
            RaiseMouseUpEvent(this, vMousePosInControlSpace, nButton);

            // A release during a drag delivers the drop to whatever control or form the drag is
            // currently over, and to this control only when nothing is recorded. Disabled controls
            // never deliver drops.
            if (m_oForms.DragAndDropInProgress && !bHandledEvent && m_bEnabled == true)
            { // Maybe the control below the cursor received it
                if (m_oForms.CurrentlyDragAndDropOver != null)
                {
                    // Forms and controls are told apart by the full name of their bottom-most base
                    // type. Renaming DSForm or moving it to another namespace would send forms
                    // down the control cast instead.
                    if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
                        ((DSForm)m_oForms.CurrentlyDragAndDropOver).OnDragDrop();
                    else
                        ((DSBaseControl)m_oForms.CurrentlyDragAndDropOver).OnDragDrop();
                }
                else
                { // Give it to us
                    OnDragDrop();
                }
            }

            return bHandledEvent;
        } // End of OnMouseUp

        public virtual bool OnMouseClick(Vector2 vMousePosInControlSpace, long nButton)
        { // Return true to disable the forms from handling the mouse clicking message
            bool bHandledEvent = false;

            // Call event
            RaiseMouseClickEvent(this, vMousePosInControlSpace, nButton);

            return bHandledEvent;
        } // End of OnMouseClick

        public virtual bool OnMouseMove(Vector2 vMousePosInControlSpace, bool[] baButtons)
        { // Return true to disable the forms from handling the mouse moving message       
            bool bHandledEvent = false;

            // Call event
            RaiseMouseMoveEvent(this, vMousePosInControlSpace, baButtons);

            // Do a state change
            if (!bHandledEvent)
            {
                // Leave is sent to the old target before Enter is sent to this one, and
                // CurrentlyMovingOver is updated last. The previous target receives this control's
                // control-space position, not its own.
                if (m_oForms.CurrentlyMovingOver != this)
                {   // Need to leave current object, and enter this object
                    if (m_oForms.CurrentlyMovingOver != null)
                    { // Tell the current object that the mouse is leaving
                        if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyMovingOver.GetType()).FullName == "IxtaLia.DSForm")
                            ((DSForm)m_oForms.CurrentlyMovingOver).OnMouseLeave(vMousePosInControlSpace, baButtons);
                        else
                            ((DSBaseControl)m_oForms.CurrentlyMovingOver).OnMouseLeave(vMousePosInControlSpace, baButtons);
                    }

                    // Tell ourselves that the mouse is entering
                    OnMouseEnter(vMousePosInControlSpace, baButtons);

                    m_oForms.CurrentlyMovingOver = this;
                }

                // Do a drag-enter drag-leave statechange
                if (m_oForms.DragAndDropInProgress)
                { // Was it the same as last time?
                    if (m_oForms.CurrentlyDragAndDropOver == this)
                    { // Yes
                        OnDragOver();
                    }
                    else
                    { // Nope
                        // This assumes CurrentlyDragAndDropOver is non-null while a drag is in
                        // progress. DoDragDrop always sets it, so that holds as long as nothing
                        // else clears it mid-drag.
                        if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
                            ((DSForm)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();
                        else
                            ((DSBaseControl)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();

                        // The target is switched before DragEnter is raised, so Enter handlers
                        // already see this control as the current drop target.
                        m_oForms.CurrentlyDragAndDropOver = this;

                        OnDragEnter();
                    }
                }
            }

            return bHandledEvent;
        } // End of OnMouseMove

        public virtual bool OnMouseEnter(Vector2 vMousePosInControlSpace, bool[] baButtons)
        { // Return true to disable the forms from handling the mouse entering message
            bool bHandledEvent = false;
            m_bIsMouseOver = true;

            // Call event
            RaiseMouseEnterEvent(this, vMousePosInControlSpace, baButtons);

            return bHandledEvent;
        } // End of OnMouseEnter

        public virtual bool OnMouseHover(Vector2 vMousePosInControlSpace)
        { // Return true to disable the forms from handling the mouse hovering message
            bool bHandledEvent = false;

            // Call event
            RaiseMouseHoverEvent(this, vMousePosInControlSpace);

            return bHandledEvent;
        } // End of OnMouseHover

        public virtual bool OnMouseLeave(Vector2 vMousePosInControlSpace, bool[] baButtons)
        { // Return true to disable the forms from handling the mouse leaving message
            bool bHandledEvent = false;
            m_bIsMouseOver = false;

            // Call event
            RaiseMouseLeaveEvent(this, vMousePosInControlSpace, baButtons);

            return bHandledEvent;
        } // End of OnMouseLeave

        public virtual bool OnKeyDown(Key oKey, bool[] oState)
        { // Return true to disable the forms from handling the keydown message
            bool bHandledEvent = false;

            // Call event
            RaiseKeyDownEvent(this, oKey, oState);

            return bHandledEvent;
        } // End of OnKeyDown

        public virtual bool OnKeyUp(Key oKey, bool[] oState)
        { // Return true to disable the forms from handling the keyup message
            bool bHandledEvent = false;

            // Call event
            RaiseKeyUpEvent(this, oKey, oState);

            return bHandledEvent;
        } // End of OnKeyUp

        public virtual string Serialize()
        { // Turn the object into a string
            string sString = "";

            // Place the information into the list in the EXACT ORDER that the DeSerialize method looks!
            sString = m_cVERSION_32 + m_cSEP +          // Serialize version
                m_sName + m_cSEP +                      // Name
                m_vSize.X.ToString() + m_cSEP +         // Size-X
                m_vSize.Y.ToString() + m_cSEP +         // Size-Y
                m_vPos.X.ToString() + m_cSEP +          // Pos-X
                m_vPos.Y.ToString() + m_cSEP +          // Pos-Y
                Visible.ToString() + m_cSEP +           // Visibility
                Enabled.ToString() + m_cSEP +           // Enabled
                System.Convert.ToInt64(m_nAnchorStyle).ToString() + m_cSEP +    // Anchor-Style
                m_sGobBorderKey + m_cSEP +              // Gob border key
                m_nTimeMouseHasToHover.ToString() + m_cSEP + // Mouse hover time
                m_oFontColor.ToArgb().ToString() + m_cSEP;   // Font color

            // Font members
            if (m_oFont == null)
                sString += "" + m_cSEP + "" + m_cSEP + ""; // 3 blank spots
            else
                sString += m_oFont.Name + m_cSEP + m_oFont.Size.ToString() + m_cSEP + System.Convert.ToInt32(m_oFont.Style).ToString();
                
            return sString;
        } // End of Serialize

        /// <summary>
        /// Reads back what Serialize wrote, and returns the fields that follow the base ones, joined
        /// by the separator, for the derived control to read.
        /// </summary>
        public virtual string DeSerialize(string sRecord)
        {
            string sResult = "";
            string[] oTokens = DSMisc.Split(sRecord, m_cSEP);

            m_sName = oTokens[1];
            m_vSize = new Vector2(System.Convert.ToSingle(oTokens[2]), System.Convert.ToSingle(oTokens[3]));
            m_vPos = new Vector2(System.Convert.ToSingle(oTokens[4]), System.Convert.ToSingle(oTokens[5]));
            m_bVisible = System.Convert.ToBoolean(oTokens[6]);
            m_bEnabled = System.Convert.ToBoolean(oTokens[7]);
            m_nAnchorStyle = (AnchorStyles)System.Convert.ToInt32(oTokens[8]);
            m_sGobBorderKey = oTokens[9];
            m_nTimeMouseHasToHover = System.Convert.ToDouble(oTokens[10]);
            // A colour never set was written as 0; it is skipped so the control keeps its own.
            if (System.Convert.ToInt32(oTokens[11]) != 0)
                FontColor = Color.FromArgb(System.Convert.ToInt32(oTokens[11]));
            if (oTokens[12].Length > 0)
                m_oFont = new System.Drawing.Font(oTokens[12], System.Convert.ToSingle(oTokens[13]), (FontStyle)System.Convert.ToInt32(oTokens[14]));

            for (int i = 15; i < oTokens.Length; i++)
            {
                sResult += oTokens[i];
                if (i < oTokens.Length - 1)
                    sResult += m_cSEP;
            }

            return sResult;
        } // End of DeSerialize

        /// <summary>
        /// A copy is a new instance of the same runtime type, round-tripped through Serialize and
        /// DeSerialize. Only serialized state carries over, so events, UserData, HotKey, cursor key
        /// and graphics wrapper are not copied.
        /// </summary>
        public virtual DSBaseControl Copy()
        { // Create a new instance of this DSBaseControl
            string sTemp = "";
            object[] oParams = null;
            Assembly oAssembly = null;
            Type oFormType = null;
            Type oParentType = null;
            DSBaseControl oNewObj = null;

            // Get the type of ourselves
            oParentType = this.GetType();
            // The assembly that defines our type, whatever its name
            oAssembly = oParentType.Assembly;
            // Get the type of the form from this assembly
            oFormType = oAssembly.GetType(oParentType.FullName);
            // Create our params
            oParams = new Object[2];
            oParams[0] = this.Forms;
            oParams[1] = this.Form;
            // Create a new object of that type
            oNewObj = (DSBaseControl)Activator.CreateInstance(oFormType, oParams);

            // Serialize this object to a string
            sTemp = this.Serialize();
            // De-serialize it onto the new object
            oNewObj.DeSerialize(sTemp);
            // Send that object back to the caller!       
            return oNewObj;
        } // End of Copy

        #endregion

        #region Public_Virtuals

        public virtual void OnInitialize()
        { // Control is being created for the first time
        } // End of OnInitialize

        public virtual void OnResize()
        { // Control was just resized
        } // End of OnResize

        /// <summary>
        /// Controls refuse focus unless a subclass overrides this.
        /// </summary>
        public virtual bool CanHaveFocus
        {
            get { return false; }
        }

        public virtual void OnFocusIn()
        {
        } // End of OnFocusIn

        public virtual void OnFocusOut()
        {
        } // End of OnFocusOut

        public virtual void OnHotKey()
        {
        } // End of OnHotKey

        public virtual bool ContainsPoint(Point oPointInFormSpace)
        { // Returns true if the point is within the control
            // Edges are inclusive, so a point exactly at Pos + Size still counts as inside. A
            // control at 10 with width 20 contains both 10 and 30.
            if (oPointInFormSpace.X < m_vPos.X || oPointInFormSpace.Y < m_vPos.Y || oPointInFormSpace.X > m_vPos.X + m_vSize.X || oPointInFormSpace.Y > m_vPos.Y + m_vSize.Y)
                return false;
            else
                return true;
        } // End of ContainsPoint

        #endregion

        #region Properties

        public virtual bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }

        public virtual bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        } // End of Visible

        public virtual int Top
        {
            get { return (int)m_vPos.Y; }
            set { m_vPos.Y = value; }
        } // End of Top

        public virtual int Left
        {
            get { return (int)m_vPos.X; }
            set { m_vPos.X = value; }
        } // End of Left

        public virtual int Right
        {
            // The right and bottom edges are truncated after adding, so a position of 10.6 with a
            // size of 5.6 gives 16.
            get { return (int)(m_vPos.X + m_vSize.X); }
        }

        public virtual int Bottom
        {
            get { return (int)(m_vPos.Y + m_vSize.Y); }
        }

        public virtual System.Drawing.Point Location
        {
            get { Point oPt = new Point((int)m_vPos.X, (int)m_vPos.Y); return oPt; }
            // Changing Location calls OnResize, but setting Top or Left alone does not.
            set { m_vPos.X = value.X; m_vPos.Y = value.Y; OnResize(); }
        }

        public virtual Vector2 Size
        {
            get { return m_vSize; }
            set { m_vSize = value; OnResize(); }
        } // End of Size

        private Vector2 Pos
        {
            get { return m_vPos; }
            set { m_vPos = value; OnResize(); }
        } // End of Pos

        public virtual String Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        } // End of Name

        public virtual string MouseCursorTextureKey
        {
            get { return m_sMouseCursorTextureKey; }
            set { m_sMouseCursorTextureKey = value; }
        } // End of MouseCursorTextureKey

        public virtual Color FontColor
        {
            get { return m_oFontColor; }
            set { m_oFontColor = value; }
        } // End of FontColor

        public virtual System.Drawing.Font Font
        {
            get { return m_oFont; }
            set { m_oFont = value; }
        } // End of Font

        public virtual DSGraphicsWrapper DSGraphicsWrapper
        {
            get { return m_oDSGraphicsWrapper; }
            set { m_oDSGraphicsWrapper = value; }
        } // End of DSGraphicsWrapper

        public virtual double ElapsedTime
        {
            get { return m_dElapsedTime; }
        } // End of ElapsedTime

        public virtual double AppTime
        {
            get { return m_dAppTime; }
        } // End of AppTime

        public virtual Key HotKey
        {
            get { return m_oHotKey; }
            set { m_oHotKey = value; }
        } // End of HotKey

        public virtual object UserData
        {
            get { return m_oUserData; }
            set { m_oUserData = value; }
        } // End of UserData

        public virtual DSForms Forms
        {
            get { return m_oForms; }
            set { m_oForms = value; }
        } // End of Forms

        public virtual DSForm Form
        {
            get { return m_oForm; }
            set { m_oForm = value; }
        } // End of Form

        public virtual AnchorStyles Anchor
        {
            get { return m_nAnchorStyle; }
            set { m_nAnchorStyle = value; }
        } // End of Anchor

        public virtual String GobBorderKey
        {
            get { return m_sGobBorderKey; }
            set { m_sGobBorderKey = value; }
        } // End of GobBorderKey

        // Mouse hover timer
        public virtual double TimeMouseHasToHover
        {
            get { return m_nTimeMouseHasToHover; }
            set { m_nTimeMouseHasToHover = value; }
        }
        #endregion
    }
}
