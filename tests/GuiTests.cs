/*
 * Tests the DS forms layer in two ways. In one, a real window receives clicks, keys and a drag
 * sent by xdotool through the engine's input. In the other, DSForms and DSForm event methods are
 * called directly with positions and key arrays. GuiForm builds the engine, two forms and a queue
 * of command builders. Its FrameMove handler sends one command after twenty frames and then one
 * every fifteen, and closes the window when the queue is empty. The test reads control state once
 * Run returns. Form copying is checked through ImplimentsForm and through Serialize with
 * DeSerialize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace Tests
{
    namespace Widgets
    {
        // A control of the tests' own, in a namespace that is not its assembly's name.
        public class DSWideButton : DSButton
        {
            /// <summary>
            /// Adds nothing to DSButton; the copy test checks that its exact type survives
            /// ImplimentsForm.
            /// </summary>
            public DSWideButton(DSForms oForms, DSForm oForm) : base(oForms, oForm) { }
        }
    }

    public class GuiTests
    {
        // A window with an engine and two in-game forms. Each frame runs the next xdotool step
        // once the input of the previous one has reached the forms.
        private class GuiForm : DSWinForm
        {
            public DSGameEngine m_oEngine;
            public DSForm m_oMain, m_oTarget;
            /// <summary>
            /// Gets "Click" for each button click and "Changed" for each edit box change, in order;
            /// the xdotool test compares the whole list.
            /// </summary>
            public List<string> m_oLog = new List<string>();
            /// <summary>
            /// Set by the target form's DragDrop handler to the forms' drag data.
            /// </summary>
            public object m_oDropped;
            /// <summary>
            /// Each step builds its command only when dequeued, so screen points come from where
            /// the window is at that moment.
            /// </summary>
            private Queue<Func<string>> m_oSteps = new Queue<Func<string>>();
            /// <summary>
            /// Frames left before the next step: twenty at the start, fifteen after each command.
            /// </summary>
            private int m_nFramesToWait = 20;

            public GuiForm()
            {
                ClientSize = new Size(640, 480);
                TestSupport.FreshResourceManager();
                m_oEngine = new DSGameEngine(this, RenderMode.TwoD, false);
                m_oEngine.FrameMove += OnFrameMove;
                // A shared (non-exclusive) mouse, whose position is read from the window.
                m_oEngine.MouseInExclusiveMode = false;
                // No window manager runs under Xvfb to activate the window, so the test does; the
                // input wrapper reads input only while its window is active.
                Shown += (s, e) => OnActivated(EventArgs.Empty);

                // Control positions are relative to the form, and form positions match the
                // script's client points. With the form at (10,10), the button at (10,30) spans
                // client x 20 to 100 and y 40 to 64, which holds the first step's point (50,52).
                m_oMain = new DSForm(m_oEngine.Forms);
                m_oMain.Name = "frmMain";
                m_oMain.Location = new Point(10, 10);
                m_oMain.Size = new Vector2(300, 300);
                m_oEngine.Forms.Add(m_oMain);
                m_oMain.AddControl_Button("cmdOk", new Point(10, 30), new Vector2(80, 24), "OK").Click += (s, e) => m_oLog.Add("Click");
                m_oMain.AddControl_CheckBox("chkA", new Point(10, 60), new Vector2(80, 20), "A");
                m_oMain.AddControl_RadioButton("optX", 1, new Point(10, 90), new Vector2(80, 20), "X");
                m_oMain.AddControl_RadioButton("optY", 1, new Point(100, 90), new Vector2(80, 20), "Y");
                // The list's top is at client y 130, so the step at y 148 falls 18 pixels in; the
                // test expects index 1, "two".
                DSListBox oList = m_oMain.AddControl_ListBox("lstItems", new Point(10, 120), new Vector2(120, 64), ListBoxStyle.SingleSelection);
                oList.AddItem("one", 1);
                oList.AddItem("two", 2);
                // Each typed character raises Changed, which gives the three "Changed" entries
                // after "Click".
                m_oMain.AddControl_EditBox("txtName", new Point(10, 200), new Vector2(120, 24), "").Changed += (s, e) => m_oLog.Add("Changed");
                DSVertScrollBar oVert = new DSVertScrollBar(m_oEngine.Forms, m_oMain);
                m_oMain.AddControl(oVert, "scrVert", new Point(270, 30), new Vector2(16, 200));
                oVert.SetTrackRange(0, 100);
                DSHorzScrollBar oHorz = new DSHorzScrollBar(m_oEngine.Forms, m_oMain);
                m_oMain.AddControl(oHorz, "scrHorz", new Point(10, 260), new Vector2(200, 16));
                // With page 10 over 0 to 100, one right-arrow click is expected to move the track
                // from 0 to 1.
                oHorz.PageSize = 10;
                oHorz.SetTrackRange(0, 100);
                // A press on the form's empty area starts a drag.
                m_oMain.MouseDown += (s, e) => { if (m_oMain.GetControlAt(((DSMouseClickEventArgs)e).MousePosInControlSpace) == null) m_oMain.DoDragDrop("payload"); };

                // frmTarget covers client x 400 to 600 and y 10 to 210. The scripted drop and the
                // direct tests' drops at (500,130) land inside it.
                m_oTarget = new DSForm(m_oEngine.Forms);
                m_oTarget.Name = "frmTarget";
                m_oTarget.Location = new Point(400, 10);
                m_oTarget.Size = new Vector2(200, 200);
                m_oEngine.Forms.Add(m_oTarget);
                m_oTarget.DragDrop += (s, e) => m_oDropped = ((DSDragEventArgs)e).Forms.DragAndDropData;
                Script();
            }

            // Client point to screen point, for xdotool; taken when the step runs.
            private string At(int nX, int nY)
            {
                Point oPt = PointToScreen(new Point(nX, nY));
                // The --sync option makes xdotool wait until the pointer has arrived before the
                // rest of the command, such as the click, runs.
                return "mousemove --sync " + oPt.X + " " + oPt.Y;
            }

            private void Script()
            {
                m_oSteps.Enqueue(() => At(50, 52) + " click 1");        // button
                m_oSteps.Enqueue(() => At(30, 108) + " click 1");       // radio X
                m_oSteps.Enqueue(() => At(120, 108) + " click 1");      // radio Y
                m_oSteps.Enqueue(() => At(40, 148) + " click 1");       // list row "two"
                m_oSteps.Enqueue(() => At(212, 278) + " click 1");      // right arrow of the horizontal bar
                m_oSteps.Enqueue(() => At(50, 222) + " click 1");       // edit box gets the focus
                m_oSteps.Enqueue(() => "key a");                        // typing, one key per
                m_oSteps.Enqueue(() => "key b");                        // step so each is read
                m_oSteps.Enqueue(() => "key 1");                        // on its own
                // Client (150,250) is (140,240) in form space. That point lies between the edit
                // box, which ends at 224, and the horizontal bar at 260, where no control is, so
                // the form's own MouseDown starts the drag.
                m_oSteps.Enqueue(() => At(150, 250) + " mousedown 1");  // drag from the main form...
                m_oSteps.Enqueue(() => At(300, 120));
                m_oSteps.Enqueue(() => At(500, 120));                   // ...over the target form...
                m_oSteps.Enqueue(() => At(500, 130) + " mouseup 1");    // ...and drop
            }

            private void OnFrameMove(object sender, EventArgs e)
            {
                // The pre-decrement counts this frame, so with 20 the first step runs on the
                // twentieth frame and later steps on every fifteenth.
                if (--m_nFramesToWait > 0)
                    return;
                if (m_oSteps.Count == 0)
                {
                    // Closing the window when no steps remain lets the test move on past Run.
                    Close();
                    return;
                }
                // WaitForExit holds the frame until xdotool has sent its input; the fifteen-frame
                // wait then gives the engine time to read it.
                Process.Start("xdotool", m_oSteps.Dequeue()()).WaitForExit();
                m_nFramesToWait = 15;
            }
        }

        [Fact]
        public void FormAnswersClicksTypingAndDragSentToTheWindow()
        {
            GuiForm oWin = new GuiForm();

            // Blocks until the script closes the window; every assert after it reads state left by
            // the sent input.
            oWin.m_oEngine.Run();

            DSForm oMain = oWin.m_oMain;
            Assert.Equal(new[] { "Click", "Changed", "Changed", "Changed" }, oWin.m_oLog);
            // Clicking Y after X clears X, and "ab1" is the three keys in order.
            Assert.False(((DSRadioButton)oMain.GetControl("optX")).IsChecked);
            Assert.True(((DSRadioButton)oMain.GetControl("optY")).IsChecked);
            Assert.Equal(1, ((DSListBox)oMain.GetControl("lstItems")).GetSelectedIndex());
            Assert.Equal(1, ((DSHorzScrollBar)oMain.GetControl("scrHorz")).TrackPosition);
            Assert.Equal("ab1", ((DSEditBox)oMain.GetControl("txtName")).Text);
            Assert.Equal("payload", oWin.m_oDropped);
            // After the drop, no drag is left in progress.
            Assert.False(oWin.m_oEngine.Forms.DragAndDropInProgress);
        }

        [Fact]
        public void DragWithNoTargetRecordedDropsOnTheFormUnderTheCursor()
        {
            GuiForm oWin = new GuiForm();
            DSForms oForms = oWin.m_oEngine.Forms;

            // Released before any move: the form under the cursor takes the drop.
            oForms.DragAndDropInProgress = true;
            oForms.DragAndDropData = "payload";
            // (500,130) lies inside frmTarget.
            oForms.OnMouseUp(new Vector2(500, 130), 0);
            Assert.Equal("payload", oWin.m_oDropped);
            Assert.False(oForms.DragAndDropInProgress);

            // Moved first: the form under the cursor becomes the target.
            oWin.m_oDropped = null;
            oForms.DragAndDropInProgress = true;
            oForms.OnMouseMove(new Vector2(500, 120), new bool[8]);
            // The move alone records frmTarget as the form the drag is over.
            Assert.Same(oWin.m_oTarget, oForms.CurrentlyDragAndDropOver);
            oForms.OnMouseUp(new Vector2(500, 130), 0);
            Assert.Equal("payload", oWin.m_oDropped);
            oWin.Dispose();
        }

        [Fact]
        public void FormThatCannotBeDraggedStaysPutWhenItsTopStripIsDragged()
        {
            GuiForm oWin = new GuiForm();
            DSForms oForms = oWin.m_oEngine.Forms;
            oWin.m_oTarget.CanBeDragged = false;

            // (500,15) is 5 pixels below the target's top edge at 10, on its top strip. With
            // CanBeDragged false, the press, move and release leave it at (400,10).
            oForms.OnMouseDown(new Vector2(500, 15), 0);
            oForms.OnMouseMove(new Vector2(550, 60), new bool[8]);
            oForms.OnMouseUp(new Vector2(550, 60), 0);

            Assert.Equal(new Point(400, 10), oWin.m_oTarget.Location);
            oWin.Dispose();
        }

        /// <summary>
        /// An empty Form subclass, so the game window's class sits two levels below Form.
        /// </summary>
        private class BaseGameWindow : System.Windows.Forms.Form { }

        // The engine draws in a panel of a window whose class derives from another form class.
        private class GameWindow : BaseGameWindow
        {
            /// <summary>
            /// A 320 by 240 panel in a 640 by 480 client area; the engine gets the panel, not the
            /// window.
            /// </summary>
            public System.Windows.Forms.Panel m_oView = new System.Windows.Forms.Panel();

            public GameWindow()
            {
                ClientSize = new Size(640, 480);
                m_oView.Size = new Size(320, 240);
                Controls.Add(m_oView);
            }
        }

        [Fact]
        public void EngineInAPanelFindsItsWindowAndReadsNoButtonPressedBeforeAnyMouseEvent()
        {
            GameWindow oWin = new GameWindow();
            TestSupport.FreshResourceManager();

            DSGameEngine oEngine = new DSGameEngine(oWin.m_oView, RenderMode.TwoD, false);

            // TopmostForm must be the window holding the panel, and the three-entry button state
            // must be all false before any mouse event.
            Assert.Same(oWin, oEngine.DirectInput.TopmostForm);
            Assert.Equal(new bool[3], oEngine.MouseButtonState);
            oWin.Dispose();
        }

        [Fact]
        public void BackSpaceRemovesTheLastCharacterOfTheFocusedEditBox()
        {
            // Built with two null arguments, with no engine or window; the test calls the event
            // methods directly.
            DSForms oForms = new DSForms(null, null);
            DSForm oForm = new DSForm(oForms);
            DSEditBox oBox = oForm.AddControl_EditBox("txtWidth", new Point(10, 200), new Vector2(120, 24), "1x");
            int nChanged = 0;
            oBox.Changed += (s, e) => nChanged++;
            // The form is focused first and then the box within it, and back space goes to the
            // focused box.
            oForm.SetFocus();
            oForm.SetFocus(oBox);

            oForms.OnKeyDown(Key.Back, new bool[256]);
            Assert.Equal("1", oBox.Text);
            // "1x" loses x, then 1. The third back space finds empty text and raises no Changed,
            // so there are two changes in all.
            oForms.OnKeyDown(Key.Back, new bool[256]);
            oForms.OnKeyDown(Key.Back, new bool[256]);

            Assert.Equal("", oBox.Text);
            Assert.Equal(2, nChanged);
        }

        [Fact]
        public void HotKeyOfARadioButtonClearsTheOthersInItsGroup()
        {
            DSForms oForms = new DSForms(null, null);
            DSForm oForm = new DSForm(oForms);
            DSRadioButton oX = oForm.AddControl_RadioButton("optX", 1, new Point(10, 90), new Vector2(80, 20), "X");
            DSRadioButton oY = oForm.AddControl_RadioButton("optY", 1, new Point(100, 90), new Vector2(80, 20), "Y");
            oY.HotKey = Key.Y;
            oX.SetChecked(true, false);
            oForm.SetFocus();

            // The hot key takes effect on the key's release: Y becomes checked and X in the same
            // group 1 is cleared.
            oForms.OnKeyUp(Key.Y, new bool[256]);

            Assert.False(oX.IsChecked);
            Assert.True(oY.IsChecked);
        }

        [Fact]
        public void VerticalScrollBarAwayFromTheFormOriginPagesAndStepsWithinItsRange()
        {
            DSForms oForms = new DSForms(null, null);
            DSForm oForm = new DSForm(oForms);
            DSVertScrollBar oVert = new DSVertScrollBar(oForms, oForm);
            oForm.AddControl(oVert, "scrVert", new Point(270, 30), new Vector2(16, 200));
            oVert.SetTrackRange(0, 100);
            oVert.PageSize = 10;

            // A click on the track below the thumb pages down by one less than a page.
            oForm.OnMouseDown(new Vector2(278, 180), 0);
            oForm.OnMouseUp(new Vector2(278, 180), 0);
            // The bar spans form x 270 to 286 and y 30 to 230. The press at (278,180) is on the
            // track below the thumb at 0, and a page of 10 less one gives 9.
            Assert.Equal(9, oVert.TrackPosition);

            // With a page larger than the range, the down arrow leaves the position at the start.
            oVert.SetTrackRange(0, 5);
            // y 222 is near the bar's bottom end at 230, on the down arrow; with range 0 to 5 and
            // page 10, the position reads 0 afterward.
            oForm.OnMouseDown(new Vector2(278, 222), 0);
            oForm.OnMouseUp(new Vector2(278, 222), 0);
            Assert.Equal(0, oVert.TrackPosition);
        }

        [Fact]
        public void InputBoxClosedFromTheTitleBarIsCanceled()
        {
            DSInputBox oBox = new DSInputBox();
            // Close is what the title bar's close box does.
            oBox.Shown += (s, e) => oBox.Close();

            // A canceled box returns an empty string rather than the default "abc".
            Assert.Equal("", oBox.InputBox("Name?", "abc"));
            Assert.True(oBox.Canceled);
            oBox.Dispose();
        }

        [Fact]
        public void ImplimentsFormCopiesAControlWhoseNamespaceIsNotItsAssemblyName()
        {
            DSForms oForms = new DSForms(null, null);
            DSForm oDesign = new DSForm(oForms);
            // The design holds only the Widgets.DSWideButton; the copy must create that type, not
            // a plain DSButton.
            oDesign.AddControl(new Widgets.DSWideButton(oForms, oDesign), "cmdWide", new Point(10, 30), new Vector2(160, 24));
            DSForm oForm = new DSForm(oForms);

            oForm.ImplimentsForm(oDesign);

            Assert.IsType<Widgets.DSWideButton>(oForm.GetControl("cmdWide"));
        }

        [Fact]
        public void FormDesignSurvivesSerializeReadBackAndImplimentsForm()
        {
            DSForms oForms = new DSForms(null, null);
            DSForm oDesign = new DSForm(oForms);
            oDesign.Name = "frmDesign";
            oDesign.Size = new Vector2(320, 240);
            oDesign.AddControl_Button("cmdOk", new Point(10, 30), new Vector2(80, 24), "OK");
            // Each control gets settings that the asserts read back after the round trip: checked,
            // group 3, multiselection, text "abc", and the scroll range, step and position.
            oDesign.AddControl_CheckBox("chkA", new Point(10, 60), new Vector2(80, 20), "A").IsChecked = true;
            oDesign.AddControl_RadioButton("optX", 3, new Point(10, 90), new Vector2(80, 20), "X").SetChecked(true, false);
            oDesign.AddControl_ListBox("lstItems", new Point(10, 120), new Vector2(120, 64), ListBoxStyle.Multiselection);
            oDesign.AddControl_EditBox("txtName", new Point(10, 200), new Vector2(120, 24), "abc");
            DSVertScrollBar oVert = new DSVertScrollBar(oForms, oDesign);
            oDesign.AddControl(oVert, "scrVert", new Point(270, 30), new Vector2(16, 200));
            oVert.SetTrackRange(0, 100);
            oVert.SmallChange = 5;
            oVert.TrackPosition = 20;

            DSForm oReadBack = new DSForm(oForms);
            // Goes through Serialize, then DeSerialize into a second form, then ImplimentsForm
            // into a third. The name is checked on the read-back form, and size and controls are
            // checked on the copy.
            oReadBack.DeSerialize(oDesign.Serialize());
            DSForm oForm = new DSForm(oForms);
            oForm.ImplimentsForm(oReadBack);

            Assert.Equal("frmDesign", oReadBack.Name);
            Assert.Equal(new Vector2(320, 240), oForm.Size);
            // Six controls: button, check box, radio button, list box, edit box and the added
            // scroll bar.
            Assert.Equal(6, oForm.Controls.Count);
            Assert.Equal("OK", ((DSButton)oForm.GetControl("cmdOk")).Label);
            Assert.True(((DSCheckBox)oForm.GetControl("chkA")).IsChecked);
            DSRadioButton oRadio = (DSRadioButton)oForm.GetControl("optX");
            Assert.True(oRadio.IsChecked);
            Assert.Equal(3, oRadio.ButtonGroup);
            Assert.Equal(new Point(10, 90), oRadio.Location);
            // The copied radio button belongs to the new form, not to the design or the read-back
            // form.
            Assert.Same(oForm, oRadio.Form);
            Assert.Equal(ListBoxStyle.Multiselection, ((DSListBox)oForm.GetControl("lstItems")).Style);
            Assert.Equal("abc", ((DSEditBox)oForm.GetControl("txtName")).Text);
            DSVertScrollBar oScroll = (DSVertScrollBar)oForm.GetControl("scrVert");
            // EndRange 100, position 20 and small change 5 are compared together as one array.
            Assert.Equal(new object[] { 100, 20, 5 }, new object[] { oScroll.EndRange, oScroll.TrackPosition, oScroll.SmallChange });
        }
    }
}
