/*
 * Configures the time spinner for fine edits of three decimal places starting at zero, then
 * attaches tooltips to the acyclic and relative-to-end toggles.
 */
namespace LanroRen
{
    using System.Windows.Forms;

    /// <summary>
    /// This is the basic version of the EventTriggerControl.
    /// Specializations are required to set custom tool tips and help the control find other controls.
    /// See EventTriggerHelperControl
    /// </summary>
    public partial class EventTriggerControl : UserControl
    {
        // used to tell the validator that the user is dragging the spinner and don't want to use the value as actual data.
        public bool spinnerChanging = false;

        public EventTriggerControl()
        {
            // Must run first, since it creates the spinner and check boxes used below; the
            // settings that follow replace its designer values, such as four decimal places.
            InitializeComponent();

            timeSpinner.SensitivityIsRelativeToRange = true;
            timeSpinner.Increment = 0.01M;
            timeSpinner.DecimalPlaces = 3;
            timeSpinner.Value = 0.0M;

            EventTriggerHelperControl.SetAcyclicAndRelativeToEndTooltips(this.acyclicCheckBox, this.relativeToEndCheckBox);
        }
    }
}
