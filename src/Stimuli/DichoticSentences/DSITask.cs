/*
 * Exposes the dichotic sentences task settings: a feedback duration and an intertrial interval
 * chosen from a fixed or roving implementation, served to the sentence task through explicit
 * interface members.
 */
using Stimuli.Transforms;

namespace Stimuli.DichoticSentences {

    [PropertyChoiceTitle("Dichotic Sentences", "")]
    [DoubleFieldDisplay("FeedbackDuration", "Feedback Duration", 1.0, 0.0, 100.0, "s")]
    public class DSITask : StimulusPropertyGroup, ITaskConfiguration, ISentenceTaskParameters {

        [DisplayInputField("FeedbackDuration")]
        public double FeedbackDuration { get; set; }
        
        /// <summary>
        /// The selected interval object is the only source of the intertrial interval.
        /// </summary>
        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }
        

        TaskType ITaskConfiguration.GetTaskType() {
            return TaskType.DSI;
        }

        /// <summary>
        /// Exposes the same value as the public property, so the editor and the sentence task see
        /// one setting.
        /// </summary>
        double ISentenceTaskParameters.FeedbackDuration {
            get { return FeedbackDuration; }
        }

        /// <summary>
        /// GetDuration is called on every read, so the value always comes from whichever interval
        /// type is selected at that moment.
        /// </summary>
        double ISentenceTaskParameters.InterTrialInterval {
            get { return IntertrialInterval.GetDuration(); }
        }
    }
}
