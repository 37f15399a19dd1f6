namespace LanroRen
{
    using System.Windows.Forms;

    public partial class EventTriggerControl : UserControl
    {
        ///<summary> 
        /// Clean up any resources being used.
        ///</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventTriggerControl));
            this.relativeToEndCheckBox = new System.Windows.Forms.CheckBox();
            this.relativeEndIcon = new System.Windows.Forms.ImageList(this.components);
            this.acyclicCheckBox = new System.Windows.Forms.CheckBox();
            this.acyclicIcon = new System.Windows.Forms.ImageList(this.components);
            this.selectedClip = new System.Windows.Forms.Label();
            this.timeSpinner = new CustomControls.hkSpinnerControl();
            this.eventNameTextBox = new CustomControls.hkLabel();
            this.chooseItemButton = new System.Windows.Forms.Button();
            this.payloadLoadButton = new System.Windows.Forms.Button();
            this.payloadNameTextbox = new CustomControls.hkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.timeSpinner)).BeginInit();
            this.SuspendLayout();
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
            this.relativeToEndCheckBox.Location = new System.Drawing.Point( 71, 4 );
            this.relativeToEndCheckBox.Name = "relativeToEndCheckBox";
            this.relativeToEndCheckBox.Size = new System.Drawing.Size( 22, 22 );
            this.relativeToEndCheckBox.TabIndex = 332;
            this.relativeToEndCheckBox.UseVisualStyleBackColor = true;
            // 
            // relativeEndIcon
            // 
            this.relativeEndIcon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("relativeEndIcon.ImageStream")));
            this.relativeEndIcon.TransparentColor = System.Drawing.Color.Transparent;
            this.relativeEndIcon.Images.SetKeyName(0, "RelativeToEnd1.png");
            this.relativeEndIcon.Images.SetKeyName(1, "RelativeToEnd2.png");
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
            this.acyclicCheckBox.Location = new System.Drawing.Point( 97, 4 );
            this.acyclicCheckBox.Name = "acyclicCheckBox";
            this.acyclicCheckBox.Size = new System.Drawing.Size( 22, 22 );
            this.acyclicCheckBox.TabIndex = 331;
            this.acyclicCheckBox.UseVisualStyleBackColor = true;
            // 
            // acyclicIcon
            // 
            this.acyclicIcon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("acyclicIcon.ImageStream")));
            this.acyclicIcon.TransparentColor = System.Drawing.Color.Transparent;
            this.acyclicIcon.Images.SetKeyName(0, "Acyclic1.png");
            this.acyclicIcon.Images.SetKeyName(1, "Acyclic.png");
            // 
            // selectedClip
            // 
            this.selectedClip.AutoEllipsis = true;
            this.selectedClip.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.selectedClip.Location = new System.Drawing.Point( 4, 25 );
            this.selectedClip.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.selectedClip.Name = "selectedClip";
            this.selectedClip.Size = new System.Drawing.Size(99, 19);
            this.selectedClip.TabIndex = 334;
            this.selectedClip.Text = "none";
            this.selectedClip.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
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
            this.timeSpinner.Location = new System.Drawing.Point( 6, 5 );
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
            this.timeSpinner.Size = new System.Drawing.Size( 62, 20 );
            this.timeSpinner.Slop = 3;
            this.timeSpinner.TabIndex = 329;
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
            this.eventNameTextBox.Location = new System.Drawing.Point( 122, 5 );
            this.eventNameTextBox.Name = "eventNameTextBox";
            this.eventNameTextBox.Padding = new System.Windows.Forms.Padding(2);
            this.eventNameTextBox.Size = new System.Drawing.Size(227, 20);
            this.eventNameTextBox.TabIndex = 328;
            this.eventNameTextBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chooseItemButton
            // 
            this.chooseItemButton.FlatAppearance.BorderSize = 0;
            this.chooseItemButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chooseItemButton.Image = ((System.Drawing.Image)(resources.GetObject("chooseItemButton.Image")));
            this.chooseItemButton.Location = new System.Drawing.Point( 354, 3 );
            this.chooseItemButton.Name = "chooseItemButton";
            this.chooseItemButton.Size = new System.Drawing.Size(24, 24);
            this.chooseItemButton.TabIndex = 333;
            // 
            // payloadLoadButton
            // 
            this.payloadLoadButton.FlatAppearance.BorderSize = 0;
            this.payloadLoadButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.payloadLoadButton.Image = ((System.Drawing.Image)(resources.GetObject("payloadLoadButton.Image")));
            this.payloadLoadButton.Location = new System.Drawing.Point( 354, 26 );
            this.payloadLoadButton.Name = "payloadLoadButton";
            this.payloadLoadButton.Size = new System.Drawing.Size(24, 24);
            this.payloadLoadButton.TabIndex = 336;
            // 
            // payloadNameTextbox
            // 
            this.payloadNameTextbox.AllowDrop = true;
            this.payloadNameTextbox.AutoEllipsis = true;
            this.payloadNameTextbox.BackColor = System.Drawing.Color.Azure;
            this.payloadNameTextbox.BorderColor = System.Drawing.Color.Silver;
            this.payloadNameTextbox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.payloadNameTextbox.Location = new System.Drawing.Point( 122, 28 );
            this.payloadNameTextbox.Name = "payloadNameTextbox";
            this.payloadNameTextbox.Padding = new System.Windows.Forms.Padding(2);
            this.payloadNameTextbox.Size = new System.Drawing.Size(227, 20);
            this.payloadNameTextbox.TabIndex = 335;
            this.payloadNameTextbox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // EventTriggerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.payloadLoadButton);
            this.Controls.Add(this.payloadNameTextbox);
            this.Controls.Add(this.selectedClip);
            this.Controls.Add(this.chooseItemButton);
            this.Controls.Add(this.relativeToEndCheckBox);
            this.Controls.Add(this.acyclicCheckBox);
            this.Controls.Add(this.timeSpinner);
            this.Controls.Add(this.eventNameTextBox);
            this.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.Name = "EventTriggerControl";
            this.Size = new System.Drawing.Size(470, 52);
            ((System.ComponentModel.ISupportInitialize)(this.timeSpinner)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public CheckBox relativeToEndCheckBox;
        private System.ComponentModel.IContainer components;
        public CheckBox acyclicCheckBox;
        public CustomControls.hkSpinnerControl timeSpinner;
        public System.Windows.Forms.Label selectedClip;
        public CustomControls.hkLabel eventNameTextBox;
        public Button chooseItemButton;
        public Button payloadLoadButton;
        public CustomControls.hkLabel payloadNameTextbox;
        private ImageList relativeEndIcon;
        private ImageList acyclicIcon;
    }
}
