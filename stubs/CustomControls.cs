/*
 * Stand-in for the host editor's CustomControls assembly: its spinner and bordered label. Only the
 * members that LanroRen uses; the spinner has no mouse-drag spinning.
 */
namespace CustomControls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A NumericUpDown whose box shows Value times ValueMultiplier; typed text is divided back.
    /// </summary>
    public class hkSpinnerControl : NumericUpDown
    {
        private decimal m_ValueMultiplier = 1;

        /// <summary>
        /// Passes a click on the text box or the arrows on as a click on the spinner.
        /// </summary>
        public hkSpinnerControl()
        {
            foreach (Control part in Controls)
            {
                part.Click += delegate { OnClick(System.EventArgs.Empty); };
            }
        }

        public decimal CurrentMin { get; set; }
        public decimal CurrentMax { get; set; }
        public decimal DefaultMin { get; set; }
        public decimal DefaultMax { get; set; }
        public decimal DefaultValue { get; set; }
        public decimal Sensitivity { get; set; }
        public bool SensitivityIsRelativeToRange { get; set; }
        public bool ShowGraph { get; set; }
        public int Slop { get; set; }

        public decimal ValueMultiplier
        {
            get { return m_ValueMultiplier; }
            set
            {
                m_ValueMultiplier = value;
                UpdateEditText();
            }
        }

        /// <summary>
        /// True while the user drags the value with the mouse, which this stand-in does not offer.
        /// </summary>
        public bool Spinning
        {
            get { return false; }
        }

        /// <summary>
        /// Steps after the arrow button has finished its own mouse handling, so that a ValueChanged
        /// handler may dispose this spinner.
        /// </summary>
        public override void UpButton()
        {
            BeginInvoke(new MethodInvoker(delegate { base.UpButton(); }));
        }

        public override void DownButton()
        {
            BeginInvoke(new MethodInvoker(delegate { base.DownButton(); }));
        }

        public void SetDecimalPlaces(int places)
        {
            DecimalPlaces = places;
        }

        protected override void UpdateEditText()
        {
            ChangingText = true;
            Text = (Value * m_ValueMultiplier).ToString("F" + DecimalPlaces);
        }

        protected override void ValidateEditText()
        {
            decimal typed;
            UserEdit = false;
            if (decimal.TryParse(Text, out typed))
            {
                Value = System.Math.Max(Minimum, System.Math.Min(Maximum, typed / m_ValueMultiplier));
            }
            UpdateEditText();
        }
    }

    /// <summary>
    /// A Label drawn with a one-pixel border of BorderColor.
    /// </summary>
    public class hkLabel : Label
    {
        public Color BorderColor { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, BorderColor, ButtonBorderStyle.Solid);
        }
    }
}
