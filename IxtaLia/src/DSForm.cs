/*
 * Holds a form's child controls in a SortedList keyed by control name. It draws, updates and
 * hit-tests those controls in sorted-name order, so the name decides both draw order and which
 * overlapping control wins a click. Mouse and key input comes in form space, and each point is
 * turned into control space by subtracting the control's Location before it is passed on. Hover
 * and drag-and-drop targets are recorded on the shared DSForms object, so several forms coordinate
 * through it. The first Render or FrameMove runs OnInitialize and then OnResize once. Serialize
 * and DeSerialize flatten the form and its controls to and from a separator-delimited string.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using IxtaLia;
namespace IxtaLia
{
    /// <summary>
    /// A DSBaseControl that also acts as a container: most input handlers first raise the form's
    /// own event and then forward the input to one chosen child control.
    /// </summary>
    public class DSForm:DSBaseControl
    {
        #region Delegates and Events
        /// <summary>
        /// Raised by Render after the controls have been drawn; RenderPreEvent is raised after the
        /// form's base rendering but before any control is drawn.
        /// </summary>
        public event EventHandler RenderPostEvent;
        public event EventHandler RenderPreEvent;
        /// <summary>
        /// Builds an EventArgs only when a handler is attached; with no subscribers nothing is
        /// allocated or called.
        /// </summary>
        protected void RaiseRenderPostEvent(DSBaseControl oSender)        {            EventArgs oArgs = null;
            if (RenderPostEvent != null)
            {
                oArgs = new EventArgs();
                RenderPostEvent(oSender, oArgs);
            }
        }
        protected void RaiseRenderPreEvent(DSBaseControl oSender)
        {
            EventArgs oArgs = null;

            if (RenderPreEvent != null)
            {
                oArgs = new EventArgs();
                RenderPreEvent(oSender, oArgs);
            }
        }
        #endregion
        #region Variables
        /// <summary>
        /// Plain text kept by the Text property; the form's own code does not read it.
        /// </summary>
        private string              m_sText                 = "";
        /// <summary>
        /// Set by the Location, Top and Left setters. While false, OnInitialize places the form by
        /// FormStartPosition. OnInitialize itself assigns Location, so after the first placement
        /// this becomes true and later initializations keep the position.
        /// </summary>
        private bool                m_bUserSetLocation      = false;
        /// <summary>
        /// Re-entrancy guard for the Size setter, so that an OnResize which sets Size again does
        /// not recurse.
        /// </summary>
        private bool                m_bInOnResize           = false;
        /// <summary>
        /// The separator characters below delimit the flattened record. Field text and control data
        /// must not contain them, or the split in DeSerialize puts tokens in the wrong slots.
        /// </summary>
        protected static string     m_cFORMSEP              = ((char)187).ToString();   // Between different forms
        protected static string     m_cCTRLSEP              = ((char)172).ToString();   // Between different controls
        protected static string     m_cVERSION              = ((char)181).ToString();
        /// <summary>
        /// Written as token 0 by Serialize; DeSerialize starts reading at token 1 and does not
        /// check this marker.
        /// </summary>
        protected static string     m_cVERSION_20           = ((char)182).ToString();
        /// <summary>
        /// The key is the control's Name, and SortedList.Add throws on a duplicate key. The index
        /// order used by every loop in this class is therefore the sorted-name order.
        /// </summary>
        private SortedList m_oControls = new SortedList();
        public static readonly ColorValue WhiteColorValue   = new ColorValue(1.0f, 1.0f, 1.0f, 1.0f);
        public static readonly ColorValue TransparentWhite  = new ColorValue(1.0f, 1.0f, 1.0f, 0.3f);
        public static readonly ColorValue BlackColorValue   = new ColorValue(0.0f, 0.0f, 0.0f, 1.0f);

        private string              m_sTextureKey           = "";
        private bool                m_bIsModal              = false;
        private bool                m_bCanBeDragged         = true;     // Forms move from their move hot spot unless this is cleared
        /// <summary>
        /// Set by OnMouseDown when a press lands on the resize corner or the move strip, acted on
        /// by OnMouseMove, and cleared by OnMouseUp.
        /// </summary>
        private bool                m_bBeingDragged         = false;
        private bool                m_bBeingResized         = false;

        /// <summary>
        /// Form-space point of the press that started a drag. Keeping the cursor at this point
        /// while the form moves is how the drag works, e.g. a press at (50,10) on a form at X 100,
        /// then a move to form-space (55,10), gives X = 55 - 50 + 100 = 105.
        /// </summary>
        private Vector2             m_vFormDraggingPoint;
        /// <summary>
        /// Size minus the press point. A resize sets Size to mouse + this value, e.g. Size
        /// (200,150) pressed at (190,140) gives (10,10), so a mouse at (250,180) gives Size
        /// (260,190).
        /// </summary>
        private Vector2             m_vFormDraggingToLowerRightDiff;
        
        /// <summary>
        /// The control the last press landed on. Until the release it receives every mouse move,
        /// even outside its bounds, and on release it gets the up and possibly the click; OnMouseUp
        /// clears it.
        /// </summary>
        private DSBaseControl       m_oControlMouseDownOn   = null;
        /// <summary>
        /// Target of OnKeyDown and the first chance at OnKeyUp; null means keys reach no control,
        /// though hotkeys still work on key up.
        /// </summary>
        private DSBaseControl       m_oControlWithFocus     = null;
        /// <summary>
        /// Lets whichever of Render or FrameMove runs first do the one-time setup.
        /// </summary>
        private bool                m_bHaveInitedForm       = false;
        
        /// <summary>
        /// Read only by OnInitialize. Only CenterScreen and Manual are handled; three other values
        /// throw, and any remaining value leaves the position unchanged.
        /// </summary>
        private FormStartPosition   m_nFormStartPosition    = FormStartPosition.CenterScreen;
        /// <summary>
        /// Holds the old size only while the Size setter's OnResize call runs, and is Vector2.Empty
        /// otherwise. OnResize moves and stretches anchored controls only when this is non-empty,
        /// so a direct OnResize call just forwards OnResize to the children.
        /// </summary>
        private Vector2             m_vPreResizeSize        = Vector2.Empty;
        #endregion
        #region Constructor
        /// <summary>
        /// Keeps the owning DSForms collection, which MoveFormToTop, SetFormFocus, drag-and-drop
        /// and hover tracking all use.
        /// </summary>
        public DSForm(DSForms oForms)
        {
            m_oForms                = oForms;        }
        #endregion


        #region Accessors
        public string TextureKey
        {            get { return m_sTextureKey;                                     }
            set { m_sTextureKey = value; }        }
        /// <summary>
        /// Setting true also raises the form to the top of the collection by Name, so Name must
        /// already be assigned. Setting false only clears the flag.
        /// </summary>
        public bool IsModal
        {            get { return m_bIsModal;                                     }            set 
            {                m_bIsModal = value;                if (value == true) m_oForms.MoveFormToTop(this.Name);
            }
        }        public bool CanBeDragged        {
            get { return m_bCanBeDragged;                                   }
            set { m_bCanBeDragged = value;                                  }        }


        /// <summary>
        /// The new wrapper is pushed to every control already on the form; controls added later
        /// receive it in AddControl.
        /// </summary>
        public override DSGraphicsWrapper        DSGraphicsWrapper
        {            get { return m_oDSGraphicsWrapper;                                                                  }            set
            {                m_oDSGraphicsWrapper = value;
                 for (int nCtrl = 0; nCtrl < m_oControls.Count; nCtrl++)
                    ((DSBaseControl)m_oControls.GetByIndex(nCtrl)).DSGraphicsWrapper = value;
            }
        }
        /// <summary>
        /// Changed only by SetFocus(DSBaseControl) and by OnMouseDown.
        /// </summary>
        public DSBaseControl    ControlWithFocus        { get { return m_oControlWithFocus;                             }        }
        /// <summary>
        /// Replacing the list does not hand the graphics wrapper to the new controls or run their
        /// OnInitialize.
        /// </summary>
        public SortedList       Controls                { get { return m_oControls; }            set { m_oControls = value; }        }
        public string           Text                    { get { return m_sText; }                set { m_sText = value; }            }
        public FormStartPosition FormStartPosition      { get { return m_nFormStartPosition; }   set { m_nFormStartPosition = value; }    }
        /// <summary>
        /// Setting Size runs OnResize with the old size available through PreResizeSize, so
        /// anchored controls follow the change.
        /// </summary>
        public override Vector2 Size
        {            get { return m_vSize; }            set 
            { 

                m_vPreResizeSize = m_vSize;                 // Don't call Size's accessor... circular reference
                // When the guard is already set, the value is stored without a nested OnResize.
                m_vSize = value;                if (!m_bInOnResize)
                {
                    m_bInOnResize = true;
                    OnResize();
                    m_bInOnResize = false;
                }                m_vPreResizeSize = Vector2.Empty;
            }
        }
        /// <summary>
        /// Non-empty only while OnResize runs from the Size setter; OnResize and anchor logic in
        /// controls can read the old size here.
        /// </summary>
        public Vector2               PreResizeSize      { get { return m_vPreResizeSize;                }  }
        /// <summary>
        /// The setter marks the location as user-chosen and then assigns Size to itself. That runs
        /// OnResize with a zero delta, e.g. old and new Size both (200,100), so each control gets
        /// OnResize but none is moved or stretched.
        /// </summary>
        public override System.Drawing.Point Location
        {            get {                return new Point((int)m_vPos.X, (int)m_vPos.Y);            }            set {
                m_bUserSetLocation = true;
                m_vPos.X = value.X;                m_vPos.Y = value.Y;                Size = Size;            }
        }
        /// <summary>
        /// Top and Left behave like the Location setter on a single axis: they mark the location
        /// user-chosen and re-run OnResize with a zero delta.
        /// </summary>
        public override int Top
        {            set {                m_bUserSetLocation = true;                m_vPos.Y = value;                Size = Size;
            }        }        public override int Left
        {            set {                m_bUserSetLocation = true;                m_vPos.X = value;                Size = Size;            }        }
        #endregion
        #region Add/Get Controls
        #region Pre-Added Controls
        /// <summary>
        /// Adds a button to the form
        /// </summary>
        public DSButton AddControl_Button(string sControlName, Point oLocation, Vector2 vSize, string sText)
        {            DSButton newButton= null;
            // Only this helper wraps failures; the other AddControl_ helpers let exceptions
            // propagate unchanged.
            try
            {
                newButton = new DSButton(m_oForms, this);
                // AddControl below assigns Name, Location and Size again, so these earlier
                // assignments are overwritten with the same values.
                newButton.Label = sText;                newButton.Location = oLocation;                newButton.Size = vSize;                newButton.Visible = true;
                AddControl(newButton, sControlName, oLocation, vSize);
            }
            catch(Exception ex1)
            {
                // The original exception is kept as InnerException.
                throw new Exception("IxtaLia.DSForm.AddControl_Button Failed.", ex1);
            }
            return newButton;
        }
        public DSLabel AddControl_Label(string sControlName, Point oLocation, Vector2 vSize, string sText)
        {
            DSLabel newLabel = null;            newLabel = new DSLabel(m_oForms, this);            newLabel.Label = sText;
            newLabel.Location = oLocation;
            newLabel.Size = vSize;            newLabel.Visible = true;            AddControl(newLabel, sControlName, oLocation, vSize);
            return newLabel;
        }        public DSCheckBox AddControl_CheckBox(string sControlName, Point oLocation, Vector2 vSize, string sText)
        {
            DSCheckBox newCheckbox = null;
           
            newCheckbox = new DSCheckBox(m_oForms, this);
            newCheckbox.Label = sText;            newCheckbox.Location = oLocation;
            newCheckbox.Size = vSize;            newCheckbox.Visible = true;
            AddControl(newCheckbox, sControlName, oLocation, vSize);
            return newCheckbox;
        }
        /// <summary>
        /// ButtonGroup is set before the control is added, so it is already in place when
        /// OnInitialize and OnResize run.
        /// </summary>
        public DSRadioButton AddControl_RadioButton(string sControlName, int nGroup, Point oLocation, Vector2 vSize, string sText)
        {
            DSRadioButton newRadioButton = null;

            newRadioButton = new DSRadioButton(m_oForms, this);
            newRadioButton.Label = sText;
            newRadioButton.Location = oLocation;
            newRadioButton.Size = vSize;
            newRadioButton.Visible = true;
            newRadioButton.ButtonGroup = nGroup;
            AddControl(newRadioButton, sControlName, oLocation, vSize);
            return newRadioButton;
        }
        public DSComboBox AddControl_ComboBox(string sControlName, Point oLocation, Vector2 vSize, string sText)
        {            DSComboBox newComboBox = null;
            newComboBox = new DSComboBox(m_oForms, this);
            newComboBox.Location = oLocation;
            newComboBox.Size = vSize;
            newComboBox.Visible = true;
            AddControl(newComboBox, sControlName, oLocation, vSize);
            return newComboBox;
        }
        public DSSlider AddControl_Slider(string sControlName, Point oLocation, Vector2 vSize)
        {
            DSSlider newSlider = null;
            newSlider = new DSSlider(m_oForms, this);
            newSlider.Location = oLocation;
            newSlider.Size = vSize;
            newSlider.Visible = true;
            AddControl(newSlider, sControlName, oLocation, vSize);            return newSlider;        }        public DSListBox AddControl_ListBox(string sControlName, Point oLocation, Vector2 vSize, ListBoxStyle oStyle)
        {            DSListBox newLB = null;
            newLB = new DSListBox(m_oForms, this);
            newLB.Location = oLocation;
            newLB.Size = vSize;
            newLB.Visible = true;
            newLB.Style = oStyle;
            AddControl(newLB, sControlName, oLocation, vSize);
            return newLB;
        }        public DSEditBox AddControl_EditBox(string sControlName, Point oLocation, Vector2 vSize, string sText)
        {
            DSEditBox newEditBox = null;
            newEditBox = new DSEditBox(m_oForms, this);
            newEditBox.Location = oLocation;
            newEditBox.Size = vSize;
            newEditBox.Visible = true;
            newEditBox.Text = sText;
            AddControl(newEditBox, sControlName, oLocation, vSize);
            return newEditBox;
        }
        #endregion
        #region Add Controls...- the guts of it
        /// <summary>
        /// Assigns the name first because the single-argument overload keys the list by
        /// oNewCtrl.Name. It also sets the Forms and Form back-references.
        /// </summary>
        public DSBaseControl        AddControl(DSBaseControl oNewCtrl, string sControlName, System.Drawing.Point oLocation, Vector2 vSize)
        {            oNewCtrl.Name = sControlName;
            oNewCtrl.Location = oLocation;
            oNewCtrl.Size = vSize;
            oNewCtrl.Forms = m_oForms;            oNewCtrl.Form = this;            AddControl(oNewCtrl);            return oNewCtrl;
        }
        public DSBaseControl AddControl(DSBaseControl oNewCtrl)        {
            // The wrapper is assigned before OnInitialize so the control can use graphics during
            // setup. If Add throws on a duplicate or null name, OnInitialize is never reached.
            // This overload does not set Name or Form, so callers must do that first.
            oNewCtrl.DSGraphicsWrapper = m_oDSGraphicsWrapper;            m_oControls.Add(oNewCtrl.Name, oNewCtrl);            oNewCtrl.OnInitialize();
            // Runs while PreResizeSize is normally empty, so the control sizes itself without any
            // anchor delta applied.
            oNewCtrl.OnResize();
            oNewCtrl.Forms = m_oForms;            return oNewCtrl;
        }
        #endregion

        #region Remove Controls
        /// <summary>
        /// Removes by list key; a name that is not present is ignored by SortedList.Remove.
        /// </summary>
        public void     RemoveControl(string sControlName)
        {            m_oControls.Remove(sControlName);        }
        #endregion

        #region Get Controls
        /// <summary>
        /// Returns the first visible control, in sorted-name order, whose ContainsPoint accepts the
        /// point, or null. The coordinates are truncated to ints first, e.g. (12.9, 4.2) is tested
        /// as (12, 4).
        /// </summary>
        public DSBaseControl GetControlAt(Vector2 vMousePosInFormSpace)
        {
            DSBaseControl oCurrentCtrl  = null;
            DSBaseControl oReturnCtrl   = null;
            try
            {
                if (m_oControls != null)
                {
                    for (int nCtrl = 0; nCtrl < m_oControls.Count; nCtrl++)
                    {
                        oCurrentCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtrl);
                        if (oCurrentCtrl != null && oCurrentCtrl.ContainsPoint(new Point((int)vMousePosInFormSpace.X, (int)vMousePosInFormSpace.Y))
                            && oCurrentCtrl.Visible)                        {                            oReturnCtrl = oCurrentCtrl;
                            break;                        }                    }                }            }
            catch(Exception ek1)
            {
                throw new Exception("IxtaLia.DSForm.GetControlAt Failed.", ek1);
            }

            return oReturnCtrl;        }
        /// <summary>
        /// Scans by each control's current Name rather than looking up the key, using
        /// case-sensitive string equality, and returns null when no control matches.
        /// </summary>
        public      DSBaseControl   GetControl                  (string sControlName)
        {
            DSBaseControl oCurrentCtrl = null;
            DSBaseControl oReturnCtrl = null;
            try
            {
                for (int nCtrl = 0; nCtrl < m_oControls.Count; nCtrl++)
                {
                    oCurrentCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtrl);
                    if (oCurrentCtrl != null && oCurrentCtrl.Name.Equals(sControlName))
                    {
                        oReturnCtrl = oCurrentCtrl;
                        break;                    }
                }
            }            catch(Exception ek1)
            {
                throw new Exception("IxtaLia.DSForm.GetControl Failed.", ek1);
            }
            return oReturnCtrl;        }
        #endregion
        #endregion

        #region Set Focus
        /// <summary>
        /// Passing null clears the focus, which OnMouseDown does when the press hits no control.
        /// </summary>
        public void     SetFocus(DSBaseControl oControlToFocusOn)
        {            m_oControlWithFocus = oControlToFocusOn;
        }
        /// <summary>
        /// Unlike the overload above, this asks the collection to make the whole form the focused
        /// form.
        /// </summary>
        public override void SetFocus()
        {
            m_oForms.SetFormFocus(this);

        }
        #endregion
        #region Implement A DSForm
        /// <summary>
        /// A complicated to messy function to implement a form that has already been built into this one.
        /// </summary>
        public void ImplimentsForm(DSForm oFormToImpliment)
        {
            DSBaseControl newControl = null;
            // Size is assigned before Location, and each assignment runs OnResize over the
            // controls this form already has. Copied controls are added by their existing names,
            // so a name already on this form makes AddControl throw.
            this.Size = oFormToImpliment.Size;            this.Location = oFormToImpliment.Location;            this.Text = oFormToImpliment.Text;
            this.GobBorderKey = oFormToImpliment.GobBorderKey;            foreach (DSBaseControl oCtrl in oFormToImpliment.Controls.GetValueList())            {
                // Each control is copied and re-parented to this form and its collection before
                // being added.
                newControl = oCtrl.Copy();
                newControl.Form = this;
                newControl.Forms = this.Forms;                this.AddControl(newControl);
            }
        }
        #endregion
        #region Public Virtual Methods
        #region Render
        /// <summary>
        /// Draw order: the form's base rendering, RenderPreEvent, the visible form's controls in
        /// sorted-name order, then RenderPostEvent. An invisible form draws nothing and raises
        /// neither event.
        /// </summary>
        public override void Render()
        {            DSBaseControl curCtrl = null;
            // One-time setup: Form points at itself, OnInitialize places the form, and OnResize
            // lays out the children. FrameMove holds the same block, so whichever runs first does
            // it.
            if (m_bVisible)            {                if (!m_bHaveInitedForm)                {                    Form = this;                    OnInitialize();                    OnResize();                    m_bHaveInitedForm = true;                }                base.Render();
                RaiseRenderPreEvent(this);
                for (int nCtrl = 0; nCtrl < m_oControls.Count; nCtrl++)
                {
                    curCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtrl);
                    curCtrl.Render();
                }                RaiseRenderPostEvent(this);            }
        }
        #endregion
        #region GetCurrentCursorTextureKey
        /// <summary>
        /// Over a control, its own cursor key is asked for with the point in control space, e.g.
        /// mouse (120,40) over a control at (100,30) becomes (20,10). Over no control, the form's
        /// MouseCursorTextureKey is used.
        /// </summary>
        public override string GetCurrentCursorTextureKey(Vector2 vMousePosInFormSpace)
        {
            DSBaseControl oControl = null;
            Vector2 vMousePosInControlSpace;
            Vector2 vControlPos;            string sCtrlCursor           = "";
            try
            {
                oControl = GetControlAt(vMousePosInFormSpace);
                if (oControl != null)
                {
                    vControlPos = new Vector2((float)oControl.Location.X, (float)oControl.Location.Y);
                    vMousePosInControlSpace = vMousePosInFormSpace - vControlPos;
                    sCtrlCursor = oControl.GetCurrentCursorTextureKey(vMousePosInControlSpace);                }
                else
                    sCtrlCursor = MouseCursorTextureKey;
            }
            catch(Exception ex1)
            {
                throw new Exception("IxtaLia.DSForm.GetCurrentCursorTextureKey Failed.", ex1);
            }
            return sCtrlCursor;
        }
        #endregion
        #region FrameMove
        /// <summary>
        /// Unlike Render, this also updates an invisible form and its controls, since there is no
        /// visibility check.
        /// </summary>
        public override void FrameMove(double dElapsedTime, double dAppTime)
        {
            DSBaseControl oControl  = null;
            try
            {
                if (!m_bHaveInitedForm)                {                    Form = this;                    OnInitialize();                    OnResize();                    m_bHaveInitedForm = true;                }                base.FrameMove(dElapsedTime, dAppTime);
                // Perform the frame move...
                for (int nCtrl = 0; nCtrl < m_oControls.Count; nCtrl++)
                {                    oControl = (DSBaseControl)m_oControls.GetByIndex(nCtrl);                    oControl.FrameMove(dElapsedTime, dAppTime);                }            }
            catch(Exception ex1)
            {
                throw new Exception("IxtaLia.DSForm.FrameMove Failed.", ex1);
            }
        }
#endregion
        #region Dispose
        /// <summary>
        /// Only drops references. After this the loops over m_oControls in Render, FrameMove,
        /// OnResize and the others can no longer run.
        /// </summary>
        public virtual  void            Dispose()
        {

            m_oControls         = null;
            m_oControlMouseDownOn = null;
            m_oControlWithFocus = null;        }

        #endregion

        /// <summary>
        /// Takes coordinates in form space and shifts them by the form's Location, e.g. (10,5) on a
        /// form at (100,200) is drawn at (110,205).
        /// </summary>
        public void RenderText(System.Drawing.Font oFont, double nX, double nY, System.Drawing.Color cColor,
            string sText)
        {
            m_oDSGraphicsWrapper.RenderText(oFont, (nX + this.Location.X), (nY + this.Location.Y), cColor, sText);
        }


        public void RenderText(System.Drawing.Font oFont, string text, double nX, double nY, double nWidth, double nHeight,
            bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            m_oDSGraphicsWrapper.RenderText(oFont, text, (nX + this.Location.X), (nY + this.Location.Y), nWidth, nHeight, shadow, oFontColor, oTextFormat);
        }
        public void RenderText(System.Drawing.Font oFont, string text, System.Drawing.Rectangle rect, BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            // Rectangle is a value type, so Offset changes this local copy and the caller's
            // rectangle is left as it was.
            Rectangle oRect = rect;
            oRect.Offset(this.Location.X, this.Location.Y);
            
            m_oDSGraphicsWrapper.RenderText(oFont, text, oRect, oFontColor, oTextFormat);
        }
        public void RenderText(System.Drawing.Font oFont, string text, System.Drawing.Rectangle rect, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            // The same form-space-to-screen shift as above, applied to a local copy of the
            // rectangle.
            Rectangle oRect = rect;
            oRect.Offset(this.Location.X, this.Location.Y);

            m_oDSGraphicsWrapper.RenderText(oFont, text, oRect, shadow, oFontColor, oTextFormat);
        }

        /// <summary>
        /// oTargetRect is in form space and is shifted to screen space. oSourceRect is passed
        /// through unchanged as the region of the texture.
        /// </summary>
        public void RenderTexture2D(string sTextureKey,
            System.Drawing.Rectangle oTargetRect, int nColor,
            System.Drawing.Rectangle oSourceRect)
        {
            System.Drawing.Rectangle oRect = oTargetRect;
            oRect.Offset(Location.X, Location.Y);                // Move it to the form's place onscreen
            m_oDSGraphicsWrapper.RenderTexture2D(sTextureKey, oSourceRect, oRect, Vector2.Empty, 0, 0, false, nColor);
        }
        /// <summary>
        /// Same form-space-to-screen shift as RenderTexture2D, for a filled rectangle.
        /// </summary>
        public void RenderRect2D(System.Drawing.Rectangle oTargetRect, int nColor)
        {

            System.Drawing.Rectangle oRect = oTargetRect;
            oRect.Offset(Location.X, Location.Y);                // Move it to the form's place onscreen
            m_oDSGraphicsWrapper.RenderRect2D(oRect, nColor);
        }

        public void RenderBorder()
        {

        }
        #endregion
        #region Virtual Methods
        /// <summary>
        /// Places the form only while no location has been set through Location, Top or Left.
        /// CenterParent, WindowsDefaultBounds and WindowsDefaultLocation throw, CenterScreen
        /// centres on the back buffer, and Manual puts the form at (0,0).
        /// </summary>
        public override void OnInitialize()
        {            if (!m_bUserSetLocation)            {                if (m_nFormStartPosition == FormStartPosition.CenterParent)
                    throw new Exception("Form startup positions of <CenterParent> have not yet been implimented for this form <" + this.Name + ">");                if (m_nFormStartPosition == FormStartPosition.CenterScreen)                {
                    // For centering the form the way I calculated it would mean if the form was larger than
                    // the screen, it would half of the form was is the negative region... that's not the way
                    // I wanted it to work, so I got fancy with the data conversions
                    long     nFormLeft  = 0;
                    long     nFormTop   = 0;
                    // The centre offset is clamped at 0 below, so a form larger than the back
                    // buffer starts at the edge. E.g. a width of 1000 on an 800-wide buffer gives
                    // -100, which becomes 0, while a width of 400 gives 200.
                    nFormLeft = (long)((this.DSGraphicsWrapper.Direct3DDevice.PresentationParameters.BackBufferWidth - this.Size.X) / 2.0f);
                    nFormTop  = (long)((this.DSGraphicsWrapper.Direct3DDevice.PresentationParameters.BackBufferHeight - this.Size.Y) / 2.0f);
                    // Assigning Location here sets m_bUserSetLocation, so later OnInitialize calls
                    // leave this position alone.
                    this.Location = new Point((int)(DSMisc.Max(0, nFormLeft)), (int)(DSMisc.Max(0, nFormTop)));
                    this.Size = this.Size;
                }
                else if (m_nFormStartPosition == FormStartPosition.Manual)
                    this.Location = new Point(0, 0);                // Default, change as needed explcitly
                // These checks follow the CenterScreen and Manual branch, and they are reached
                // only when the location was not user-set.
                if (m_nFormStartPosition == FormStartPosition.WindowsDefaultBounds)
                    throw new Exception("Form startup positions of <WindowsDefaultBounds> have not yet been implimented for this form <" + this.Name + ">");
                if (m_nFormStartPosition == FormStartPosition.WindowsDefaultLocation)
                    throw new Exception("Form startup positions of <WindowsDefaultLocation> have not yet been implimented for this form <" + this.Name + ">");
            }
        }

        /// <summary>
        /// Applies each control's anchors using the change from PreResizeSize to Size. Left plus
        /// Right stretches the width by the delta, Right alone shifts X by it, and any other anchor
        /// keeps both unchanged; Top and Bottom work the same way vertically. E.g. a width change
        /// from 200 to 260 moves a right-anchored control from X 150 to 210, or stretches a
        /// left-and-right one from width 30 to 90.
        /// </summary>
        public override void OnResize()        {
            DSBaseControl oControl      = null;
            float newSizeY              = 0;
            float newSizeX              = 0;
            float newPosX               = 0;            
            float newPosY               = 0;
            for (int nCtrl = 0; nCtrl < m_oControls.Count; nCtrl++)
            {
                oControl = (DSBaseControl)m_oControls.GetByIndex(nCtrl);                // Calculate width changes
                if ((oControl.Anchor & AnchorStyles.Left) == AnchorStyles.Left          && 
                    (oControl.Anchor & AnchorStyles.Right) == AnchorStyles.Right)       // Anchored to left AND right?
                { 
                                                                                        // ... get the difference then...
                    newSizeX = (oControl.Size.X + (this.Size.X - m_vPreResizeSize.X));
                    newPosX = oControl.Location.X; 
                }
                else
                {                    if ((oControl.Anchor & AnchorStyles.Right) == AnchorStyles.Right)
                    {                                                                                     // Anchored to right only
                        newSizeX = oControl.Size.X;
                        newPosX = oControl.Location.X + (this.Size.X - m_vPreResizeSize.X); 
                    }
                    else
                    {                        newPosX = oControl.Location.X;
                        newSizeX = oControl.Size.X;
                    }
                }
                // Calculate height changes
                if ((oControl.Anchor & AnchorStyles.Top) == AnchorStyles.Top            && 
                    (oControl.Anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)       // Anchored to Top AND Bottom?
                {                                                                       // ... get the difference then...
                    newSizeY = (oControl.Size.Y + (this.Size.Y - m_vPreResizeSize.Y));
                    newPosY = oControl.Location.Y;                }
                else
                {
                    if ((oControl.Anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom) // Anchored to bottom only
                    {
                        newSizeY = oControl.Size.Y;                        newPosY = oControl.Location.Y + (this.Size.Y - m_vPreResizeSize.Y);
                    }
                    else
                    {                        newPosY = oControl.Location.Y;                        newSizeY = oControl.Size.Y;
                    }
                }                // Perform the ctrl's resize event... PreResizeSize will be empty first time around for
                // object creation (we don't wanna resize that).

                if (m_vPreResizeSize != Vector2.Empty)
                {
                    // The anchors are applied only when an old size was recorded. An old size of
                    // exactly (0,0) equals Vector2.Empty, so growing a form from zero size changes
                    // no control.
                    oControl.Size = new Vector2(newSizeX, newSizeY);
                    // Positions are truncated to int, so fractional deltas are dropped on each
                    // resize.
                    oControl.Location = new Point((int)(newPosX), (int)(newPosY));
                }
                // Every control gets OnResize whether or not it was moved or stretched, so
                // children can lay out their own parts.
                oControl.OnResize();            }
        }
        /// <summary>
        /// OnMoving is called after each drag step in OnMouseMove, and OnMoved once when the drag
        /// or resize ends in OnMouseUp. Both are empty hooks for subclasses.
        /// </summary>
        public virtual void OnMoving()        {        }
        public virtual void OnMoved()
        {
        }


        /// <summary>
        /// The collection receives this form as the drag source.
        /// </summary>
        public override void DoDragDrop(object oData)
        {
            m_oForms.DoDragDrop(this, oData);
        }
        public override void OnDragOver()
        {
            RaiseDragOverEvent(this);
        }
        public override void OnDragLeave()
        {
            RaiseDragLeaveEvent(this);
        }
        public override void OnDragEnter()
        {
            RaiseDragEnterEvent(this);
        }
        public override void OnDragDrop()
        {
            // The in-progress flag is cleared before the event is raised, so DragDrop handlers
            // already see the drag as finished.
            m_oForms.DragAndDropInProgress  = false;
            RaiseDragDropEvent(this);
        }

        /// <summary>
        /// The input manager does the determination if a form should receive the input,
        /// this is just listens for the form it gets activiated on and gives the input
        /// to the appropiate control.
        /// </summary>
        public override bool    OnMouseDown(Vector2 vMousePosInFormSpace, long nButton)
        {
            bool bActionBeenDone = false;
            if (m_bVisible)
            {
                // Recorded even when the form is disabled; the control stays the press target
                // until OnMouseUp.
                m_oControlMouseDownOn   = GetControlAt(vMousePosInFormSpace);
                RaiseMouseDownEvent(this, vMousePosInFormSpace, nButton);
                // A press that hits no control begins a resize from the bottom right corner or,
                // if the form can be dragged, a drag from the title strip. Both offsets are stored
                // so the mouse moves can keep the grab point fixed.
                if (m_oControlMouseDownOn == null && !bActionBeenDone)
                {                    // Deal with resizing, and form dragging.
                    // The resize corner is checked first and wins where it overlaps the move
                    // strip. A press in neither area starts nothing, but it still clears the focus
                    // and returns true.
                    if (IsResizeHotSpot(vMousePosInFormSpace))
                        m_bBeingResized = true;
                    else if (m_bCanBeDragged && IsMoveHotSpot(vMousePosInFormSpace))
                        m_bBeingDragged = true;
                    m_vFormDraggingToLowerRightDiff = this.Size - vMousePosInFormSpace;
                    m_vFormDraggingPoint            = vMousePosInFormSpace;
                    // A press on empty form area leaves no control focused, so key downs go
                    // nowhere until a control is pressed.
                    SetFocus(null);                    bActionBeenDone = true;
                }
                else if (!bActionBeenDone && m_bEnabled)
                {                    // Set the focus to the control
                    SetFocus(m_oControlMouseDownOn);
                    Vector2 vControlPos, vMousePosCtrlSpace;
                    vControlPos         = new Vector2((float)m_oControlMouseDownOn.Location.X, (float)m_oControlMouseDownOn.Location.Y);
                    vMousePosCtrlSpace  = vMousePosInFormSpace - vControlPos;
                    // The control gets the press in its own space, e.g. form-space (130,45) over a
                    // control at (100,40) arrives as (30,5).
                    m_oControlMouseDownOn.OnMouseDown(vMousePosCtrlSpace, nButton);
                    bActionBeenDone = true;
                }
            }
            return bActionBeenDone;
        }        /// <summary>
        /// This function is not easy to follow, it's not laid
        /// out in order, so adding new features gets tricky.
        /// 
        /// The order of execution is as follows:
        /// 
        /// 1) Finish any form dragging and resizing first
        /// 2) Pass the mouse up and click to the control the mouse went down on
        /// 3) And lastly handle window drag and drop.
        /// </summary>
        public override bool    OnMouseUp(Vector2 vMousePosInFormSpace, long nButton)        {
            bool bActionBeenDone                  = false;
            Vector2 vMousePosInControlSpace;
            Vector2 vControlPos;

            if (m_bVisible)
            {
                RaiseMouseUpEvent(this, vMousePosInFormSpace, nButton);
                // Ending a drag or resize consumes the release, and no control gets an up or a
                // click. A drag or resize only starts when the press hit no control.
                if ((m_bBeingDragged || m_bBeingResized) && !bActionBeenDone)
                {                    m_bBeingResized = false;
                    m_bBeingDragged = false;                    bActionBeenDone = true;
                    OnMoved();                }

                else if ((m_oForms.DragAndDropInProgress || m_oControlMouseDownOn != null) && !bActionBeenDone && m_bEnabled)
                {
                    if (m_oControlMouseDownOn != null)
                    {
                        vControlPos = new Vector2((float)m_oControlMouseDownOn.Location.X, (float)m_oControlMouseDownOn.Location.Y);
                        vMousePosInControlSpace = vMousePosInFormSpace - vControlPos;

                        // The pressed control gets the up first, then OnMouseClick checks whether
                        // the release is over the same control by name. Pressing one control and
                        // releasing over another gives no click.
                        m_oControlMouseDownOn.OnMouseUp(vMousePosInControlSpace, nButton);

                        OnMouseClick(vMousePosInFormSpace, nButton);
                    }            
                    // A recorded drop target gets a drag leave and then the drop. With no target
                    // recorded, this form takes the drop itself. Objects whose
                    // DSMisc.BottomMostBaseType has the full name IxtaLia.DSForm are called as
                    // DSForm, and any other as DSBaseControl.
                    if (m_oForms.DragAndDropInProgress)
                    {
                        if (m_oForms.CurrentlyDragAndDropOver != null)
                        {
                            // For the last control that was D&D was over 
                            // so the ctrl she was over can let go of this guy normally
                            if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
                                ((DSForm)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();
                            else
                                ((DSBaseControl)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();

                            if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
                                ((DSForm)m_oForms.CurrentlyDragAndDropOver).OnDragDrop();
                            else
                                ((DSBaseControl)m_oForms.CurrentlyDragAndDropOver).OnDragDrop();
                        }
                        else
                            OnDragDrop();
                    }
                    // Clearing the press target stops later moves from being routed to the
                    // released control.
                    m_oControlMouseDownOn = null;
                    bActionBeenDone = true;
                }            
            }
            return      bActionBeenDone;
        }
        public override bool    OnMouseMove(Vector2 vMousePosInFormSpace, bool[] baButtons)
        {
            
            bool bActionBeenDone                = false;
            // While a control is pressed, every move goes only to that control, in its space. The
            // form's own MouseMove event, hover tracking, cursor changes and drag-over handling
            // are all skipped for that move.
            DSBaseControl oControl      = null;            if (m_bVisible)            {                if (m_oControlMouseDownOn != null)                {                    Vector2 vControlPos     = new Vector2((float)m_oControlMouseDownOn.Location.X, (float)m_oControlMouseDownOn.Location.Y);
                    Vector2 vMousePosCtrlSpace;                    vMousePosCtrlSpace      = vMousePosInFormSpace - vControlPos;
                    m_oControlMouseDownOn.OnMouseMove(vMousePosCtrlSpace, baButtons);                    bActionBeenDone = true;                }                else
                {                    RaiseMouseMoveEvent(this, vMousePosInFormSpace, baButtons);                    if (m_bBeingResized && !bActionBeenDone)                    {
                        // A resize sets Size, which runs OnResize with the delta, and then calls
                        // OnResize again with PreResizeSize empty, so the second pass only
                        // forwards OnResize. A drag uses the stored press point so the cursor
                        // keeps the same spot on the form.
                        Size = vMousePosInFormSpace + m_vFormDraggingToLowerRightDiff;                        this.OnResize();                        bActionBeenDone = true;                    }                    else if (m_bBeingDragged && !bActionBeenDone)
                    {                        Location = new Point((int)(vMousePosInFormSpace.X - m_vFormDraggingPoint.X + Location.X), (int)(vMousePosInFormSpace.Y - m_vFormDraggingPoint.Y + Location.Y));                        this.OnMoving();                        this.OnResize();                        bActionBeenDone = true;                    }
                    else if (!bActionBeenDone && m_bEnabled)                    {                        // Lets find who it's over...
                        // The hover target is shared through the collection and is either a
                        // control or, over empty area, this form. When it changes, the old target
                        // gets MouseLeave and the new one MouseEnter. The point passed to both is
                        // in this form's space, not the control's.
                        oControl = GetControlAt(vMousePosInFormSpace);                        if ((oControl != null && oControl != m_oForms.CurrentlyMovingOver) || (oControl == null && this != m_oForms.CurrentlyMovingOver))                        {                            if (m_oForms.CurrentlyMovingOver != null)
                            {
                                if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyMovingOver.GetType()).FullName == "IxtaLia.DSForm")
                                    ((DSForm)m_oForms.CurrentlyMovingOver).OnMouseLeave(vMousePosInFormSpace, baButtons);                            
                                else
                                    ((DSBaseControl)m_oForms.CurrentlyMovingOver).OnMouseLeave(vMousePosInFormSpace, baButtons);                            }
                            if (oControl != null)
                            {
                                if (m_oForms.CurrentlyMovingOver != oControl)
                                {
                                    m_oForms.CurrentlyMovingOver = oControl;                                    oControl.OnMouseEnter(vMousePosInFormSpace, baButtons);
                                }
                            }
                            else
                            {
                                m_oForms.CurrentlyMovingOver = this;
                                OnMouseEnter(vMousePosInFormSpace, baButtons);                            }                        }
                        // For the top level guy to the forms he was last over.
                        // And we update the topmost control value
                        if (m_oForms.DragAndDropInProgress)
                        {
                            // While a drag and drop is in progress, the form under the cursor
                            // takes the drag over, and the last target, if one was recorded, gets
                            // a drag leave when the cursor moves onto a different form.
                            if (m_oForms.CurrentlyDragAndDropOver == this)                                OnDragOver();
                            else
                            {
                                if (m_oForms.CurrentlyDragAndDropOver != null)
                                {
                                    if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
                                        ((DSForm)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();
                                    else
                                        ((DSBaseControl)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();
                                }
                                
                                // This form becomes the recorded drop target, which OnMouseUp uses
                                // when the mouse is released.
                                m_oForms.CurrentlyDragAndDropOver = this;
                                OnDragEnter();                            }
                        }                        if (oControl != null)
                        {
                            Vector2 vControlPos     = new Vector2((float)oControl.Location.X, (float)oControl.Location.Y);
                            Vector2 vMousePosCtrlSpace;                            vMousePosCtrlSpace      = vMousePosInFormSpace - vControlPos;
                            // The hovered control gets the move in its own space, after any enter
                            // or leave calls above.
                            oControl.OnMouseMove(vMousePosCtrlSpace, baButtons);

                        }

                        // Sets the cursor of the top-level Windows form cast to Control, so the
                        // cursor reflects the resize corner or the move strip. It is reset to
                        // Default elsewhere, on each hover move.
                        if (IsResizeHotSpot(vMousePosInFormSpace))
                            ((Control)DSGraphicsWrapper.TopmostForm).Cursor = Cursors.SizeNWSE;
                        else if (m_bCanBeDragged && IsMoveHotSpot(vMousePosInFormSpace))
                            ((Control)DSGraphicsWrapper.TopmostForm).Cursor = Cursors.SizeAll;
                        else                            ((Control)DSGraphicsWrapper.TopmostForm).Cursor = Cursors.Default;
                        bActionBeenDone = true;                    }                }
            }

            // Moves not handled above, such as those on an invisible form or on a disabled form
            // that is not dragging or resizing, fall back to the base handler.
            if (!bActionBeenDone)
                bActionBeenDone = base.OnMouseMove(vMousePosInFormSpace, baButtons);            return      bActionBeenDone;

        }
        /// <summary>
        /// Forwards the click only when the control under the point is the pressed control, by
        /// name. It needs m_oControlMouseDownOn to be set whenever the point is over a control,
        /// which holds when OnMouseUp calls it.
        /// </summary>
        public override bool    OnMouseClick(Vector2 vMousePosInFormSpace, long nButton)        {            bool    bActionBeenDone     = false;             // Keeps track of if we've handled the input message or not
            Vector2 vMousePosInControlSpace;
            Vector2 vControlPos;
            DSBaseControl oControl      = null;
            
            if (m_bVisible)
            {                oControl = GetControlAt(vMousePosInFormSpace);
                RaiseMouseClickEvent(this, vMousePosInFormSpace, nButton);                if (oControl != null && !bActionBeenDone && m_bEnabled && m_oControlMouseDownOn.Name.Equals(oControl.Name))                {
                    vControlPos = new Vector2((float)m_oControlMouseDownOn.Location.X, (float)m_oControlMouseDownOn.Location.Y);                    vMousePosInControlSpace = vMousePosInFormSpace - vControlPos;                    m_oControlMouseDownOn.OnMouseClick(vMousePosInControlSpace, nButton);                    bActionBeenDone = true;                }
            }
            return bActionBeenDone;        }
        public override bool    OnMouseEnter    (Vector2 vMousePosInFormSpace, bool[] baButtons)        {

            // Entering and leaving only raise the form's events and return false, so they never
            // count as handled.
            bool    bActionBeenDone     = false;             // Keeps track of if we've handled the input message or not
            if (m_bVisible)
            {
                RaiseMouseEnterEvent(this, vMousePosInFormSpace, baButtons);
            }
            return bActionBeenDone;                
        }
            
        public override bool    OnMouseLeave    (Vector2 vMousePosInFormSpace, bool[] baButtons)        {
            bool    bActionBeenDone     = false;             // Keeps track of if we've handled the input message or not
            if (m_bVisible)
            {
                RaiseMouseLeaveEvent(this, vMousePosInFormSpace, baButtons);
            }
            return bActionBeenDone;        }
        public override bool    OnKeyDown(Microsoft.DirectX.DirectInput.Key oKey, bool[] oState)        {

            bool bActionBeenDone        = false;
            if (m_bVisible)
            {
                RaiseKeyDownEvent(this, oKey, oState);
                // The focused control gets every key down, and the form reports it as handled
                // whatever the control does with it.
                if (m_oControlWithFocus != null && !bActionBeenDone && m_bEnabled)
                {
                    m_oControlWithFocus.OnKeyDown(oKey, oState);
                    bActionBeenDone = true;
                }
            }
            return bActionBeenDone;        }

        public override bool    OnKeyUp(Microsoft.DirectX.DirectInput.Key oKey, bool[] oState)        {
            bool bActionBeenDone        = false;            DSBaseControl oControl      = null;
            if (m_bVisible)                    // Lets not process events for controls that aren't visible
            {
                RaiseKeyUpEvent(this, oKey, oState);
                // The focused control's own result is used here, and there is no enabled check, so
                // on a disabled form the focused control still gets key ups.
                if (m_oControlWithFocus != null && !bActionBeenDone)                {                    bActionBeenDone = m_oControlWithFocus.OnKeyUp(oKey, oState);                }
                // When the key up was not handled, the first control in sorted-name order whose
                // HotKey matches fires OnHotKey. Hotkeys therefore trigger on release.
                if (!bActionBeenDone && m_oControls != null && m_bEnabled)                {                    for (int nCtrl = 0; nCtrl < m_oControls.Count; nCtrl++)
                    {
                        oControl = (DSBaseControl)m_oControls.GetByIndex(nCtrl);                        if (oControl != null && oControl.HotKey == oKey)                        {                            oControl.OnHotKey();                            bActionBeenDone = true;                            break;                        }                    }                }
            }
            return bActionBeenDone;        }
        #region Form Resize Helpers
        /// <summary>
        /// A 20-pixel square at the bottom-right, edges included. For Size (200,150) it covers X
        /// 180 to 200 and Y 130 to 150.
        /// </summary>
        public virtual bool IsResizeHotSpot(Vector2 vMousePosInFormSpace)
        {            if (vMousePosInFormSpace.X >= (this.Size.X - 20))                if (vMousePosInFormSpace.X <= this.Size.X)                    if (vMousePosInFormSpace.Y >= (this.Size.Y - 20))                        if (vMousePosInFormSpace.Y <= this.Size.Y)                            return true;            return false;        }
        public virtual bool IsMoveHotSpot(Vector2 vMousePosInFormSpace)
        {
            // The move strip is the top 20 pixels across the full width, with Y 20 itself
            // included.
            if (vMousePosInFormSpace.Y <= 20)
                return true;
                    
            return false;
        }
        #endregion
        #endregion

        #region Flatening Methods
        /// <summary>
        /// Record layout: version marker, name, size X and Y, location X and Y, and GobBorderKey,
        /// each followed by the form separator. Then each control adds its type name, namespace and
        /// own Serialize text, each followed by the control separator. Numbers use the current
        /// culture's ToString, and DeSerialize parses them with the current culture.
        /// </summary>
        public override string Serialize()
        {
            string sReturnStr       = "";
            string sControlDataList = "";
            DSBaseControl oCtrl     = null;
            for (int nCtrl = 0; nCtrl < m_oControls.Count; nCtrl++)            {                oCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtrl);                sControlDataList += oCtrl.GetType().Name + m_cCTRLSEP;                sControlDataList += oCtrl.GetType().Namespace + m_cCTRLSEP;                sControlDataList += oCtrl.Serialize() + m_cCTRLSEP;            }

            sReturnStr += m_cVERSION_20 + m_cFORMSEP;
            sReturnStr += this.Name + m_cFORMSEP;
            sReturnStr += this.m_vSize.X.ToString() + m_cFORMSEP;            sReturnStr += this.m_vSize.Y.ToString() + m_cFORMSEP;            sReturnStr += this.Location.X.ToString() + m_cFORMSEP;
            sReturnStr += this.Location.Y.ToString() + m_cFORMSEP;            sReturnStr += this.GobBorderKey + m_cFORMSEP;
            sReturnStr += sControlDataList;
            return sReturnStr;
        }
        /// <summary>
        /// Reads back what Serialize wrote: the form's own fields, then each control, created by
        /// its type and namespace with the (Forms, Form) constructor and added to this form.
        /// </summary>
        public override string DeSerialize(string sRecord)
        {
            // Token 0, the version marker, is skipped.
            string[] oTokens    = DSMisc.Split(sRecord, m_cFORMSEP);
            string[] oCtrlData  = null;
            DSBaseControl oCtrl = null;
            Type oCtrlType      = null;

            this.Name = oTokens[1];
            // Size and position are written to the fields directly, so no OnResize runs and
            // m_bUserSetLocation stays unchanged. A loaded form that has not yet been initialized
            // is therefore still placed by FormStartPosition on its first Render or FrameMove.
            m_vSize = new Vector2(Convert.ToSingle(oTokens[2]), Convert.ToSingle(oTokens[3]));
            m_vPos = new Vector2(Convert.ToSingle(oTokens[4]), Convert.ToSingle(oTokens[5]));
            this.GobBorderKey = oTokens[6];
            oCtrlData = DSMisc.Split(oTokens[7], m_cCTRLSEP);
            // Three fields per control; the list ends with a separator, so the last token is empty.
            for (int nCtrl = 0; nCtrl + 2 < oCtrlData.Length; nCtrl += 3)
            {
                // The stored namespace serves both as the assembly name for LoadWithPartialName
                // and as the type's namespace prefix.
                oCtrlType = System.Reflection.Assembly.LoadWithPartialName(oCtrlData[nCtrl + 1]).GetType(oCtrlData[nCtrl + 1] + "." + oCtrlData[nCtrl]);
                // Each control type needs a public constructor taking a DSForms and a DSForm.
                oCtrl = (DSBaseControl)Activator.CreateInstance(oCtrlType, new object[] { m_oForms, this });
                oCtrl.DeSerialize(oCtrlData[nCtrl + 2]);
                // Controls are added to whatever this form already holds, and each keeps the name
                // its own DeSerialize restored, so a name clash makes AddControl throw.
                AddControl(oCtrl);
            }
            // Always returns an empty string.
            return "";
        }
        #endregion

    }
}
