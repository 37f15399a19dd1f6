/*
 * Edits one event trigger, or a set of triggers shared by several selected clips, that a timeline
 * widget stands for, through a time spinner, relative-to-end and acyclic toggle buttons, and event
 * and payload labels. HookUp stores the widget and the owner's callbacks, then UpdateControl
 * copies trigger values into the controls; user edits go back through SetWidgetObjectProperty or
 * direct reference changes inside undo groups, followed by the update and rebuild callbacks. When
 * the widget carries a list of triggers, an expand button reveals a table of per-clip
 * EventTriggerControl rows whose Tag is a position in that list. Changing a single row removes its
 * trigger from the shared list and passes it to the split-creation callback, after which every row
 * is disposed. The spinnerChanging, UIUpdatingLock, relativeToEndUpdating and acyclicUpdating
 * flags stop handlers from writing back while the code itself is setting control values.
 */
namespace LanroRen
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using CustomControls;
    using hkClipTimeline;
    using HavokAssembly;

    /// <summary>
    /// Several handlers read m_Widget and its ParentObjList without a null check, so HookUp has to
    /// run before the user can interact with the panel.
    /// </summary>
    public class EventTriggerHelperControl : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Receives the widget, the new signed time and whether the spinner is still being dragged;
        /// calls from the checkbox handlers always pass false for the last argument.
        /// </summary>
        public delegate void Callback(TimelineWidget widget, float value, bool stillChanging);
        /// <summary>
        /// Used both for the rebuild notification after a flag change and for reporting that this
        /// widget was clicked.
        /// </summary>
        public delegate void GenericCallback(TimelineWidget widget);
        /// <summary>
        /// Receives this panel, the widget, the trigger just removed from the widget's shared list,
        /// and the value from the row edit that caused the removal.
        /// </summary>
        public delegate void SplitCreationCallback(EventTriggerHelperControl sender, TimelineWidget widget, hkEventTrigger trigToSplit, float newVal);
        /// <summary>
        /// In single mode ParentObj is the edited trigger; in shared mode ParentObjList holds one
        /// trigger per clip. m_negated mirrors the relative-to-end state and Value is the time the
        /// checkbox handlers make positive or negative.
        /// </summary>
        private TimelineWidget m_Widget;
        private hkLabel eventNameTextBox;
        /// <summary>
        /// Set while this code assigns timeSpinner.Value, so EventSpinnerValueChangedCallback
        /// ignores the resulting ValueChanged event.
        /// </summary>
        private bool spinnerChanging = false;
        private hkSpinnerControl timeSpinner;
        private CheckBox acyclicCheckBox;
        private CheckBox relativeToEndCheckBox;
        private Button chooseItemButton;
        /// <summary>
        /// Holds one EventTriggerControl per shared trigger; rows exist only after the panel has
        /// been expanded at least once.
        /// </summary>
        private TableLayoutPanel childTable;
        /// <summary>
        /// Called after a relative-to-end or acyclic change so the owner can rebuild its view of
        /// the widget.
        /// </summary>
        private GenericCallback m_RebuildCallback;
        /// <summary>
        /// Called with each new time from the main spinner and with the re-signed value from the
        /// checkbox handlers.
        /// </summary>
        private Callback m_UpdateWidgetCallback;
        /// <summary>
        /// Receives a trigger detached from the shared list; when it is null, CheckSplitCreation
        /// still detaches the trigger.
        /// </summary>
        private SplitCreationCallback m_SplitCreationCallback;
        /// <summary>
        /// Raised when any part of the panel is clicked.
        /// </summary>
        private GenericCallback m_NodeSelected;
        /// <summary>
        /// Index 0 is the expand image and index 1 the collapse image, chosen in
        /// expandButton_CheckedChanged.
        /// </summary>
        private ImageList expandIcon;
        private CheckBox expandButton;
        private Label selectedClips;
        private FlowLayoutPanel selectedClipsPanel;
        /// <summary>
        /// Guards relativeToEndCheckBox_CheckedChanged against re-entry while it is already
        /// running.
        /// </summary>
        private bool relativeToEndUpdating = false;
        /// <summary>
        /// Set while UpdateFromTrigger or UpdateMultilistFromTrigger assigns checkbox states, so
        /// the CheckedChanged handlers only refresh images and write nothing back.
        /// </summary>
        private bool UIUpdatingLock = false;
        /// <summary>
        /// While set, checkbox changes made by the acyclic handler itself, including those on every
        /// row, pass through without acting again.
        /// </summary>
        private bool acyclicUpdating = false;
        /// <summary>
        /// Its click opens the payload picker for the main trigger, then copies the result to the
        /// other shared triggers.
        /// </summary>
        private Button payloadLoadButton;
        private hkLabel payloadNameTextbox;
        /// <summary>
        /// Image 0 is shown when the button is checked and image 1 when it is unchecked, for both
        /// this list and relativeEndIcon.
        /// </summary>
        private ImageList acyclicIcon;
        private ImageList relativeEndIcon;

        /// <summary>
        /// Disposes the designer container, which owns the image lists, and stops receiving
        /// broadcast messages only on an explicit dispose; the base class then releases child
        /// controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                hkMessagePump.RemoveReceiver(new hkMessagePump.Callback(OnMessage));
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventTriggerHelperControl));
            this.acyclicCheckBox = new System.Windows.Forms.CheckBox();
            this.acyclicIcon = new System.Windows.Forms.ImageList(this.components);
            this.relativeToEndCheckBox = new System.Windows.Forms.CheckBox();
            this.relativeEndIcon = new System.Windows.Forms.ImageList(this.components);
            this.chooseItemButton = new System.Windows.Forms.Button();
            this.childTable = new System.Windows.Forms.TableLayoutPanel();
            this.expandButton = new System.Windows.Forms.CheckBox();
            this.expandIcon = new System.Windows.Forms.ImageList(this.components);
            this.selectedClips = new System.Windows.Forms.Label();
            this.timeSpinner = new CustomControls.hkSpinnerControl();
            this.eventNameTextBox = new CustomControls.hkLabel();
            this.selectedClipsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.payloadLoadButton = new System.Windows.Forms.Button();
            this.payloadNameTextbox = new CustomControls.hkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.timeSpinner)).BeginInit();
            this.selectedClipsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // acyclicCheckBox
            // 
            this.acyclicCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.acyclicCheckBox.AutoSize = true;
            this.acyclicCheckBox.FlatAppearance.BorderSize = 0;
            this.acyclicCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.acyclicCheckBox.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.acyclicCheckBox.ImageIndex = 1;
            this.acyclicCheckBox.ImageList = this.acyclicIcon;
            this.acyclicCheckBox.Location = new System.Drawing.Point(99, 4);
            this.acyclicCheckBox.Name = "acyclicCheckBox";
            this.acyclicCheckBox.Size = new System.Drawing.Size(22, 22);
            this.acyclicCheckBox.TabIndex = 324;
            this.acyclicCheckBox.UseVisualStyleBackColor = true;
            this.acyclicCheckBox.CheckedChanged += new System.EventHandler(this.acyclicCheckBox_CheckedChanged);
            // 
            // acyclicIcon
            // 
            this.acyclicIcon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("acyclicIcon.ImageStream")));
            this.acyclicIcon.TransparentColor = System.Drawing.Color.Transparent;
            this.acyclicIcon.Images.SetKeyName(0, "Acyclic1.png");
            this.acyclicIcon.Images.SetKeyName(1, "Acyclic.png");
            // 
            // relativeToEndCheckBox
            // 
            this.relativeToEndCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.relativeToEndCheckBox.AutoSize = true;
            this.relativeToEndCheckBox.FlatAppearance.BorderSize = 0;
            this.relativeToEndCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.relativeToEndCheckBox.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.relativeToEndCheckBox.ImageIndex = 1;
            this.relativeToEndCheckBox.ImageList = this.relativeEndIcon;
            this.relativeToEndCheckBox.Location = new System.Drawing.Point(73, 4);
            this.relativeToEndCheckBox.Name = "relativeToEndCheckBox";
            this.relativeToEndCheckBox.Size = new System.Drawing.Size(22, 22);
            this.relativeToEndCheckBox.TabIndex = 325;
            this.relativeToEndCheckBox.UseVisualStyleBackColor = true;
            this.relativeToEndCheckBox.CheckedChanged += new System.EventHandler(this.relativeToEndCheckBox_CheckedChanged);
            // 
            // relativeEndIcon
            // 
            this.relativeEndIcon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("relativeEndIcon.ImageStream")));
            this.relativeEndIcon.TransparentColor = System.Drawing.Color.Transparent;
            this.relativeEndIcon.Images.SetKeyName(0, "RelativeToEnd1.png");
            this.relativeEndIcon.Images.SetKeyName(1, "RelativeToEnd2.png");
            // 
            // chooseItemButton
            // 
            this.chooseItemButton.FlatAppearance.BorderSize = 0;
            this.chooseItemButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chooseItemButton.Image = ((System.Drawing.Image)(resources.GetObject("chooseItemButton.Image")));
            this.chooseItemButton.Location = new System.Drawing.Point(365, 3);
            this.chooseItemButton.Name = "chooseItemButton";
            this.chooseItemButton.Size = new System.Drawing.Size(24, 24);
            this.chooseItemButton.TabIndex = 326;
            this.chooseItemButton.Click += new System.EventHandler(this.chooseItemButton_Click);
            // 
            // childTable
            // 
            this.childTable.AutoSize = true;
            this.childTable.BackColor = System.Drawing.Color.LemonChiffon;
            this.childTable.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Inset;
            this.childTable.ColumnCount = 1;
            this.childTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.childTable.Location = new System.Drawing.Point(8, 56);
            this.childTable.Name = "childTable";
            this.childTable.RowCount = 1;
            this.childTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 53F));
            this.childTable.Size = new System.Drawing.Size(351, 74);
            this.childTable.TabIndex = 328;
            // 
            // expandButton
            // 
            this.expandButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.expandButton.AutoSize = true;
            this.expandButton.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.expandButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.expandButton.ImageIndex = 0;
            this.expandButton.ImageList = this.expandIcon;
            this.expandButton.Location = new System.Drawing.Point(3, 3);
            this.expandButton.Name = "expandButton";
            this.expandButton.Size = new System.Drawing.Size(18, 18);
            this.expandButton.TabIndex = 329;
            this.expandButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.expandButton.UseVisualStyleBackColor = true;
            this.expandButton.CheckedChanged += new System.EventHandler(this.expandButton_CheckedChanged);
            // 
            // expandIcon
            // 
            this.expandIcon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("expandIcon.ImageStream")));
            this.expandIcon.TransparentColor = System.Drawing.Color.Transparent;
            this.expandIcon.Images.SetKeyName(0, "ExpandClipEvent.png");
            this.expandIcon.Images.SetKeyName(1, "CollapseClipEvent.png");
            // 
            // selectedClips
            // 
            this.selectedClips.AutoEllipsis = true;
            this.selectedClips.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.selectedClips.Location = new System.Drawing.Point(3, 25);
            this.selectedClips.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.selectedClips.Name = "selectedClips";
            this.selectedClips.Size = new System.Drawing.Size(121, 19);
            this.selectedClips.TabIndex = 330;
            this.selectedClips.Text = "none";
            this.selectedClips.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // timeSpinner
            // 
            this.timeSpinner.CurrentMax = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.timeSpinner.CurrentMin = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.timeSpinner.DecimalPlaces = 4;
            this.timeSpinner.DefaultMax = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.timeSpinner.DefaultMin = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.timeSpinner.DefaultValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.timeSpinner.ForeColor = System.Drawing.SystemColors.ControlText;
            this.timeSpinner.Location = new System.Drawing.Point(8, 5);
            this.timeSpinner.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.timeSpinner.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.timeSpinner.Name = "timeSpinner";
            this.timeSpinner.Sensitivity = new decimal(new int[] {
            350,
            0,
            0,
            0});
            this.timeSpinner.SensitivityIsRelativeToRange = true;
            this.timeSpinner.ShowGraph = true;
            this.timeSpinner.Size = new System.Drawing.Size(62, 20);
            this.timeSpinner.Slop = 3;
            this.timeSpinner.TabIndex = 322;
            this.timeSpinner.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.timeSpinner.ValueMultiplier = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // eventNameTextBox
            // 
            this.eventNameTextBox.AllowDrop = true;
            this.eventNameTextBox.AutoEllipsis = true;
            this.eventNameTextBox.BackColor = System.Drawing.Color.Honeydew;
            this.eventNameTextBox.BorderColor = System.Drawing.Color.Silver;
            this.eventNameTextBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.eventNameTextBox.Location = new System.Drawing.Point(132, 5);
            this.eventNameTextBox.Name = "eventNameTextBox";
            this.eventNameTextBox.Padding = new System.Windows.Forms.Padding(2);
            this.eventNameTextBox.Size = new System.Drawing.Size(227, 20);
            this.eventNameTextBox.TabIndex = 321;
            this.eventNameTextBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // selectedClipsPanel
            // 
            this.selectedClipsPanel.Controls.Add(this.expandButton);
            this.selectedClipsPanel.Controls.Add(this.selectedClips);
            this.selectedClipsPanel.Location = new System.Drawing.Point(8, 28);
            this.selectedClipsPanel.Name = "selectedClipsPanel";
            this.selectedClipsPanel.Size = new System.Drawing.Size(118, 26);
            this.selectedClipsPanel.TabIndex = 331;
            // 
            // payloadLoadButton
            // 
            this.payloadLoadButton.FlatAppearance.BorderSize = 0;
            this.payloadLoadButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.payloadLoadButton.Image = ((System.Drawing.Image)(resources.GetObject("payloadLoadButton.Image")));
            this.payloadLoadButton.Location = new System.Drawing.Point(365, 26);
            this.payloadLoadButton.Name = "payloadLoadButton";
            this.payloadLoadButton.Size = new System.Drawing.Size(24, 24);
            this.payloadLoadButton.TabIndex = 333;
            this.payloadLoadButton.Click += new System.EventHandler(this.payloadLoadButton_Click);
            // 
            // payloadNameTextbox
            // 
            this.payloadNameTextbox.AllowDrop = true;
            this.payloadNameTextbox.AutoEllipsis = true;
            this.payloadNameTextbox.BackColor = System.Drawing.Color.Azure;
            this.payloadNameTextbox.BorderColor = System.Drawing.Color.Silver;
            this.payloadNameTextbox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.payloadNameTextbox.Location = new System.Drawing.Point(132, 28);
            this.payloadNameTextbox.Name = "payloadNameTextbox";
            this.payloadNameTextbox.Padding = new System.Windows.Forms.Padding(2);
            this.payloadNameTextbox.Size = new System.Drawing.Size(227, 20);
            this.payloadNameTextbox.TabIndex = 332;
            this.payloadNameTextbox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.payloadNameTextbox.DragOver += new System.Windows.Forms.DragEventHandler(this.payloadNameTextbox_DragOver);
            this.payloadNameTextbox.DragDrop += new System.Windows.Forms.DragEventHandler(this.payloadNameTextbox_DragDrop);
            // 
            // EventTriggerHelperControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.LightGray;
            this.Controls.Add(this.payloadLoadButton);
            this.Controls.Add(this.payloadNameTextbox);
            this.Controls.Add(this.selectedClipsPanel);
            this.Controls.Add(this.childTable);
            this.Controls.Add(this.chooseItemButton);
            this.Controls.Add(this.relativeToEndCheckBox);
            this.Controls.Add(this.acyclicCheckBox);
            this.Controls.Add(this.timeSpinner);
            this.Controls.Add(this.eventNameTextBox);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "EventTriggerHelperControl";
            this.Size = new System.Drawing.Size(548, 133);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.EventTriggerHelperControl_MouseClick);
            ((System.ComponentModel.ISupportInitialize)(this.timeSpinner)).EndInit();
            this.selectedClipsPanel.ResumeLayout(false);
            this.selectedClipsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Returns the widget given to HookUp, or null before HookUp has run.
        /// </summary>
        public TimelineWidget GetWidget()
        {
            return m_Widget;
        }

        /// <summary>
        /// Shows or hides the label that holds either the clip name or the "(N Clips)" count.
        /// </summary>
        public void ShowClipSelected(bool val)
        {
            selectedClips.Visible = val;
        }

        public EventTriggerHelperControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Replaces the designer's four decimal places with three and a 0.01 step;
            // UpdateTimeMultiplierControls and the time-unit config can change these again later.
            timeSpinner.SensitivityIsRelativeToRange = true;
            timeSpinner.Increment = .01m;
            timeSpinner.DecimalPlaces = 3;
            timeSpinner.Value = 0m;
            // Subscribing after Value is reset to zero keeps that first assignment from reaching
            // the callback.
            timeSpinner.ValueChanged += new EventHandler(EventSpinnerValueChangedCallback);

            // Double-clicking a label selects the referenced event or payload object elsewhere in
            // the editor.
            eventNameTextBox.DoubleClick += new EventHandler(editItemButton_Click);
            payloadNameTextbox.DoubleClick += new EventHandler(editPayloadTextbox_Click);

            // Both start hidden; UpdateControl shows the expand button only when the widget has a
            // shared trigger list.
            childTable.Visible = false;
            expandButton.Visible = false;

            SetAcyclicAndRelativeToEndTooltips(acyclicCheckBox, relativeToEndCheckBox);

            // Clicks on these child controls report selection the same way a click on the panel
            // background does.
            this.timeSpinner.Click += new System.EventHandler(this.Control_Click);
            this.eventNameTextBox.Click += new System.EventHandler(this.Control_Click);
            this.selectedClipsPanel.Click += new System.EventHandler(this.Control_Click);
            this.selectedClips.Click += new System.EventHandler(this.Control_Click);
            this.chooseItemButton.Click += new System.EventHandler(this.Control_Click);

            // Registers for broadcast messages so a loaded or edited config refreshes the
            // displayed values; Dispose removes the receiver.
            hkMessagePump.AddReceiver(new hkMessagePump.Callback(OnMessage));
        }

        /// <summary>
        /// Refreshes without rebuilding rows for the two config messages once HookUp has run,
        /// ignores every other message, and always returns null.
        /// </summary>
        public object OnMessage(object sender, string message, object parm1, object parm2, object parm3)
        {
            if (((message == "ConfigLoaded") ||
                (message == "ConfigEdited") ) && (m_Widget != null))
            {
                UpdateControl(false);
            }

            return null;
        }

        /// <summary>
        /// Creates a new ToolTip each time it is called; the first control gets the acyclic text
        /// and the second the relative-to-end text.
        /// </summary>
        public static void SetAcyclicAndRelativeToEndTooltips(Control acyclicControl, Control relativeToEndControl)
        {
            System.Windows.Forms.ToolTip toolTip1 = new System.Windows.Forms.ToolTip();

            // Set up the delays for the ToolTip.
            toolTip1.AutoPopDelay = 3000;
            // Delays are in milliseconds: a tip appears after one second, stays three seconds, and
            // takes half a second to show again when moving between controls.
            toolTip1.InitialDelay = 1000;
            toolTip1.ReshowDelay = 500;
            // Force the ToolTip text to be displayed whether or not the form is active.
            toolTip1.ShowAlways = true;

            // Set up the ToolTip text for the Button and Checkbox.
            toolTip1.SetToolTip(acyclicControl, "Allow trigger to fire on re-loop of clip when on(cyclic trigger)");
            toolTip1.SetToolTip(relativeToEndControl, "Make time relative to end of clip(relative to end)");
        }

        /// <summary>
        /// Applies the display multiplier and precision to the main spinner and to every existing
        /// row spinner, using 0 decimals for integral time and 5 otherwise. Rows that UpdateControl
        /// creates later keep their default settings until this is called again.
        /// </summary>
        public void UpdateTimeMultiplierControls(float multiplier, bool integralTime)
        {
            decimal mult = (decimal)multiplier;
            timeSpinner.ValueMultiplier = mult;
            timeSpinner.SetDecimalPlaces(integralTime ? 0 : 5);

            foreach(Control c in childTable.Controls)
            {
                EventTriggerControl t = c as EventTriggerControl;
                if (t != null)
                {
                    t.timeSpinner.ValueMultiplier = mult;
                    t.timeSpinner.SetDecimalPlaces(integralTime ? 0 : 5);
                }
            }
        }

        /// <summary>
        /// Passing true to UpdateControl disposes any existing rows, so hooking up a different
        /// widget never shows rows left from the previous one.
        /// </summary>
        public void HookUp(TimelineWidget widget, GenericCallback rebuildCallback, Callback updateWidgetCallback, SplitCreationCallback splitCreationCallback, GenericCallback nodeSelected)
        {
            m_Widget = widget;
            m_RebuildCallback = rebuildCallback;
            m_UpdateWidgetCallback = updateWidgetCallback;
            m_SplitCreationCallback = splitCreationCallback;
            m_NodeSelected = nodeSelected;

            UpdateControl(true);
        }

        /// <summary>
        /// Looks only at the trigger's first parent node and returns its owner's name when that
        /// owner is an hkClip; in any other case it returns an empty string.
        /// </summary>
        private string GetEventTriggerClipName(hkEventTrigger evTrig)
        {
            if (evTrig.ParentNodes.QuickDeref(0) != null)
            {
                hkClip c = evTrig.ParentNodes.GetRef(0).OwnerObj as hkClip;
                if (c != null)
                {
                    return c.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// With a shared list, the first trigger fills the main controls and, only while the table
        /// is expanded, every trigger gets a row, either newly built or reused by position. Without
        /// a list, the single ParentObj trigger fills the main controls and the label shows its
        /// clip name. Passing true discards every row first.
        /// </summary>
        public void UpdateControl(bool initializeControls)
        {
            if (initializeControls)
            {
                // Disposing a control removes it from its parent's Controls, so the count shrinks
                // on each pass until the loop ends.
                while (childTable.Controls.Count > 0)
                {
                    childTable.Controls[0].Dispose();
                }
            }

            hkEventTrigger evTrig = m_Widget.ParentObj as hkEventTrigger;
            if (m_Widget.ParentObjList != null)
            {
                this.expandButton.Visible = true;
                Cursor prev = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                // The table's visibility is the expanded state; it is read before the table is
                // hidden during the rebuild and restored at the end.
                bool expanded = childTable.Visible;
                this.childTable.Visible = false;

                // Rows have to be built when none exist, for example on first expansion or after
                // CheckSplitCreation disposed them all.
                if (childTable.Controls.Count == 0)
                {
                    initializeControls = true;
                }

                // Counts only entries that are hkEventTrigger, while the handlers later use a
                // row's Tag to index ParentObjList directly, so the two match when every entry is
                // a trigger.
                int index = 0;

                // The count label changes only when the list is a List<object>, e.g. three
                // triggers show "(3 Clips)"; any other collection type leaves the text as it was.
                List<object> list = m_Widget.ParentObjList as List<object>;
                if (list != null)
                {
                    selectedClips.Text = "(" + list.Count + " Clips)";
                }

                foreach(object o in m_Widget.ParentObjList)
                {
                    evTrig = o as hkEventTrigger;
                    if (evTrig != null)
                    {
                        EventTriggerControl etc = null;

                        if (expanded)
                        {
                            if (initializeControls)
                            {
                                // Each row's controls are routed to this panel's handlers, which
                                // find the row through the sender's Parent and the trigger through
                                // the row's Tag.
                                etc = new EventTriggerControl();
                                etc.timeSpinner.ValueChanged += new EventHandler(EventSpinnerValueChangedCallback);
                                etc.chooseItemButton.Click += new EventHandler(chooseChildItemButton_Click);
                                etc.payloadLoadButton.Click += new EventHandler(childPayloadButton_Click);
                                etc.relativeToEndCheckBox.CheckedChanged += new EventHandler(relativeToEndCheckBox_CheckedChanged);
                                etc.acyclicCheckBox.CheckedChanged += new EventHandler(acyclicCheckBox_CheckedChanged);
                                etc.selectedClip.Text = GetEventTriggerClipName(evTrig);
                                etc.eventNameTextBox.DoubleClick += new EventHandler(editItemButton_Click);
                                etc.payloadNameTextbox.DragDrop += new DragEventHandler(child_payloadNameTextbox_DragDrop);
                                etc.payloadNameTextbox.DragOver += new DragEventHandler(child_payloadNameTextbox_DragOver);

                                // The first row goes into cell (0,0); each later row is appended
                                // and set to row count minus one, so the third row added lands in
                                // row 2.
                                if (childTable.Controls.Count == 0)
                                {
                                    childTable.Controls.Add(etc, 0,0);
                                    childTable.SetRow(etc, 0);
                                }
                                else
                                {
                                    childTable.Controls.Add(etc);
                                    childTable.SetRow(etc, childTable.Controls.Count - 1);
                                }
                                etc.Tag = index;
                            }
                            else
                            {
                                // Reuses rows by position, which relies on the list keeping the
                                // order it had when the rows were built.
                                etc = childTable.Controls[index] as EventTriggerControl;
                            }

                        }
                        
                        // The first trigger alone fills the main controls; when collapsed, the
                        // loop stops right after it.
                        if (index == 0)
                        {
                            UpdateFromTrigger(evTrig);
                            if (!expanded)
                            {
                                break;
                            }
                        }

                        if (etc != null)
                        {
                            if (expanded)
                            {
                                UpdateMultilistFromTrigger(evTrig, etc);
                            }
                        }
                        index++;
                    }
                }

                this.childTable.Visible = expanded;
                Cursor.Current = prev;
            }
            else if (evTrig != null)
            {
                // Single mode: the label shows the owning clip name, or nothing when the trigger
                // has no clip parent.
                selectedClips.Text = GetEventTriggerClipName(evTrig);
                UpdateFromTrigger(evTrig);
            }
        }

        /// <summary>
        /// Fills one row from one trigger. The event and payload labels fall back to "no event" and
        /// "no payload", and the spinner range follows the widget. When the trigger's time is
        /// non-zero, it rewrites the trigger's relative-to-end flag from the widget inside an undo
        /// group, so a refresh can change trigger data as well as the view.
        /// </summary>
        private void UpdateMultilistFromTrigger(hkEventTrigger evTrig, EventTriggerControl control)
        {
            hkEvent evt = evTrig.Event.QuickDeref(0);
            hkCustomEventPayload payload = evTrig.EventPayload.QuickDeref(0);

            control.eventNameTextBox.Text = evt == null ? "no event" : evt.Name;
            control.payloadNameTextbox.Text = payload == null ? "no payload" : payload.Name;
            control.payloadNameTextbox.ForeColor = payload == null ? Color.Silver : Color.Black;

            // The row's own spinnerChanging flag keeps the Value assignment below from reaching
            // EventSpinnerValueChangedCallback and starting a split.
            if (!control.spinnerChanging)
            {
                control.spinnerChanging = true;

                control.timeSpinner.CurrentMin = (decimal)m_Widget.realMin;
                control.timeSpinner.CurrentMax = (decimal)m_Widget.realMax;
                control.timeSpinner.DefaultMin = (decimal)m_Widget.realMin;
                control.timeSpinner.DefaultMax = (decimal)m_Widget.realMax;
                // The hard limits are widened to ±99999 so negative relative-to-end times fit,
                // while CurrentMin and CurrentMax follow the widget's real range.
                control.timeSpinner.Maximum = 99999;
                control.timeSpinner.Minimum = -99999;
                control.timeSpinner.Value = (decimal)evTrig.Time;

                // These step settings go to the panel's main spinner. In frame units at 30 samples
                // per second the step is 1/30 with 0 decimals; a stored rate of zero would make
                // the division throw.
                string s = (string)hkDataStore.Config.GetValue("Playback.TimeDisplayUnits");
                if ((s != null) && (s == "Frames"))
                {
                    int fps = (int)hkDataStore.Config.GetValue("Playback.SamplesPerSecond");
                    this.timeSpinner.Increment = 1m / fps;
                    this.timeSpinner.DecimalPlaces = 0;
                }
                else
                {
                    this.timeSpinner.Increment = .01m;
                    this.timeSpinner.DecimalPlaces = 3;
                }

                control.spinnerChanging = false;
            }

            // Keeps the CheckedChanged handlers from writing back while the row's checkboxes are
            // set from the trigger.
            UIUpdatingLock = true;

            // A time of zero carries no sign, so only the checkbox follows the widget; otherwise
            // the trigger's flag is rewritten, e.g. a negated widget at -0.2 makes the trigger
            // relative to end and clears its acyclic flag.
            if (evTrig.Time != 0.0f)
            {
                hkUndoSystem.BeginGroup("Relative To End Changed");
                evTrig.UseRelativeToEnd = m_Widget.m_negated;
                if (evTrig.UseRelativeToEnd)
                {
                    evTrig.UseAcyclic = false;
                }
                control.relativeToEndCheckBox.Checked = evTrig.UseRelativeToEnd;
                hkUndoSystem.EndGroup("Relative To End Changed");
            }
            else
            {
                control.relativeToEndCheckBox.Checked = m_Widget.m_negated;
            }
            control.acyclicCheckBox.Checked = evTrig.UseAcyclic;

            // SetCheckboxImages only updates the main buttons, so the row images are set here.
            control.acyclicCheckBox.ImageIndex = control.acyclicCheckBox.Checked ? 0 : 1;
            control.relativeToEndCheckBox.ImageIndex = control.relativeToEndCheckBox.Checked ? 0 : 1;

            UIUpdatingLock = false;
        }

        /// <summary>
        /// Same mapping as UpdateMultilistFromTrigger but for the main controls; a trigger with no
        /// event returns at once and leaves every main control as it was.
        /// </summary>
        private void UpdateFromTrigger(hkEventTrigger evTrig)
        {
            if (evTrig.Event.QuickDeref( 0 ) == null)
                return;

            eventNameTextBox.Text = evTrig.Event.QuickDeref(0) == null ? "no event" : evTrig.Event.QuickDeref(0).Name;

            payloadNameTextbox.Text = evTrig.EventPayload.QuickDeref(0) == null ? "no payload" : evTrig.EventPayload.QuickDeref(0).Name;
            payloadNameTextbox.ForeColor = evTrig.EventPayload.QuickDeref(0) == null ? Color.Silver : Color.Black;

            // Guarded so the Value assignment below is not treated as a user edit.
            if (!spinnerChanging)
            {
                spinnerChanging = true;

                timeSpinner.CurrentMin = (decimal)m_Widget.realMin;
                timeSpinner.CurrentMax = (decimal)m_Widget.realMax;
                timeSpinner.DefaultMin = (decimal)m_Widget.realMin;
                timeSpinner.DefaultMax = (decimal)m_Widget.realMax;
                timeSpinner.Maximum = 99999;
                timeSpinner.Minimum = -99999;
                timeSpinner.Value = (decimal)evTrig.Time;

                spinnerChanging = false;
            }

            UIUpdatingLock = true;

            // Time zero only mirrors the widget's sign on the checkbox; a non-zero time rewrites
            // the trigger's flags in an undo group.
            if (evTrig.Time != 0.0f)
            {
                hkUndoSystem.BeginGroup("Relative To End Changed");
                evTrig.UseRelativeToEnd = m_Widget.m_negated;
                if (evTrig.UseRelativeToEnd)
                {
                    evTrig.UseAcyclic = false;
                }
                relativeToEndCheckBox.Checked = evTrig.UseRelativeToEnd;
                hkUndoSystem.EndGroup("Relative To End Changed");
            }
            else
            {
                relativeToEndCheckBox.Checked = m_Widget.m_negated;
            }
            acyclicCheckBox.Checked = evTrig.UseAcyclic;

            UIUpdatingLock = false;
        }

        /// <summary>
        /// Serves the main spinner and every row spinner; a row is recognised when the spinner's
        /// Parent is an EventTriggerControl. A row edit takes effect only once dragging stops, by
        /// splitting its trigger off. A main edit sets the relative-to-end checkbox from the sign
        /// and passes the value to the update callback, e.g. typing -0.25 checks the box and sends
        /// -0.25.
        /// </summary>
        private void EventSpinnerValueChangedCallback(object sender, EventArgs e)
        {
            hkSpinnerControl s = (hkSpinnerControl)sender;

            EventTriggerControl control = s.Parent as EventTriggerControl;
            // Either flag means the value was written by code, not by the user.
            if (spinnerChanging || ((control != null) && control.spinnerChanging)) return;

            // CheckSplitCreation returns false for the main spinner, so only a settled row edit
            // can return here.
            if (!s.Spinning && CheckSplitCreation(control, (float)s.Value))
                return;

            if ((m_Widget != null) && (control == null))
            {
                // Set before the checkbox may change, because the nested relative-to-end handler
                // writes timeSpinner.Value; that handler also guards its own write.
                spinnerChanging = true;

                // The widget gets the typed value first, so the nested handler re-signs that
                // value rather than the old one.
                if (m_UpdateWidgetCallback != null)
                {
                    m_UpdateWidgetCallback(m_Widget,(float)s.Value, s.Spinning);
                }

                // A zero value leaves the checkbox unchanged, since it has no sign.
                if (s.Value < 0 && !relativeToEndCheckBox.Checked)
                    relativeToEndCheckBox.Checked = true;
                else if (s.Value > 0 && relativeToEndCheckBox.Checked)
                    relativeToEndCheckBox.Checked = false;

                spinnerChanging = false;
            }
        }

        /// <summary>
        /// Detaches the row's trigger from the widget's shared list, hands it to the split callback
        /// with the new value, then disposes every row so the next UpdateControl builds rows that
        /// match the shorter list. Returns true only when a trigger was removed, and false for a
        /// null row, an out-of-range Tag or a non-trigger entry.
        /// </summary>
        private bool CheckSplitCreation(EventTriggerControl evTrigControl, float newVal)
        {
            if (evTrigControl != null)
            {
                // The list has to be a mutable IList, since the trigger is removed from it in
                // place.
                IList list = m_Widget.ParentObjList as IList;
                int index = (int)evTrigControl.Tag;
                if ((index >= 0) && (index < list.Count))
                {
                    hkEventTrigger trig = list[index] as hkEventTrigger;
                    if (trig != null)
                    {
                        list.RemoveAt(index);
                        if (m_SplitCreationCallback != null)
                        {
                            // The graph is turned off on the row's spinner before the callback
                            // runs.
                            evTrigControl.timeSpinner.ShowGraph = false;
                            m_SplitCreationCallback(this, m_Widget, trig, newVal);
                        }
                        // Row Tags no longer match list positions after the removal, so every row
                        // is dropped.
                        while (childTable.Controls.Count > 0)
                        {
                            childTable.Controls[0].Dispose();
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        #region CHECKBOX_CONTROLLERS
        /// <summary>
        /// Handles the main checkbox and every row checkbox. A row change re-signs the row's
        /// spinner value, e.g. checking with 0.3 gives -0.3, and splits that trigger off. A main
        /// change writes the flag to every trigger, clears acyclic when set, re-signs the widget
        /// value, updates the spinner and asks the owner to rebuild.
        /// </summary>
        private void relativeToEndCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Images are refreshed even when the lock below makes the handler return early.
            this.SetCheckboxImages();

            if ((m_Widget == null) || UIUpdatingLock) return;
            
            Control button = sender as Control;
            if (button == null) return;
            
            EventTriggerControl control = button.Parent as EventTriggerControl;
            if ((control != null) && !relativeToEndUpdating)
            {
                float val = (control.relativeToEndCheckBox.Checked) ? -Math.Abs((float)control.timeSpinner.Value) : Math.Abs((float)control.timeSpinner.Value);
                if (CheckSplitCreation(control, val))
                {
                    return;
                }
            }

            if (!relativeToEndUpdating)
            {
                relativeToEndUpdating = true;

                // The flag write, the acyclic reset and the widget update form one undo step.
                hkUndoSystem.BeginGroup("Relative To End Value Changed");
                this.SetWidgetObjectProperty(relativeToEndCheckBox.Checked, "UseRelativeToEnd");
                // Set before acyclic is cleared, because the nested handler's rebuild refreshes
                // the checkbox and the first trigger's flag from the widget.
                m_Widget.m_negated = relativeToEndCheckBox.Checked;

                // Clearing acyclic runs acyclicCheckBox_CheckedChanged nested inside this undo
                // group.
                if (relativeToEndCheckBox.Checked)
                {
                    acyclicCheckBox.Checked = false;
                }

                if (m_Widget != null)
                {
                    // Only the sign is taken from the checkbox: a widget value of 0.4 becomes -0.4
                    // when checked and 0.4 when unchecked.
                    float val = (relativeToEndCheckBox.Checked) ? -Math.Abs(m_Widget.Value) : Math.Abs(m_Widget.Value);

                    if (m_UpdateWidgetCallback != null)
                    {
                        m_UpdateWidgetCallback(m_Widget, val, false);
                    }

                    // Keeps the write to timeSpinner.Value from reaching
                    // EventSpinnerValueChangedCallback and toggling this checkbox again.
                    spinnerChanging = true;
                    timeSpinner.Value = (decimal)val;
                    string s = (string)hkDataStore.Config.GetValue("Playback.TimeDisplayUnits");
                    if ((s != null) && (s == "Frames"))
                    {
                        int fps = (int)hkDataStore.Config.GetValue("Playback.SamplesPerSecond");
                        this.timeSpinner.Increment = 1m / fps;
                        this.timeSpinner.DecimalPlaces = 0;
                    }
                    else
                    {
                        this.timeSpinner.Increment = .01m;
                        this.timeSpinner.DecimalPlaces = 3;
                    }
                    spinnerChanging = false;
                }
                hkUndoSystem.EndGroup("Relative To End Value Changed");
                // The rebuild runs after the undo group has closed.
                if (m_RebuildCallback != null)
                {
                    m_RebuildCallback(m_Widget);
                }


                this.SetCheckboxImages();

                this.Invalidate();
                relativeToEndUpdating = false;
            }
        }

        /// <summary>
        /// Updates only the main checkboxes: image 0 when checked, image 1 when not.
        /// </summary>
        private void SetCheckboxImages()
        {
            this.acyclicCheckBox.ImageIndex = this.acyclicCheckBox.Checked ? 0 : 1;
            this.relativeToEndCheckBox.ImageIndex = this.relativeToEndCheckBox.Checked ? 0 : 1;
        }

        /// <summary>
        /// A row change sets acyclic on that row's trigger, making its time positive and clearing
        /// relative-to-end when set, e.g. -0.2 becomes 0.2, then splits the trigger off. A main
        /// change writes the flag to every trigger and every row checkbox, makes the widget value
        /// positive when set, and asks the owner to rebuild.
        /// </summary>
        private void acyclicCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            this.SetCheckboxImages();

            if ((m_Widget == null) || UIUpdatingLock) return;

            Control button = sender as Control;
            if (button == null) return;
            
            EventTriggerControl control = button.Parent as EventTriggerControl;
            if ((control != null) && !acyclicUpdating)
            {
                // Read from the row spinner before the trigger is changed, and passed to the split
                // as is.
                float val = (float)control.timeSpinner.Value;

                IList list = m_Widget.ParentObjList as IList;
                int index = (int)control.Tag;
                if ((index >= 0) && (index < list.Count))
                {
                    hkEventTrigger trig = list[index] as hkEventTrigger;
                    if (trig != null)
                    {
                        hkUndoSystem.BeginGroup("Acyclic Flag Set");
                        trig.UseAcyclic = control.acyclicCheckBox.Checked;
                        if (trig.UseAcyclic)
                        {
                            trig.Time = Math.Abs(trig.Time);
                            trig.UseRelativeToEnd = false;
                        }
                        hkUndoSystem.EndGroup("Acyclic Flag Set");
                    }
                }
                if (CheckSplitCreation(control, val))
                {
                    return;
                }
            }

            if (!acyclicUpdating)
            {
                acyclicUpdating = true;
                hkUndoSystem.BeginGroup("Acyclic Flag Set");
                this.SetWidgetObjectProperty(acyclicCheckBox.Checked, "UseAcyclic");
                // Each row checkbox change re-enters this handler, but acyclicUpdating is already
                // set, so no row trigger is split off.
                foreach(Control c in this.childTable.Controls)
                {
                    EventTriggerControl etc = c as EventTriggerControl;
                    if (etc != null)
                    {
                        etc.acyclicCheckBox.Checked = acyclicCheckBox.Checked;
                        etc.acyclicCheckBox.ImageIndex = etc.acyclicCheckBox.Checked ? 0 : 1;
                    }
                }
                if (acyclicCheckBox.Checked)
                {
                    // Acyclic triggers cannot be relative to end, so the widget is made positive
                    // and unnegated, e.g. -0.5 becomes 0.5.
                    float val = Math.Abs(m_Widget.Value);
                    m_Widget.m_negated = false;

                    if (m_UpdateWidgetCallback != null)
                    {
                        m_UpdateWidgetCallback(m_Widget,val, false);
                    }
                }
                hkUndoSystem.EndGroup("Acyclic Flag Set");
                if (m_RebuildCallback != null)
                {
                    m_RebuildCallback(m_Widget);
                }
                acyclicUpdating = false;
                this.SetCheckboxImages();
            }
        }

        /// <summary>
        /// Sets the named property on every entry of the shared list, or otherwise on the single
        /// trigger, as one undo step named after the property; with no widget it does nothing.
        /// </summary>
        private void SetWidgetObjectProperty(bool value, string propertyName)
        {
            if (m_Widget != null)
            {
                hkUndoSystem.BeginGroup(propertyName + " Value Changed");

                if (m_Widget.ParentObjList != null)
                {
                    foreach( object o in m_Widget.ParentObjList)
                    {
                        hkRefUtils.SetProp(o, propertyName, value);
                    }
                }
                else if (m_Widget.ParentObj != null)
                {
                    hkRefUtils.SetProp(m_Widget.ParentObj, propertyName, value);
                }

                hkUndoSystem.EndGroup(propertyName + " Value Changed");
            }
        }

        /// <summary>
        /// Expanding shows the table and refreshes, which builds rows when the table is empty
        /// because it is now visible; collapsing only hides the table and keeps existing rows.
        /// </summary>
        private void expandButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.expandButton.Checked)
            {
                this.expandButton.ImageIndex = 1;
                this.childTable.Visible = true;
                this.UpdateControl(false);
            }
            else
            {
                this.expandButton.ImageIndex = 0;
                this.childTable.Visible = false;
            }
        }

        #endregion
        #region PAINTING_CODE
        /// <summary>
        /// Checked toggle buttons get a darker background, DarkGray when the panel is opaque white
        /// and DimGray otherwise, while unchecked ones take the panel's colour.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pea)
        {
            this.acyclicCheckBox.BackColor = this.acyclicCheckBox.Checked ? ((this.BackColor == Color.FromArgb(255,255,255,255)) ? Color.DarkGray : Color.DimGray) : this.BackColor;
            this.relativeToEndCheckBox.BackColor = this.relativeToEndCheckBox.Checked ? ((this.BackColor == Color.FromArgb(255,255,255,255)) ? Color.DarkGray : Color.DimGray) : this.BackColor;
            this.acyclicCheckBox.UseVisualStyleBackColor = this.acyclicCheckBox.Checked ? false : true;
            this.relativeToEndCheckBox.UseVisualStyleBackColor = this.relativeToEndCheckBox.Checked ? false : true;
            base.OnPaint(pea);
        }
        #endregion
        /// <summary>
        /// Row event picker. It finds the row's trigger through Tag and lists every event in the
        /// trigger's file, sorted. On OK it looks up the chosen event by name, makes it the
        /// trigger's only event reference and then splits the trigger off. Cancelling or choosing
        /// nothing changes nothing.
        /// </summary>
        private void chooseChildItemButton_Click(object sender, System.EventArgs e)
        {
            Control button = sender as Control;
            if (button == null)
                return;

            EventTriggerControl control = button.Parent as EventTriggerControl;
            if (control == null)
                return;

            IList list = m_Widget.ParentObjList as IList;
            int index = (int)control.Tag;
            if ((index >= 0) && (index < list.Count))
            {
                hkEventTrigger trig = list[index] as hkEventTrigger;
                
                if (trig != null)
                {
                    hkRefFile hkf = trig.ParentFile.QuickDeref(0);
                    if (hkf == null)
                        return;

                    hkSelectObjectsForm dlg = new hkSelectObjectsForm("Select Event", false, false, true, hkClassEnum.hkEvent, hkf);
                    // An empty name filter lists every event in the file.
                    List<hkIRefFileItem> list2 = hkf.EnumItems(typeof(hkEvent), "", 1, 1);

                    list2.Sort(new hkIRefFileItemComparer());
                    hkSelectObjectsForm.AppendList(dlg.TargetList, list2);

                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        if (dlg.NewSelectionTargets.Count > 0 && dlg.NewSelectionTargets[0] != null)
                        {
                            hkUndoSystem.BeginGroup("Change Event for Trigger");
                            hkEvent evtO = dlg.NewSelectionTargets[0].OwnerObj as hkEvent;
                            string evtName = evtO.Name;
                            // The chosen item is resolved again by name, and the first match
                            // returned is used; finding none throws.
                            List<hkIRefFileItem> l2 = hkf.EnumItems(typeof(hkEvent), evtName, 1, 1);
                            if (l2.Count == 0)
                                throw new Exception("Event could not be located, this should not happen.");
                            hkEvent evt = l2[0] as hkEvent;
                            // Clearing first leaves the trigger with exactly one event reference.
                            trig.Event.ClearRefs();
                            trig.Event.AddRef(evt.ParentNodes);
                            hkUndoSystem.EndGroup("Change Event for Trigger");
                            // The split runs after the undo group has closed.
                            this.CheckSplitCreation(control, trig.Time);
                        }
                    }
                    dlg.Dispose();
                }
            }
        }

        /// <summary>
        /// Main event picker. It pre-selects the current event, and on OK gives every shared
        /// trigger, or the single trigger, the chosen event as its only reference. The refresh runs
        /// inside the same undo group.
        /// </summary>
        private void chooseItemButton_Click(object sender, System.EventArgs e)
        {
            hkEventTrigger evTrig = m_Widget.ParentObj as hkEventTrigger;

            if (evTrig != null)
            {
                hkRefFile hkf = evTrig.ParentFile.QuickDeref(0);
                if (hkf == null)
                    return;

                hkSelectObjectsForm dlg = new hkSelectObjectsForm("Select Event", false, false, true, hkClassEnum.hkEvent, hkf);
                List<hkIRefFileItem> list = hkf.EnumItems(typeof(hkEvent), "", 1, 1);

                list.Sort(new hkIRefFileItemComparer());
                hkSelectObjectsForm.AppendList(dlg.TargetList, list);

                // Pre-selects the current event in the dialog when the trigger has one.
                if (evTrig.Event.QuickDeref(0) != null)
                    dlg.OldSelectionTargets.Add(evTrig.Event.GetRef(0));

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (dlg.NewSelectionTargets.Count > 0 && dlg.NewSelectionTargets[0] != null)
                    {
                        hkUndoSystem.BeginGroup("Change Event for Trigger");

                        if (m_Widget.ParentObjList != null)
                        {
                            foreach(object o in m_Widget.ParentObjList)
                            {
                                hkEventTrigger etrig = o as hkEventTrigger;
                                if (etrig != null)
                                {
                                    hkEvent evtO = dlg.NewSelectionTargets[0].OwnerObj as hkEvent;
                                    string evtName = evtO.Name;
                                    // The lookup by name is repeated for each trigger and always
                                    // yields the same event.
                                    List<hkIRefFileItem> l2 = hkf.EnumItems(typeof(hkEvent), evtName, 1, 1);
                                    if (l2.Count == 0)
                                        throw new Exception("Event could not be located, this should not happen.");
                                    hkEvent evt = l2[0] as hkEvent;
                                    etrig.Event.ClearRefs();
                                    etrig.Event.AddRef(evt.ParentNodes);
                                }
                            }
                        }
                        else
                        {
                            hkEvent evtO = dlg.NewSelectionTargets[0].OwnerObj as hkEvent;
                            string evtName = evtO.Name;
                            List<hkIRefFileItem> l2 = hkf.EnumItems(typeof(hkEvent), evtName, 1, 1);
                            if (l2.Count == 0)
                                throw new Exception("Event could not be located, this should not happen.");
                            hkEvent evt = l2[0] as hkEvent;
                            evTrig.Event.ClearRefs();
                            evTrig.Event.AddRef(evt.ParentNodes);
                        }

                        UpdateControl(false);
                        hkUndoSystem.EndGroup("Change Event for Trigger");
                    }
                }
                dlg.Dispose();
            }
        }

        /// <summary>
        /// Double-clicking an event label selects that trigger's event elsewhere in the editor: the
        /// main label uses ParentObj, and a row label uses the list entry at the row's Tag.
        /// </summary>
        private void editItemButton_Click(object sender, System.EventArgs e)
        {
            hkEventTrigger evTrig = m_Widget.ParentObj as hkEventTrigger;

            Control button = sender as Control;
            if (button != null)
            {
                EventTriggerControl control = button.Parent as EventTriggerControl;
                if (control != null)
                {
                    IList list = m_Widget.ParentObjList as IList;
                    int index = (int)control.Tag;
                    if ((index >= 0) || (index < list.Count))
                    {
                        evTrig = list[index] as hkEventTrigger;
                    }
                }
            }

            if (evTrig != null)
            {
                hkUndoSystem.BeginGroup("Select Event");
                hkDataStore.SelectSingleObject(this, evTrig.Event.QuickDeref(0));
                hkUndoSystem.EndGroup("Select Event");
            }
        }

        /// <summary>
        /// Selects the payload of the main trigger, or of a row's trigger when the sender sits in a
        /// row; only the main payload label is wired to this handler. Nothing happens when there is
        /// no payload.
        /// </summary>
        private void editPayloadTextbox_Click(object sender, EventArgs e)
        {
            hkEventTrigger evTrig = m_Widget.ParentObj as hkEventTrigger;

            Control button = sender as Control;
            if (button != null)
            {
                EventTriggerControl control = button.Parent as EventTriggerControl;
                if (control != null)
                {
                    IList list = m_Widget.ParentObjList as IList;
                    int index = (int)control.Tag;
                    if ((index >= 0) || (index < list.Count))
                    {
                        evTrig = list[index] as hkEventTrigger;
                    }
                }
            }

            if (evTrig != null && evTrig.EventPayload.QuickDeref(0) != null)
            {
                hkUndoSystem.BeginGroup("Select Payload");
                hkDataStore.SelectSingleObject(this, evTrig.EventPayload.QuickDeref(0));
                hkUndoSystem.EndGroup("Select Payload");
            }
        }

        /// <summary>
        /// Shared click handler for the child controls wired in the constructor.
        /// </summary>
        private void Control_Click(object sender, EventArgs e)
        {
            if (this.m_NodeSelected != null)
            {
                m_NodeSelected(m_Widget);
            }
        }

        /// <summary>
        /// Covers clicks on the panel background that no child control handles.
        /// </summary>
        private void EventTriggerHelperControl_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.m_NodeSelected != null)
            {
                m_NodeSelected(m_Widget);
            }
        }

        /// <summary>
        /// Row payload picker; a successful pick splits that trigger off the shared list, and a
        /// cancelled pick leaves it in place.
        /// </summary>
        private void childPayloadButton_Click(object sender, System.EventArgs e)
        {
            Control button = sender as Control;
            if (button == null)
                return;

            EventTriggerControl control = button.Parent as EventTriggerControl;
            if (control == null)
                return;

            IList list = m_Widget.ParentObjList as IList;
            int index = (int)control.Tag;
            if ((index >= 0) && (index < list.Count))
            {
                hkEventTrigger trig = list[index] as hkEventTrigger;

                if (trig != null)
                {
                    hkRefFile hkf = trig.ParentFile.QuickDeref(0);
                    if (hkf == null)
                        return;

                    if (hkSelectObjectsForm.PickAndAssignSingleChild( "Trigger", trig, "Event Payload", trig.EventPayload, hkClassEnum.hkCustomEventPayload, typeof(hkCustomEventPayload), true))
                    {
                        this.CheckSplitCreation(control, trig.Time);
                    }
                }
            }
        }

        /// <summary>
        /// Main payload picker. The pick is applied to ParentObj, then copied to every other shared
        /// trigger, where a null payload leaves them with none. The undo group is opened before the
        /// picker and closed even when the pick is cancelled.
        /// </summary>
        private void payloadLoadButton_Click(object sender, EventArgs e)
        {
            hkEventTrigger evTrig = m_Widget.ParentObj as hkEventTrigger;

            if (evTrig != null)
            {
                hkRefFile hkf = evTrig.ParentFile.QuickDeref(0);
                if (hkf == null)
                    return;

                hkUndoSystem.BeginGroup("Change Event Payload on Trigger");
                if (hkSelectObjectsForm.PickAndAssignSingleChild( "Trigger", evTrig, "Event Payload", evTrig.EventPayload, hkClassEnum.hkCustomEventPayload, typeof(hkCustomEventPayload), true))
                {
                    if (m_Widget.ParentObjList != null)
                    {
                        hkCustomEventPayload p = evTrig.EventPayload.QuickDeref(0);
                        foreach(object o in m_Widget.ParentObjList)
                        {
                            hkEventTrigger etrig = o as hkEventTrigger;
                            if ((etrig != null) && (etrig != evTrig))
                            {
                                // Clearing first leaves each other trigger with at most the single
                                // copied payload reference.
                                etrig.EventPayload.ClearRefs();
                                if (p == null)
                                {
                                    etrig.EventPayload.ClearRefs();
                                }
                                else
                                {
                                    etrig.EventPayload.AddRef(p.ParentNodes);
                                }
                            }
                        }
                    }
                    UpdateControl(false);
                }
                hkUndoSystem.EndGroup("Change Event Payload on Trigger");
            }
        }

        /// <summary>
        /// Dropping a payload onto the main label asks for confirmation, then gives every shared
        /// trigger, or the single trigger, the dragged payload. The undo group is opened before the
        /// prompt and closed when the answer is not Yes.
        /// </summary>
        private void payloadNameTextbox_DragDrop(object sender, DragEventArgs e)
        {
            hkEventTrigger evTrig = m_Widget.ParentObj as hkEventTrigger;
            hkCustomEventPayload dragged = hkDataStore.GetFilteredDraggedObject(e, typeof(hkCustomEventPayload), evTrig, true, true) as hkCustomEventPayload;
            if (dragged != null)
            {
                hkUndoSystem.BeginGroup("Assign Event Payload to Event");

                string message = "This will remove the current Event Payload.  Are you sure you want to do this?";
                string title = "Confirm Event Payload Replacement";
               
                DialogResult result = MessageBox.Show(this, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (result != DialogResult.Yes)
                {
                    hkUndoSystem.EndGroup("Assign Event Payload to Event");
                    return;
                }

                if (m_Widget.ParentObjList != null)
                {
                    foreach(object o in m_Widget.ParentObjList)
                    {
                        hkEventTrigger etrig = o as hkEventTrigger;
                        if (etrig != null)
                        {
                            // After the add, the ref at index 0 is removed when more than one
                            // remains, so one existing payload goes from one ref to two and back
                            // to one; a trigger with no payload keeps just the added ref.
                            etrig.EventPayload.AddRef(dragged.ParentNodes);
                            hkRefUtils.BeginAutoDeleting();
                            if (etrig.EventPayload.RefCount > 1)
                            {
                                etrig.EventPayload.RemoveRefAt(0);
                            }
                            hkRefUtils.EndAutoDeleting();
                        }
                    }
                }
                else
                {
                    evTrig.EventPayload.AddRef(dragged.ParentNodes);
                    hkRefUtils.BeginAutoDeleting();
                    if (evTrig.EventPayload.RefCount > 1)
                    {
                        evTrig.EventPayload.RemoveRefAt(0);
                    }
                    hkRefUtils.EndAutoDeleting();
                }

                UpdateControl(false);
                hkUndoSystem.EndGroup("Assign Event Payload to Event");
            }
        }

        /// <summary>
        /// Accepts the drag only when the filter returns an object for a payload type and this
        /// trigger.
        /// </summary>
        private void payloadNameTextbox_DragOver(object sender, DragEventArgs e)
        {
            hkEventTrigger evTrig = m_Widget.ParentObj as hkEventTrigger;
            hkBaseNode dragged = hkDataStore.GetFilteredDraggedObject(e, typeof(hkCustomEventPayload), evTrig, true, false);
            if (dragged != null)
            {
                e.Effect = e.AllowedEffect;
            }
        }

        /// <summary>
        /// Row version of the payload drop: it asks for confirmation before opening the undo group
        /// and replaces the ref the same way as the main drop. Answering No returns without
        /// splitting; any other drop onto a row with a valid index reaches CheckSplitCreation, even
        /// when no payload was assigned.
        /// </summary>
        private void child_payloadNameTextbox_DragDrop(object sender, DragEventArgs e)
        {
            Control payloadCtrl = sender as Control;
            if (payloadCtrl == null)
                return;

            EventTriggerControl control = payloadCtrl.Parent as EventTriggerControl;
            if (control == null)
                return;

            IList list = m_Widget.ParentObjList as IList;
            int index = (int)control.Tag;
            if ((index >= 0) && (index < list.Count))
            {
                hkEventTrigger trig = list[index] as hkEventTrigger;

                if (trig != null)
                {
                    hkCustomEventPayload dragged = hkDataStore.GetFilteredDraggedObject(e, typeof(hkCustomEventPayload), trig, true, true) as hkCustomEventPayload;
                    if (dragged != null)
                    {
                        string message = "This will remove the current Event Payload.  Are you sure you want to do this?";
                        string title = "Confirm Event Payload Replacement";

                        DialogResult result = MessageBox.Show(this, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                        if (result != DialogResult.Yes)
                        {
                            return;
                        }

                        hkUndoSystem.BeginGroup("Assign Event Payload to Event");

                        trig.EventPayload.AddRef(dragged.ParentNodes);
                        hkRefUtils.BeginAutoDeleting();
                        if (trig.EventPayload.RefCount > 1)
                        {
                            trig.EventPayload.RemoveRefAt(0);
                        }
                        hkRefUtils.EndAutoDeleting();

                        hkUndoSystem.EndGroup("Assign Event Payload to Event");

                        // Refreshed before the split, which then disposes all rows.
                        UpdateControl(false);
                    }
                }
                this.CheckSplitCreation(control, trig.Time);
            }
        }

        /// <summary>
        /// Row version of the drag check, using the trigger at the row's Tag as the filter target.
        /// </summary>
        private void child_payloadNameTextbox_DragOver(object sender, DragEventArgs e)
        {
            Control payloadCtrl = sender as Control;
            if (payloadCtrl == null)
                return;

            EventTriggerControl control = payloadCtrl.Parent as EventTriggerControl;
            if (control == null)
                return;

            IList list = m_Widget.ParentObjList as IList;
            int index = (int)control.Tag;
            if ((index >= 0) && (index < list.Count))
            {
                hkEventTrigger trig = list[index] as hkEventTrigger;

                if (trig != null)
                {
                    hkBaseNode dragged = hkDataStore.GetFilteredDraggedObject(e, typeof(hkCustomEventPayload), trig, true, false);
                    if (dragged != null)
                    {
                        e.Effect = e.AllowedEffect;
                    }
                }
            }
        }
    }
}
