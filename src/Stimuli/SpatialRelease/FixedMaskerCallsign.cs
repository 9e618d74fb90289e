/*
 * Returns one configured callsign for the masker regardless of the target or masking tracks, and
 * lists the callsigns for its dropdown.
 */
using System.Collections.Generic;

namespace Stimuli.SpatialRelease {
    [PropertyChoiceTitle("Fixed Callsign", "")]
    [EnumDropdownDisplay("Callsign", "Callsign", 0, nameof(GetCallsignsList))]
    public class FixedMaskerCallsign : StimulusPropertyGroup, IMaskerCallsignSelection {
        [DisplayInputField("Callsign")]
        public Callsign Callsign { get; set;}
        
        Callsign IMaskerCallsignSelection.GetCallsign() {
            return Callsign;
        }

        /// <summary>
        /// Ignores both tracks, so exclusivity with the target callsign is not applied.
        /// </summary>
        Callsign IMaskerCallsignSelection.GenerateCallsign(ITargetTrack targetTrack, IMaskingTrack maskingTrack) {
            return Callsign;
        }

        public static List<ValueNamePair> GetCallsignsList() {
            List<ValueNamePair> values = new List<ValueNamePair>();
            // Enumerates from Charlie up to, but not including, MAX, which relies on Charlie being
            // the first callsign and MAX the end marker.
            for (Callsign c = Callsign.Charlie; c < Callsign.MAX; ++c) {
                values.Add(new ValueNamePair((int)c, c.ToCleanString()));
            }

            return values;
        }
    }
}
