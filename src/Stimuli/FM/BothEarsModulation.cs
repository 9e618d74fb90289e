/*
 * Configures binaural FM presentation, with the same modulation in both ears or the second ear
 * inverted. The setting is turned into a two-element behavior array for the renderer, where
 * element 0 is the first channel and element 1 the second.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.FM {
    [PropertyChoiceTitle("Binaural", "")]
    [EnumDropdownDisplay("FMBothBehavior", "Binaural Presentation", (int)FMBothEarsModulation.Diotic, nameof(GetModulationBothChoices))]
    public class BothEarsModulation : StimulusPropertyGroup, IModulationPresentation {
        [DisplayInputField("FMBothBehavior")]
        public FMBothEarsModulation FMBothBehavior { get; set; }

        /// <summary>
        /// Supplies the dropdown with its two choices: Inverted and Diotic.
        /// </summary>
        public static List<ValueNamePair> GetModulationBothChoices() {
            return new List<ValueNamePair>() {
                new ValueNamePair((int) FMBothEarsModulation.Inverted,
                    FMBothEarsModulation.Inverted.ToDisplayName()),
                new ValueNamePair((int) FMBothEarsModulation.Diotic,
                    FMBothEarsModulation.Diotic.ToDisplayName())
            };
        }

        /// <summary>
        /// Diotic gives both channels the same modulation. Inverted flips the sign of the second
        /// channel's modulation in target intervals. Any other value is logged and null is
        /// returned.
        /// </summary>
        FMBehavior[] IModulationPresentation.GetBehavior() {
            switch (FMBothBehavior) {
                case FMBothEarsModulation.Diotic:
                    return new[] {
                        FMBehavior.Modulated,
                        FMBehavior.Modulated
                    };
                case FMBothEarsModulation.Inverted:
                    return new[] {
                        FMBehavior.Modulated,
                        FMBehavior.InverseModulated
                    };
                case FMBothEarsModulation.MAX:
                default:
                    Debug.LogError($"Unexpected FMBothEarsModulation: {FMBothBehavior}");
                    return null;
            }
        }
    }
}
