/*
 * Holds the four-interval task settings, entered in milliseconds, and exposes them in seconds
 * through IIntervalTaskParameters. The millisecond properties are the editable fields. The
 * explicit interface members multiply each by 0.001 on read, pass CartoonVersion through, and take
 * the intertrial interval from whichever interval object was selected. GetTaskType reports _4I2A
 * so callers can tell this configuration apart from the other interval tasks.
 */
using BGC.Scripting;
using BGC.UI;

namespace Stimuli
{
    [PropertyChoiceTitle("Four Interval")]
    [DoubleFieldDisplay("InterstimInterval", "Interstimulus Interval", 250, 0, 10000, "ms")]
    [DoubleFieldDisplay("MinStimInterval", "Minimum Stimulus Interval", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("FeedbackDuration", "Feedback Duration", 250, 0, 10000, "ms")]
    [BoolDisplay("CartoonVersion", "Cartoon Version", false)]
    public class FourInterval : StimulusPropertyGroup, ITaskConfiguration, IIntervalTaskParameters
    {
        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType._4I2A;
        }

        [DisplayInputField("InterstimInterval")]
        public double InterStimulusInterval { get; set; }

        [DisplayInputField("MinStimInterval")]
        public double MinimumStimulusInterval { get; set; }

        [DisplayInputField("FeedbackDuration")]
        public double FeedbackDuration { get; set; }

        [DisplayInputField("CartoonVersion")]
        public bool CartoonVersion { get; set; }

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        #region IIntervalTaskParameters implementation

        bool IIntervalTaskParameters.AsCartoonVersion { get { return CartoonVersion; } }

        /// <summary>
        /// Converts milliseconds to seconds: the default 250 ms reads as 0.25.
        /// </summary>
        double IIntervalTaskParameters.InterStimulusInterval { get { return 0.001 * InterStimulusInterval; } }

        double IIntervalTaskParameters.MinimumStimulusInterval { get { return 0.001 * MinimumStimulusInterval; } }

        double IIntervalTaskParameters.FeedbackDuration { get { return 0.001 * FeedbackDuration; } }

        /// <summary>
        /// Unlike the millisecond fields above, this is not scaled by 0.001; it is returned exactly
        /// as GetDuration gives it.
        /// </summary>
        double IIntervalTaskParameters.InterTrialInterval { get { return IntertrialInterval.GetDuration(); } }

        #endregion
    }
}
