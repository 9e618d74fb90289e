/*
 * Makes the masker use the target track's current callsign. The copy is taken anew each time it is
 * generated and cleared to MAX at trial and task starts.
 */
using UnityEngine;

namespace Stimuli.SpatialRelease {
    [PropertyChoiceTitle("Match Target", "")]
    public class MatchTargetCallsign : StimulusPropertyGroup, IMaskerCallsignSelection {
        private Callsign _callsign = Callsign.MAX;

        /// <summary>
        /// Trial and Task phases reset the copy; Interval and Instance phases keep it.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase) {
            switch (phase) {
                case GenerationPhase.Instance:
                case GenerationPhase.Interval:
                    break;
                case GenerationPhase.Trial:
                case GenerationPhase.Task:
                    _callsign = Callsign.MAX;
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        /// <summary>
        /// Copies the target's current callsign on every call, with no caching, so it follows the
        /// target after the target changes.
        /// </summary>
        Callsign IMaskerCallsignSelection.GenerateCallsign(ITargetTrack targetTrack, IMaskingTrack maskingTrack) {
            _callsign = targetTrack.GetCallsign();
            return _callsign;
        }

        /// <summary>
        /// Returns MAX until GenerateCallsign has run since the last reset.
        /// </summary>
        Callsign IMaskerCallsignSelection.GetCallsign() {
            return _callsign;
        }
    }
}
