/*
 * Provides a masking track that is turned off. It reports disabled, returns MAX for every talker,
 * callsign, number and color, and passes audio through unchanged.
 */
using BGC.Audio;

namespace Stimuli.SpatialRelease {
    
    [PropertyChoiceTitle("Disabled", "")]
    public class DisabledMaskingTrack : StimulusPropertyGroup, IMaskingTrack {
        /// <summary>
        /// Reports the track as not enabled.
        /// </summary>
        bool IMaskingTrack.GetEnabled() {
            return false;
        }

        /// <summary>
        /// Returns true so that a disabled track counts as level-regulated.
        /// </summary>
        bool IMaskingTrack.HasLevelRegulation() {
            return true;
        }

        /// <summary>
        /// MAX is the marker the selection classes here use for "no value".
        /// </summary>
        Talker IMaskingTrack.GetTalker() {
            return Talker.MAX;
        }

        Talker IMaskingTrack.GenerateTalker(ITargetTrack targetTrack, IMaskingTrack maskingTrack) {
            return Talker.MAX;
        }

        Callsign IMaskingTrack.GetCallsign() {
            return Callsign.MAX;
        }

        Callsign IMaskingTrack.GenerateCallsign(ITargetTrack targetTrack, IMaskingTrack maskingTrack) {
            return Callsign.MAX;
        }

        SelectionNumber IMaskingTrack.GetNumber() {
            return SelectionNumber.MAX;
        }

        SelectionNumber IMaskingTrack.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack) {
            return SelectionNumber.MAX;
        }

        SelectionColor IMaskingTrack.GetColor() {
            return SelectionColor.MAX;
        }

        SelectionColor IMaskingTrack.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack) {
            return SelectionColor.MAX;
        }

        /// <summary>
        /// Returns the input stream untouched.
        /// </summary>
        IBGCStream IMaskingTrack.ApplyTransforms(IBGCStream inputStream, bool target) {
            return inputStream;
        }
    }
}
