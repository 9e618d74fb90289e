/*
 * Holds the settings of the CRM grid task and passes them to the task through ICRMGridTask. The
 * explicit interface members forward the two editable flags. InterTrialInterval asks the selected
 * intertrial-interval object for a duration each time it is read.
 */
using BGC.Scripting;
using BGC.UI;

namespace Stimuli
{
    [PropertyChoiceTitle("CRM Grid")]
    [BoolDisplay("Interruptable", "Interruptable", false)]
    [BoolDisplay("AutoAdvance", "Auto Advance", true)]
    public class CRMGrid : StimulusPropertyGroup, ITaskConfiguration, ICRMGridTask
    {
        [DisplayInputField("Interruptable")]
        public bool Interruptable { get; set; }

        [DisplayInputField("AutoAdvance")]
        public bool AutoAdvance { get; set; }

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.CRMGrid;
        }

        #region ICRMGridTask implementation

        bool ICRMGridTask.Interruptable { get { return Interruptable; } }

        bool ICRMGridTask.AutoAdvance { get { return AutoAdvance; } }

        /// <summary>
        /// The duration is not stored here; it comes from IntertrialInterval on every read, so that
        /// property must be assigned first.
        /// </summary>
        double ICRMGridTask.InterTrialInterval { get { return IntertrialInterval.GetDuration(); } }

        #endregion
    }
}
