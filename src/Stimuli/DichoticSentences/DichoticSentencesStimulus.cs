/*
 * Defines the dichotic sentences stimulus, which holds two track configurations. It hands itself
 * to a new renderer that plays one sentence per track, and it reports whether the sentence files
 * are present.
 */
using BGC.IO;
using BGC.Scenes;

namespace Stimuli.DichoticSentences {
    [PropertyChoiceTitle("Dichotic Sentences", "DichoticSentences")]
    public class DichoticSentencesStimulus : StimulusBase {
        [PropertyGroupTitle("Track A", "")]
        [AppendSelection(typeof(DichoticTrack))]
        public IDichoticTrack TrackAProperties { get; set; }
        
        [PropertyGroupTitle("Track B", "")]
        [AppendSelection(typeof(DichoticTrack))]
        public IDichoticTrack TrackBProperties { get; set; } 
        
        public override SoundBase ConstructSound() {
            return new DichoticSentencesRenderer(this);
        }

        /// <summary>
        /// True only once DSI_1.wav exists in the module directory.
        /// </summary>
        public override bool GetHasRequiredModules() {
            return DichoticSentencesLibrary.GetDichoticSentencesAvailable();
        }

        public override bool HasLevelRegulation() {
            // Level regulation counts when the base stimulus has it, or when both tracks do; one
            // regulated track alone is not enough.
            return base.HasLevelRegulation() || (TrackAProperties.HasLevelRegulation() && TrackBProperties.HasLevelRegulation());
        }
    }
}
