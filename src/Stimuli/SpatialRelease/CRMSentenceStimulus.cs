/*
 * Defines a CRM sentence stimulus, with talker, callsign, number and color each fixed or randomly
 * chosen. It builds a CRM renderer from these settings and reports whether the CRM assets are
 * available.
 */
using BGC.Scenes.Reporting;

namespace Stimuli.SpatialRelease {
    [PropertyChoiceTitle("CRM Sentence", "")]
    [PropertyChoiceInfo("A simple CRM sentence.")]
    public class CRMSentenceStimulus : StimulusBase {
        [AppendSelection(typeof(CustomRandomSimpleTalker), typeof(FixedTalker))]
        public ITalkerSelection TalkerSelection { get; set; }
        [AppendSelection(typeof(CustomRandomSimpleCallsign), typeof(FixedCallsign))]
        public ICallsignSelection CallsignSelection { get; set; }
        [AppendSelection(typeof(CustomRandomSimpleNumberSelection), typeof(FixedNumberSelection))]
        public INumberSelection NumberSelection { get; set; }
        [AppendSelection(typeof(CustomRandomSimpleColorSelection), typeof(FixedColorSelection))]
        public IColorSelection ColorSelection { get; set; }
        
        /// <summary>
        /// The renderer reads all four selections from this stimulus.
        /// </summary>
        public override SoundBase ConstructSound() {
            return new RandomCRMRenderer(this);
        }

        public override bool GetHasRequiredModules() {
            return SpatialReleaseLibrary.GetCRMAvailable();
        }
    }
}
