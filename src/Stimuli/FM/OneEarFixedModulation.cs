/*
 * Fixes which ear carries the FM. The other ear gets either the reference modulation or silence.
 * The choice becomes a two-element behavior array indexed by channel.
 */
using System.Collections.Generic;
using BGC.Audio;
using UnityEngine;

namespace Stimuli.FM {
    [PropertyChoiceTitle("Fixed Lateralization", "")]
    [EnumDropdownDisplay("ModulationLateralization", "Modulation Lateralization", (int)AudioChannel.Left, nameof(GetModulationLatChoices))]
    [EnumDropdownDisplay("Contralateral", "Contralateral Presentation", (int)FMOtherEar.Reference, nameof(GetModulationContraLatChoices))]
    public class OneEarFixedModulation : StimulusPropertyGroup, IModulationPresentation {
        [DisplayInputField("ModulationLateralization")]
        public AudioChannel TargetChannel { get; set; }
        [DisplayInputField("Contralateral")]
        public FMOtherEar OtherEar { get; set; }

        /// <summary>
        /// Offers only Left and Right, so the chosen value can index the two-element behavior
        /// array.
        /// </summary>
        public static List<ValueNamePair> GetModulationLatChoices() {
            return new List<ValueNamePair>() {
                new ValueNamePair((int) AudioChannel.Left, AudioChannel.Left.ToPresentationName()),
                new ValueNamePair((int) AudioChannel.Right, AudioChannel.Right.ToPresentationName()),
            };
        }
        
        public static List<ValueNamePair> GetModulationContraLatChoices() {
            return new List<ValueNamePair>() {
                new ValueNamePair((int) FMOtherEar.Reference, FMOtherEar.Reference.ToDisplayName()),
                new ValueNamePair((int) FMOtherEar.Silence, FMOtherEar.Silence.ToDisplayName()),
            };
        }
        
        /// <summary>
        /// The channel value is the array index and 1 − index is the other ear, so the cast must
        /// give 0 or 1.
        /// </summary>
        FMBehavior[] IModulationPresentation.GetBehavior() {
            FMBehavior[] behaviors = new FMBehavior[2];
            int index = (int)TargetChannel;
            int altIndex = 1 - index;
            behaviors[index] = FMBehavior.Modulated;
            // Every value other than Silence falls back to the reference modulation.
            behaviors[altIndex] = OtherEar == FMOtherEar.Silence? FMBehavior.Silence : FMBehavior.Reference;
            return behaviors;
        }
    }
}
