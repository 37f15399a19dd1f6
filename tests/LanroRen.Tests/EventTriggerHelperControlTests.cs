/*
 * Drives the event-trigger panel as the editor joins it: HookUp over a widget on a small file, the
 * editor's callbacks recorded, the user's clicks, edits, drags and dialog answers played on the
 * real controls. One test per job in JOBS.md, then the rules those jobs rest on.
 */
namespace LanroRen.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using CustomControls;
    using hkClipTimeline;
    using HavokAssembly;
    using Xunit;

    /// <summary>
    /// xUnit makes a new instance for each test, so every instance field below starts fresh; the
    /// static fields do not.
    /// </summary>
    public class EventTriggerHelperControlTests
    {
        /// <summary>
        /// Static because the message pump's receivers are static and the one receiver is added
        /// once, in the static constructor; s_SelectionCount lets a test check that no selection
        /// was broadcast at all.
        /// </summary>
        private static object s_Selection;
        private static int s_SelectionCount;

        private readonly hkRefFile m_File = new hkRefFile("File");
        private readonly hkEvent m_Footstep, m_Jump, m_Land;
        private readonly hkCustomEventPayload m_Dust, m_Sound;
        private readonly hkClip[] m_Clips;
        /// <summary>
        /// Records of the editor's callbacks: each update value, each split trigger with its new
        /// time, the number of rebuilds and the last widget reported as selected.
        /// </summary>
        private readonly List<float> m_Updates = new List<float>();
        private readonly List<hkEventTrigger> m_Splits = new List<hkEventTrigger>();
        private readonly List<float> m_SplitValues = new List<float>();
        private int m_Rebuilds;
        private TimelineWidget m_Selected;
        private TimelineWidget m_Widget;
        private EventTriggerHelperControl m_Panel;

        static EventTriggerHelperControlTests()
        {
            hkMessagePump.AddReceiver(delegate(object sender, string message, object p1, object p2, object p3)
            {
                if (message == "SelectionChanged")
                {
                    s_Selection = p1;
                    s_SelectionCount++;
                }
                return null;
            });
        }

        public EventTriggerHelperControlTests()
        {
            // The events and payloads are created out of name order (Jump before Footstep, Sound
            // before Dust), so the lists that Pick expects, "Footstep, Jump, Land" and "Dust,
            // Sound", show that the picker sorts by name.
            m_Jump = new hkEvent("Jump", m_File);
            m_Footstep = new hkEvent("Footstep", m_File);
            m_Land = new hkEvent("Land", m_File);
            m_Sound = new hkCustomEventPayload("Sound", m_File);
            m_Dust = new hkCustomEventPayload("Dust", m_File);
            m_Clips = new[] { new hkClip("Walk", m_File), new hkClip("Run", m_File), new hkClip("Idle", m_File) };
        }

        /// <summary>
        /// Every trigger has the same name; the clip link is what gives a row its clip label. A
        /// null event or payload leaves that reference list empty.
        /// </summary>
        private hkEventTrigger Trigger(int clip, hkEvent evt, hkCustomEventPayload payload, float time)
        {
            hkEventTrigger trigger = new hkEventTrigger("trigger", m_File);
            m_Clips[clip].Triggers.AddRef(trigger.ParentNodes);
            if (evt != null)
            {
                trigger.Event.AddRef(evt.ParentNodes);
            }
            if (payload != null)
            {
                trigger.EventPayload.AddRef(payload.ParentNodes);
            }
            trigger.Time = time;
            return trigger;
        }

        /// <summary>
        /// Shows a panel hooked as the example hooks it: update sets the widget and the triggers'
        /// times, rebuild refreshes the panel, split gives the trigger its new time.
        /// </summary>
        private void Show(params hkEventTrigger[] triggers)
        {
            // Only more than one trigger gets a ParentObjList, so a single-trigger widget keeps a
            // null list, as the example's single panel does.
            m_Widget = new TimelineWidget { ParentObj = triggers[0], Value = triggers[0].Time, realMin = 0, realMax = 1 };
            if (triggers.Length > 1)
            {
                m_Widget.ParentObjList = triggers.Cast<object>().ToList();
            }
            m_Panel = new EventTriggerHelperControl();
            m_Panel.HookUp(m_Widget,
                delegate(TimelineWidget w) { m_Rebuilds++; m_Panel.UpdateControl(false); },
                delegate(TimelineWidget w, float value, bool stillChanging)
                {
                    m_Updates.Add(value);
                    w.Value = value;
                    foreach (object o in (w.ParentObjList ?? new List<object> { w.ParentObj }))
                    {
                        ((hkEventTrigger)o).Time = value;
                    }
                },
                delegate(EventTriggerHelperControl sender, TimelineWidget w, hkEventTrigger trigger, float newVal)
                {
                    m_Splits.Add(trigger);
                    m_SplitValues.Add(newVal);
                    trigger.Time = newVal;
                },
                delegate(TimelineWidget w) { m_Selected = w; });
            Form form = new Form();
            form.Controls.Add(m_Panel);
            // Showing the form creates the controls' handles, which the spinner's BeginInvoke
            // needs, and makes Visible report true for shown children, as J2 checks.
            form.Show();
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Rows reuse the panel's control names, so Controls.Find, which searches all
            // descendants, can return several matches; only the one whose owner is the given
            // parent is taken, and First throws when there is none.
            return (T)parent.Controls.Find(name, true).First(c => OwnerOf(c) == parent);
        }

        /// <summary>
        /// The panel, row or dialog that holds the control.
        /// </summary>
        private static Control OwnerOf(Control c)
        {
            do
            {
                // Starting from the parent means a row searched from its own panel gets the panel
                // as owner, not itself; a spinner, which is not a UserControl, gets the panel or
                // row that holds it.
                c = c.Parent;
            }
            while (!(c is UserControl) && !(c is Form));
            return c;
        }

        private T Find<T>(string name) where T : Control
        {
            return Find<T>(m_Panel, name);
        }

        private List<EventTriggerControl> Rows
        {
            // Rows in childTable's control order; the list is empty before the expand button is
            // clicked and after a split clears the rows.
            get { return Find<Control>("childTable").Controls.OfType<EventTriggerControl>().ToList(); }
        }

        /// <summary>
        /// Raises a protected On... method, as the user's mouse would.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs e)
        {
            // GetMethod with NonPublic and Instance finds protected methods inherited from base
            // classes, such as OnClick on a Label, and the parameter type picks the overload that
            // takes this kind of EventArgs.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        private static void Click(Control control)
        {
            Raise(control, "OnClick", EventArgs.Empty);
        }

        private static DragEventArgs Drag(object node)
        {
            // The node is wrapped under its own type's format with Copy allowed and Effect at
            // None, so a test can read back what OnDragOver set Effect to.
            return new DragEventArgs(new DataObject(node), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
        }

        /// <summary>
        /// Runs act while a timer answers the first modal dialog it opens.
        /// </summary>
        private static void Answer(Action act, Action<Form> answer)
        {
            bool answered = false;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // ShowDialog runs its own message loop inside act, and this Windows Forms timer
                // ticks on that loop, so it can find the modal form while act is still blocked.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    // Stopping before answering means only the first dialog is answered.
                    timer.Stop();
                    answered = true;
                    answer(dialog);
                }
            };
            timer.Start();
            act();
            timer.Dispose();
            // Fails a test whose action opened no dialog, so the answer's own asserts cannot be
            // skipped without notice.
            Assert.True(answered, "no dialog opened");
        }

        /// <summary>
        /// Answers a picker: checks its list and selection, then picks an item with OK, or Cancel.
        /// </summary>
        private static Action<Form> Pick(string[] listed, object preselected, object choice)
        {
            return delegate(Form f)
            {
                hkSelectObjectsForm dlg = (hkSelectObjectsForm)f;
                // Checks the listed names in order and the item preselected from the current
                // reference; null means nothing is selected.
                Assert.Equal(listed, dlg.TargetList.Items.Cast<object>().Select(o => o.ToString()));
                Assert.Equal(preselected, dlg.TargetList.SelectedItem);
                dlg.TargetList.SelectedItem = choice;
                // Setting SelectedItem to null clears the selection, and a null choice then
                // presses Cancel instead of OK.
                Find<Button>(dlg, choice == null ? "cancel" : "ok").PerformClick();
            };
        }

        private static Action<Form> Confirm(DialogResult result)
        {
            // The button whose text, with any "&" mnemonic marker removed, matches the result's
            // name is pressed, so "&Yes" matches DialogResult.Yes.
            return delegate(Form f) { f.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == result.ToString()).PerformClick(); };
        }

        [Fact]
        public void J1_ShowsOneTrigger()
        {
            Show(Trigger(0, m_Footstep, m_Dust, 0.25f));
            Assert.Equal("Footstep", Find<Label>("eventNameTextBox").Text);
            Assert.Equal("Dust", Find<Label>("payloadNameTextbox").Text);
            Assert.Equal(0.25m, Find<hkSpinnerControl>("timeSpinner").Value);
            Assert.False(Find<CheckBox>("relativeToEndCheckBox").Checked);
            Assert.False(Find<CheckBox>("acyclicCheckBox").Checked);
            Assert.Equal("Walk", Find<Label>("selectedClips").Text);
            Assert.False(Find<CheckBox>("expandButton").Visible);

            // Re-hooking the same panel with null callbacks shows a trigger with no payload: the
            // label reads "no payload" in silver.
            m_Panel.HookUp(new TimelineWidget { ParentObj = Trigger(1, m_Jump, null, 0.5f) }, null, null, null, null);
            Assert.Equal("no payload", Find<Label>("payloadNameTextbox").Text);
            Assert.Equal(Color.Silver, Find<Label>("payloadNameTextbox").ForeColor);
        }

        [Fact]
        public void J1_TriggerWithNoEventLeavesTheControlsAsTheyWere()
        {
            Show(Trigger(0, m_Footstep, m_Dust, 0.25f));
            // A trigger with no event does not replace what the panel shows: the Footstep
            // trigger's texts and time stay.
            m_Panel.HookUp(new TimelineWidget { ParentObj = Trigger(1, null, m_Sound, 0.75f) }, null, null, null, null);
            Assert.Equal("Footstep", Find<Label>("eventNameTextBox").Text);
            Assert.Equal("Dust", Find<Label>("payloadNameTextbox").Text);
            Assert.Equal(0.25m, Find<hkSpinnerControl>("timeSpinner").Value);
        }

        [Fact]
        public void J2_ExpandsSharedTriggersIntoRows()
        {
            Show(Trigger(0, m_Jump, null, 0.5f), Trigger(1, m_Land, m_Dust, 0.5f), Trigger(2, m_Jump, null, 0.5f));
            // Three shared triggers show "(3 Clips)" instead of a clip name, and their rows are
            // built only when the expand button is first clicked.
            Assert.Equal("(3 Clips)", Find<Label>("selectedClips").Text);
            Assert.True(Find<CheckBox>("expandButton").Visible);
            Assert.Empty(Rows);

            Click(Find<CheckBox>("expandButton"));
            Assert.Equal(new[] { "Walk", "Run", "Idle" }, Rows.Select(r => r.selectedClip.Text));
            // The rows follow ParentObjList order, each showing its own trigger's event and
            // payload, even though the widget is for the first trigger.
            Assert.Equal(new[] { "Jump", "Land", "Jump" }, Rows.Select(r => r.eventNameTextBox.Text));
            Assert.Equal(new[] { "no payload", "Dust", "no payload" }, Rows.Select(r => r.payloadNameTextbox.Text));
            Assert.All(Rows, r => Assert.Equal(0.5m, r.timeSpinner.Value));
            Assert.True(Find<Control>("childTable").Visible);

            Click(Find<CheckBox>("expandButton"));
            Assert.False(Find<Control>("childTable").Visible);
        }

        [Fact]
        public void J3_EditingTheTimeFollowsTheSignAndUpdatesTheWidget()
        {
            hkEventTrigger trigger = Trigger(0, m_Footstep, null, 0.25f);
            Show(trigger);
            hkSpinnerControl spinner = Find<hkSpinnerControl>("timeSpinner");
            CheckBox relative = Find<CheckBox>("relativeToEndCheckBox");

            // A negative time ticks relative-to-end, and the value goes through the update
            // callback to the widget and the trigger unchanged.
            spinner.Value = -0.3m;
            Assert.True(relative.Checked);
            Assert.Equal(-0.3f, m_Updates.Last());
            Assert.Equal(-0.3m, spinner.Value);
            Assert.Equal(-0.3f, trigger.Time);

            int updates = m_Updates.Count;
            // Zero keeps relative-to-end ticked, and the update count rising by exactly one shows
            // that one edit sends one update.
            spinner.Value = 0m;
            Assert.True(relative.Checked);
            Assert.Equal(0f, m_Updates.Last());
            Assert.Equal(updates + 1, m_Updates.Count);

            spinner.Value = 0.4m;
            Assert.False(relative.Checked);
            Assert.Equal(0.4f, m_Updates.Last());
            Assert.Equal(0.4m, spinner.Value);
        }

        [Fact]
        public void J4_RelativeToEndResignsEverySharedTrigger()
        {
            hkEventTrigger[] triggers = { Trigger(0, m_Jump, null, 0.5f), Trigger(1, m_Jump, null, 0.5f), Trigger(2, m_Jump, null, 0.5f) };
            Show(triggers);
            // Ticking acyclic on the top panel sets it on all three triggers, not just the
            // widget's own.
            Click(Find<CheckBox>("acyclicCheckBox"));
            Assert.All(triggers, t => Assert.True(t.UseAcyclic));

            // Relative-to-end clears acyclic on every trigger and flips the value's sign: 0.5
            // becomes -0.5 in the widget, the update and the spinner. m_Rebuilds counts the
            // rebuilds of both clicks together.
            Click(Find<CheckBox>("relativeToEndCheckBox"));
            Assert.All(triggers, t => Assert.True(t.UseRelativeToEnd));
            Assert.All(triggers, t => Assert.False(t.UseAcyclic));
            Assert.False(Find<CheckBox>("acyclicCheckBox").Checked);
            Assert.True(m_Widget.m_negated);
            Assert.Equal(-0.5f, m_Updates.Last());
            Assert.Equal(-0.5m, Find<hkSpinnerControl>("timeSpinner").Value);
            Assert.Equal(3, m_Rebuilds);

            Click(Find<CheckBox>("relativeToEndCheckBox"));
            Assert.All(triggers, t => Assert.False(t.UseRelativeToEnd));
            Assert.Equal(0.5f, m_Updates.Last());
        }

        [Fact]
        public void J5_AcyclicSetsEveryTriggerAndRowAndMakesTheValuePositive()
        {
            hkEventTrigger[] triggers = { Trigger(0, m_Jump, null, 0.5f), Trigger(1, m_Jump, null, 0.5f) };
            Show(triggers);
            Click(Find<CheckBox>("expandButton"));
            // Expanding first means the rows exist when acyclic is ticked, so the test also checks
            // each row's check box.
            Click(Find<CheckBox>("relativeToEndCheckBox"));
            Assert.Equal(-0.5f, m_Widget.Value);

            // Acyclic turns -0.5 back to 0.5 and clears m_negated; an edit on the top panel
            // updates all triggers through the widget, so no split is made.
            Click(Find<CheckBox>("acyclicCheckBox"));
            Assert.All(triggers, t => Assert.True(t.UseAcyclic));
            Assert.All(Rows, r => Assert.True(r.acyclicCheckBox.Checked));
            Assert.Equal(0.5f, m_Updates.Last());
            Assert.False(m_Widget.m_negated);
            Assert.Empty(m_Splits);
            Assert.Equal(2, m_Rebuilds);
        }

        [Fact]
        public void J6_ChoosesTheEvent()
        {
            hkEventTrigger trigger = Trigger(0, m_Jump, null, 0.5f);
            Show(trigger);
            // The picker lists every event of the file sorted by name with the current Jump
            // preselected; choosing Land replaces Jump, leaving one reference, and the choose
            // button also reports the widget as selected.
            Answer(() => Click(Find<Button>("chooseItemButton")), Pick(new[] { "Footstep", "Jump", "Land" }, m_Jump, m_Land));
            Assert.Same(m_Land, trigger.Event.QuickDeref(0));
            Assert.Equal(1, trigger.Event.RefCount);
            Assert.Equal("Land", Find<Label>("eventNameTextBox").Text);
            Assert.Same(m_Widget, m_Selected);

            // Cancel leaves the event as it was.
            Answer(() => Click(Find<Button>("chooseItemButton")), Pick(new[] { "Footstep", "Jump", "Land" }, m_Land, null));
            Assert.Same(m_Land, trigger.Event.QuickDeref(0));
        }

        [Fact]
        public void J6_SharedTriggersEachGetTheChosenEvent()
        {
            hkEventTrigger[] triggers = { Trigger(0, m_Jump, null, 0.5f), Trigger(1, m_Land, null, 0.5f), Trigger(2, m_Jump, null, 0.5f) };
            Show(triggers);
            // The preselection comes from the widget's own trigger (Jump), although the Run
            // trigger has Land; the choice is given to all three.
            Answer(() => Click(Find<Button>("chooseItemButton")), Pick(new[] { "Footstep", "Jump", "Land" }, m_Jump, m_Footstep));
            Assert.All(triggers, t => Assert.Same(m_Footstep, t.Event.QuickDeref(0)));
            Assert.All(triggers, t => Assert.Equal(1, t.Event.RefCount));
        }

        [Fact]
        public void J7_PicksThePayloadForEverySharedTrigger()
        {
            hkEventTrigger[] triggers = { Trigger(0, m_Jump, m_Dust, 0.5f), Trigger(1, m_Jump, null, 0.5f), Trigger(2, m_Jump, m_Dust, 0.5f) };
            Show(triggers);
            // Cancel adds no payload to the trigger that had none.
            Answer(() => Click(Find<Button>("payloadLoadButton")), Pick(new[] { "Dust", "Sound" }, m_Dust, null));
            Assert.Null(triggers[1].EventPayload.QuickDeref(0));

            Answer(() => Click(Find<Button>("payloadLoadButton")), Pick(new[] { "Dust", "Sound" }, m_Dust, m_Sound));
            Assert.All(triggers, t => Assert.Same(m_Sound, t.EventPayload.QuickDeref(0)));
            Assert.All(triggers, t => Assert.Equal(1, t.EventPayload.RefCount));
            Assert.Equal("Sound", Find<Label>("payloadNameTextbox").Text);
        }

        [Fact]
        public void J8_DroppingAPayloadAsksAndReplacesIt()
        {
            hkEventTrigger trigger = Trigger(0, m_Jump, m_Dust, 0.5f);
            Show(trigger);
            Label label = Find<Label>("payloadNameTextbox");
            DragEventArgs over = Drag(m_Sound);
            // Dragging a payload over the payload label allows Copy.
            Raise(label, "OnDragOver", over);
            Assert.Equal(DragDropEffects.Copy, over.Effect);

            // A drop asks first; No keeps Dust.
            Answer(() => Raise(label, "OnDragDrop", Drag(m_Sound)), Confirm(DialogResult.No));
            Assert.Same(m_Dust, trigger.EventPayload.QuickDeref(0));

            // Yes replaces Dust with Sound, leaving one reference, and the label shows the new
            // name.
            Answer(() => Raise(label, "OnDragDrop", Drag(m_Sound)), Confirm(DialogResult.Yes));
            Assert.Same(m_Sound, trigger.EventPayload.QuickDeref(0));
            Assert.Equal(1, trigger.EventPayload.RefCount);
            Assert.Equal("Sound", label.Text);
        }

        [Fact]
        public void J8_ADropOfAnotherTypeIsRefused()
        {
            hkEventTrigger trigger = Trigger(0, m_Jump, m_Dust, 0.5f);
            Show(trigger, Trigger(1, m_Jump, m_Dust, 0.5f));
            Click(Find<CheckBox>("expandButton"));
            // An event is refused over both the top label and a row's label.
            foreach (Label label in new[] { Find<Label>("payloadNameTextbox"), Rows[1].payloadNameTextbox })
            {
                DragEventArgs over = Drag(m_Land);
                Raise(label, "OnDragOver", over);
                Assert.Equal(DragDropEffects.None, over.Effect);
            }
            // No Answer is used here, since dropping a refused type is expected to open no dialog
            // and change nothing.
            Raise(Find<Label>("payloadNameTextbox"), "OnDragDrop", Drag(m_Land));
            Assert.Same(m_Dust, trigger.EventPayload.QuickDeref(0));
        }

        [Fact]
        public void J9_EditingARowTimeSplitsExactlyThatTriggerOff()
        {
            hkEventTrigger[] triggers = { Trigger(0, m_Jump, null, 0.5f), Trigger(1, m_Jump, null, 0.5f), Trigger(2, m_Jump, null, 0.5f) };
            Show(triggers);
            Click(Find<CheckBox>("expandButton"));
            // Editing one row's time splits just that trigger off with the new time: the widget's
            // list drops triggers[1], the rows are cleared and the other two keep 0.5.
            Rows[1].timeSpinner.Value = 0.7m;
            Assert.Equal(new[] { triggers[1] }, m_Splits);
            Assert.Equal(0.7f, m_SplitValues[0]);
            Assert.Equal(new object[] { triggers[0], triggers[2] }, m_Widget.ParentObjList.Cast<object>());
            Assert.Empty(Rows);
            Assert.All(new[] { triggers[0], triggers[2] }, t => Assert.Equal(0.5f, t.Time));
        }

        [Fact]
        public void J9_EachRowActionSplitsItsTriggerOff()
        {
            // Six triggers allow five splits. After each split the list loses its second trigger,
            // so Rows[1] moves on: triggers[1], then [2], [3], [4] and [5].
            hkEventTrigger[] triggers = { Trigger(0, m_Jump, null, 0.5f), Trigger(1, m_Jump, null, -0.25f), Trigger(2, m_Jump, null, 0.5f), Trigger(0, m_Jump, null, 0.5f), Trigger(1, m_Jump, null, 0.5f), Trigger(2, m_Jump, null, 0.5f) };
            Show(triggers);
            Click(Find<CheckBox>("expandButton"));

            // Ticking acyclic on a row clears relative-to-end on that trigger, although its time
            // is -0.25.
            Click(Rows[1].acyclicCheckBox);
            Assert.True(triggers[1].UseAcyclic);
            Assert.False(triggers[1].UseRelativeToEnd);
            // A split clears the rows, so the panel is refreshed before the next row is used.
            m_Panel.UpdateControl(false);

            Click(Rows[1].relativeToEndCheckBox);
            // triggers[2] is at 0.5, and relative-to-end splits it off at -0.5.
            Assert.Equal(-0.5f, m_SplitValues.Last());
            m_Panel.UpdateControl(false);

            // Cancelling a row's picker makes no split: the count stays at 2.
            Answer(() => Click(Rows[1].chooseItemButton), Pick(new[] { "Footstep", "Jump", "Land" }, null, null));
            Assert.Equal(2, m_Splits.Count);
            Answer(() => Click(Rows[1].chooseItemButton), Pick(new[] { "Footstep", "Jump", "Land" }, null, m_Land));
            Assert.Same(m_Land, m_Splits.Last().Event.QuickDeref(0));
            m_Panel.UpdateControl(false);

            Answer(() => Click(Rows[1].payloadLoadButton), Pick(new[] { "Dust", "Sound" }, null, null));
            Assert.Equal(3, m_Splits.Count);
            Answer(() => Click(Rows[1].payloadLoadButton), Pick(new[] { "Dust", "Sound" }, null, m_Sound));
            Assert.Same(m_Sound, m_Splits.Last().EventPayload.QuickDeref(0));
            m_Panel.UpdateControl(false);

            // A drop confirmed on a row splits off the last shared-but-one trigger, so only
            // triggers[0] is left, untouched, with no payload.
            Answer(() => Raise(Rows[1].payloadNameTextbox, "OnDragDrop", Drag(m_Dust)), Confirm(DialogResult.Yes));
            Assert.Same(m_Dust, m_Splits.Last().EventPayload.QuickDeref(0));

            Assert.Equal(new[] { triggers[1], triggers[2], triggers[3], triggers[4], triggers[5] }, m_Splits);
            Assert.Equal(new object[] { triggers[0] }, m_Widget.ParentObjList.Cast<object>());
            Assert.Null(triggers[0].EventPayload.QuickDeref(0));
        }

        [Fact]
        public void J10_DoubleClickSelectsTheReferencedObject()
        {
            Show(Trigger(0, m_Jump, null, 0.5f), Trigger(1, m_Land, m_Dust, 0.5f));
            Click(Find<CheckBox>("expandButton"));
            // A double-click on the event label broadcasts "SelectionChanged" with the event
            // itself; a row's label selects that row's own event.
            Raise(Find<Label>("eventNameTextBox"), "OnDoubleClick", EventArgs.Empty);
            Assert.Same(m_Jump, s_Selection);
            Raise(Rows[1].eventNameTextBox, "OnDoubleClick", EventArgs.Empty);
            Assert.Same(m_Land, s_Selection);

            int count = s_SelectionCount;
            // With no payload there is nothing to select, so no broadcast is made and the count
            // stays the same.
            Raise(Find<Label>("payloadNameTextbox"), "OnDoubleClick", EventArgs.Empty);
            Assert.Equal(count, s_SelectionCount);

            // A fresh panel with a payload shows that the payload label also selects its node.
            Show(Trigger(0, m_Jump, m_Dust, 0.5f));
            Raise(Find<Label>("payloadNameTextbox"), "OnDoubleClick", EventArgs.Empty);
            Assert.Same(m_Dust, s_Selection);
        }

        [Fact]
        public void J11_ClicksReportTheWidget()
        {
            Show(Trigger(0, m_Jump, null, 0.5f));
            Control spinner = Find<Control>("timeSpinner");
            foreach (Control c in new Control[] { spinner.Controls[0], spinner.Controls[1], Find<Control>("eventNameTextBox"), Find<Control>("selectedClips") })
            {
                m_Selected = null;
                Click(c);
                Assert.Same(m_Widget, m_Selected);
            }
            m_Selected = null;
            Raise(m_Panel, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Assert.Same(m_Widget, m_Selected);
        }

        [Fact]
        public void J12_FollowsTheEditorsConfig()
        {
            hkEventTrigger trigger = Trigger(0, m_Jump, null, 0.5f);
            Show(trigger, Trigger(1, m_Jump, null, 0.5f));
            Click(Find<CheckBox>("expandButton"));
            hkSpinnerControl spinner = Find<hkSpinnerControl>("timeSpinner");
            try
            {
                // Each SetValue broadcasts "ConfigEdited"; at 30 frames per second the step is one
                // frame, 1/30 s, shown with no decimals.
                hkDataStore.Config.SetValue("Playback.SamplesPerSecond", 30);
                hkDataStore.Config.SetValue("Playback.TimeDisplayUnits", "Frames");
                Assert.Equal(1m / 30m, spinner.Increment);
                Assert.Equal(0, spinner.DecimalPlaces);
            }
            finally
            {
                // hkDataStore.Config is static and shared by every test, so the units are set back
                // to seconds even when an assert fails.
                hkDataStore.Config.SetValue("Playback.TimeDisplayUnits", "Seconds");
            }
            Assert.Equal(0.01m, spinner.Increment);
            Assert.Equal(3, spinner.DecimalPlaces);

            // The event is changed without the panel's knowledge, and the "ConfigLoaded" broadcast
            // is what makes the label show Land.
            trigger.Event.ClearRefs();
            trigger.Event.AddRef(m_Land.ParentNodes);
            hkMessagePump.Broadcast(this, "ConfigLoaded", null, null, null);
            Label label = Find<Label>("eventNameTextBox");
            Assert.Equal("Land", label.Text);

            // A disposed panel no longer follows, and one not yet hooked up has nothing to show.
            m_Panel.Dispose();
            trigger.Event.ClearRefs();
            trigger.Event.AddRef(m_Jump.ParentNodes);
            // An unhooked panel receives the broadcast without failing; the disposed panel's label
            // keeps Land although the event is Jump again.
            using (new EventTriggerHelperControl())
            {
                hkMessagePump.Broadcast(this, "ConfigLoaded", null, null, null);
            }
            Assert.Equal("Land", label.Text);
        }

        [Fact]
        public void J13_ShowsTimeInOtherUnits()
        {
            Show(Trigger(0, m_Jump, null, 0.25f), Trigger(1, m_Jump, null, 0.25f));
            Click(Find<CheckBox>("expandButton"));
            // 0.25 × 30 = 7.5 is shown as "8" in both spinners, while Value stays 0.25.
            m_Panel.UpdateTimeMultiplierControls(30, true);
            foreach (hkSpinnerControl s in new[] { Find<hkSpinnerControl>("timeSpinner"), Rows[1].timeSpinner })
            {
                Assert.Equal("8", s.Text);
                Assert.Equal(0.25m, s.Value);
            }
            // Showing the rounded frame count does not write it back into the time.
            Assert.Equal(0.25f, m_Widget.Value);
            Assert.Equal(0.25f, ((hkEventTrigger)m_Widget.ParentObj).Time);
            Assert.Empty(m_Updates);
            Assert.Empty(m_Splits);
            // With 2 and false, 0.25 × 2 = 0.5 is shown with five decimals as "0.50000".
            m_Panel.UpdateTimeMultiplierControls(2, false);
            Assert.Equal("0.50000", Rows[0].timeSpinner.Text);
            Assert.Equal(5, Find<hkSpinnerControl>("timeSpinner").DecimalPlaces);
        }

        [Fact]
        public void J14_HidesTheClipLabelAndGivesTheWidgetBack()
        {
            Show(Trigger(0, m_Jump, null, 0.5f));
            m_Panel.ShowClipSelected(false);
            Assert.False(Find<Label>("selectedClips").Visible);
            m_Panel.ShowClipSelected(true);
            Assert.True(Find<Label>("selectedClips").Visible);
            Assert.Same(m_Widget, m_Panel.GetWidget());
        }

        [Fact]
        public void J15_TogglesExplainThemselves()
        {
            Show(Trigger(0, m_Jump, null, 0.5f), Trigger(1, m_Jump, null, 0.5f));
            Click(Find<CheckBox>("expandButton"));
            foreach (Control owner in new Control[] { m_Panel, Rows[1] })
            {
                // The panel and the rows give the two check boxes the same tool tips.
                Assert.Equal("Allow trigger to fire on re-loop of clip when on(cyclic trigger)", ToolTipOf(Find<Control>(owner, "acyclicCheckBox")));
                Assert.Equal("Make time relative to end of clip(relative to end)", ToolTipOf(Find<Control>(owner, "relativeToEndCheckBox")));
            }
        }

        /// <summary>
        /// The text of the ToolTip that listens for the mouse entering the control.
        /// </summary>
        private static string ToolTipOf(Control control)
        {
            // A ToolTip listens for MouseEnter on each control it covers; the private event key
            // and the control's Events list are read by reflection, and Single requires exactly
            // one ToolTip among that event's handlers.
            object key = typeof(Control).GetField("MouseEnterEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            System.ComponentModel.EventHandlerList events = (System.ComponentModel.EventHandlerList)typeof(Control).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control, null);
            ToolTip tip = events[key].GetInvocationList().Select(d => d.Target).OfType<ToolTip>().Single();
            return tip.GetToolTip(control);
        }
    }
}
