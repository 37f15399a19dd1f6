/*
 * The example start: builds a small file in the stand-in model and shows the event-trigger panel
 * twice, over one trigger and over triggers shared by three clips. It does the editor's part of
 * each callback and prints one line for each; the argument "frames" shows time in frames.
 */
namespace ClipEditor
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using hkClipTimeline;
    using HavokAssembly;
    using LanroRen;

    static class Program
    {
        /// <summary>
        /// The widget of the panel last clicked.
        /// </summary>
        private static TimelineWidget m_SelectedWidget;

        /// <summary>
        /// Windows Forms drag-and-drop, which DoDragDrop in the node list uses, needs the main
        /// thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // Registered before any config edit, so every broadcast is printed, including the
            // "ConfigEdited" messages from the frames setup below and the "SelectionChanged" ones
            // a double-click on a panel label sends; the returned null is ignored by the pump.
            hkMessagePump.AddReceiver(delegate(object sender, string message, object parm1, object parm2, object parm3)
            {
                Console.WriteLine("message: " + message + " " + parm1);
                return null;
            });

            // Each node constructor adds the node to the file's ParentNodes, so the file
            // enumerates them in creation order; Land and Sound are kept only through the file, as
            // extra choices for the pickers and the node list.
            hkRefFile file = new hkRefFile("Example");
            hkEvent footstep = new hkEvent("Footstep", file);
            hkEvent jump = new hkEvent("Jump", file);
            new hkEvent("Land", file);
            hkCustomEventPayload dust = new hkCustomEventPayload("Dust", file);
            new hkCustomEventPayload("Sound", file);
            hkClip[] clips = { new hkClip("Walk", file), new hkClip("Run", file), new hkClip("Idle", file) };

            TimelineWidget single = NewWidget(NewTrigger(file, clips[0], footstep, dust, 0.25f));
            // ParentObjList starts with ParentObj itself, so the list holds all three Jump
            // triggers at 0.5 and the widget's own trigger is one of them.
            TimelineWidget shared = NewWidget(NewTrigger(file, clips[0], jump, null, 0.5f));
            shared.ParentObjList = new List<object> { shared.ParentObj, NewTrigger(file, clips[1], jump, null, 0.5f), NewTrigger(file, clips[2], jump, null, 0.5f) };

            // Top-down with no wrapping stacks the labels, panels, check box and list in one
            // column, and AutoScroll adds a scroll bar when they are taller than the form.
            FlowLayoutPanel flow = new FlowLayoutPanel();
            flow.Dock = DockStyle.Fill;
            flow.FlowDirection = FlowDirection.TopDown;
            flow.WrapContents = false;
            flow.AutoScroll = true;
            EventTriggerHelperControl singlePanel = AddPanel(flow, "One trigger:", single);
            EventTriggerHelperControl sharedPanel = AddPanel(flow, "One trigger in each of three clips:", shared);

            CheckBox showClips = new CheckBox();
            showClips.Text = "Show clip names";
            showClips.AutoSize = true;
            showClips.Checked = true;
            // Applies the check box to both panels at once and prints each panel's trigger, read
            // back through GetWidget.
            showClips.CheckedChanged += delegate
            {
                singlePanel.ShowClipSelected(showClips.Checked);
                sharedPanel.ShowClipSelected(showClips.Checked);
                Console.WriteLine("clip names shown: " + showClips.Checked + ", widgets of " + singlePanel.GetWidget().ParentObj + " and " + sharedPanel.GetWidget().ParentObj);
            };
            flow.Controls.Add(showClips);

            // The editor's node list: drag a payload (or, refused, an event) onto a payload label.
            ListBox nodes = new ListBox();
            nodes.Width = 200;
            // With the name "" EnumItems returns every item of the type, so the list shows Dust
            // and Sound first, then Footstep, Jump and Land.
            nodes.Items.AddRange(file.EnumItems(typeof(hkCustomEventPayload), "", 1, 1).ToArray());
            nodes.Items.AddRange(file.EnumItems(typeof(hkEvent), "", 1, 1).ToArray());
            nodes.MouseDown += delegate(object sender, MouseEventArgs e)
            {
                // IndexFromPoint gives -1 for a press below the last item, and the check skips the
                // drag there.
                int index = nodes.IndexFromPoint(e.Location);
                if (index >= 0)
                {
                    // The node itself is the drag data; GetFilteredDraggedObject later returns it
                    // only when it is of the type the drop target asks for, so a dragged event is
                    // refused by a payload label.
                    nodes.DoDragDrop(new DataObject(nodes.Items[index]), DragDropEffects.Copy);
                }
            };
            flow.Controls.Add(new Label { Text = "Drag onto a payload label:", AutoSize = true });
            flow.Controls.Add(nodes);

            // Each SetValue broadcasts "ConfigEdited", which the receiver above prints; the panels
            // are also set directly to 30 with true, which in the tests shows 0.25 s as "8" (0.25
            // × 30 = 7.5, shown with no decimals).
            if (args.Length > 0 && args[0] == "frames")
            {
                hkDataStore.Config.SetValue("Playback.SamplesPerSecond", 30);
                hkDataStore.Config.SetValue("Playback.TimeDisplayUnits", "Frames");
                singlePanel.UpdateTimeMultiplierControls(30, true);
                sharedPanel.UpdateTimeMultiplierControls(30, true);
            }

            Form form = new Form();
            form.Text = "Event triggers";
            form.Width = 600;
            form.Height = 560;
            form.Controls.Add(flow);
            // Blocks in the message loop until the form is closed.
            Application.Run(form);
        }

        /// <summary>
        /// Links clip to trigger, trigger to event and, when given, trigger to payload; each AddRef
        /// also records the back-reference in the target's ParentNodes. A null payload leaves
        /// EventPayload empty.
        /// </summary>
        private static hkEventTrigger NewTrigger(hkRefFile file, hkClip clip, hkEvent evt, hkCustomEventPayload payload, float time)
        {
            hkEventTrigger trigger = new hkEventTrigger(clip.Name + " " + evt.Name, file);
            clip.Triggers.AddRef(trigger.ParentNodes);
            trigger.Event.AddRef(evt.ParentNodes);
            if (payload != null)
            {
                trigger.EventPayload.AddRef(payload.ParentNodes);
            }
            trigger.Time = time;
            return trigger;
        }

        private static TimelineWidget NewWidget(hkEventTrigger trigger)
        {
            TimelineWidget widget = new TimelineWidget();
            widget.ParentObj = trigger;
            // The widget's Value starts equal to the trigger's Time, so panel and trigger agree
            // before any edit.
            widget.Value = trigger.Time;
            widget.realMin = 0;
            widget.realMax = 1;
            return widget;
        }

        /// <summary>
        /// Adds a panel hooked to the widget, with the editor's callbacks.
        /// </summary>
        private static EventTriggerHelperControl AddPanel(FlowLayoutPanel flow, string title, TimelineWidget widget)
        {
            // HookUp takes four callbacks in order: rebuild, update, split and select; the rebuild
            // callback uses the captured panel to refresh itself.
            EventTriggerHelperControl panel = new EventTriggerHelperControl();
            panel.HookUp(widget,
                delegate(TimelineWidget w)
                {
                    Console.WriteLine("rebuild: " + w.ParentObj);
                    panel.UpdateControl(false);
                },
                delegate(TimelineWidget w, float value, bool stillChanging)
                {
                    w.Value = value;
                    // A single-trigger widget has a null ParentObjList, so the update falls back
                    // to a one-item list of ParentObj; a shared widget updates every trigger in
                    // its list.
                    foreach (object o in (w.ParentObjList ?? new List<object> { w.ParentObj }))
                    {
                        ((hkEventTrigger)o).Time = value;
                    }
                    Console.WriteLine("update widget: " + w.ParentObj + " " + value);
                },
                delegate(EventTriggerHelperControl sender, TimelineWidget w, hkEventTrigger trigger, float newVal)
                {
                    // Only the split trigger gets the new time; the count printed is of the
                    // triggers still in the widget's list, which only a shared widget has.
                    trigger.Time = newVal;
                    Console.WriteLine("split: " + trigger + " " + newVal + ", " + w.ParentObjList.Count + " left shared");
                },
                delegate(TimelineWidget w)
                {
                    // Either panel's selection overwrites the same field, so it holds whichever
                    // widget was clicked last.
                    m_SelectedWidget = w;
                    Console.WriteLine("node selected: " + m_SelectedWidget.ParentObj);
                });
            flow.Controls.Add(new Label { Text = title, AutoSize = true });
            flow.Controls.Add(panel);
            return panel;
        }
    }
}
