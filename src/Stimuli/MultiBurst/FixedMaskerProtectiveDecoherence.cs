/*
 * Holds fixed masker decoherence settings: a pattern, a temporal extent in chords and a spectral
 * extent in tones. It returns them unchanged through IMaskerDecoherence, and
 * MultiBurstRenderer.MarkTone uses them to reserve cells around each masker tone.
 */
using System.Collections.Generic;
using BGC.Localization;
using BGC.UI.Layout;
using UnityEngine;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("", "Fixed", ChoiceRenderingModifier.Normal)]
    [EnumDropdownDisplay("DecoherencePattern", "Decoherence Pattern", (int)DecoherencePattern.Rectangular, "GetDecoherencePatternChoices")]
    [IntFieldDisplay("TemporalDecoherence", "Temporal Decoherence", 1, 0, 10000, "chords")]
    [IntFieldDisplay("SpectralDecoherence", "Spectral Decoherence", 0, 0, 10000, "tones")]
    public class FixedMaskerProtectiveDecoherence : StimulusPropertyGroup, IMaskerDecoherence
    {
        [DisplayInputField("DecoherencePattern")]
        public DecoherencePattern DecoherencePattern { get; set; }

        [DisplayInputField("TemporalDecoherence")]
        public int TemporalDecoherence { get; set; }

        /// <summary>
        /// With the Diminishing pattern, a value of 0 blocks nothing outside the coherent chords,
        /// because MarkTone then computes 0 divided by 0 for the tone itself.
        /// </summary>
        [DisplayInputField("SpectralDecoherence")]
        public int SpectralDecoherence { get; set; }

        /// <summary>
        /// Offers only Rectangular and Diminishing, the two patterns MarkTone handles by name. The
        /// EnumDropdownDisplay attribute above refers to this method by name.
        /// </summary>
        public static List<ValueNamePair> GetDecoherencePatternChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)DecoherencePattern.Rectangular, DecoherencePattern.Rectangular.ToDisplayName()),
                new ValueNamePair((int)DecoherencePattern.Diminishing, DecoherencePattern.Diminishing.ToDisplayName()),
            };
        }

        DecoherencePattern IMaskerDecoherence.GetDecoherencePattern() => DecoherencePattern;
        int IMaskerDecoherence.GetTemporalDecoherence()
        {
            return TemporalDecoherence;
        }
        
        int IMaskerDecoherence.GetSpectralDecoherence()
        {
            return SpectralDecoherence;
        }
    }
}
