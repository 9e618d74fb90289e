/*
 * Declares the settings of a multi-burst stimulus as selectable property groups and builds it
 * through MultiBurstRenderer, which reads these groups while composing each interval's chords.
 */
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Randomizers;
using UnityEngine;
using Stimuli.Transforms;
using Stimuli.Synthesized;
using BGC.Localization;
using BGC.UI.Layout;


namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("MultiBurst", "", ChoiceRenderingModifier.Normal)]
    [PropertyChoiceInfo("Auditory Scene Analysis stimulus, based on identifying the target interval by the presence of a target series of bursts in the context of a larger field of masking bursts.  Target bursts can be identified by several different characteristics, such as ITD, temporal coherence, etc.")]
    public class MultiBurstStim : StimulusBase
    {
        /// <summary>
        /// ChordCount and ChordDuration are asked per interval type, target or not.
        /// InterChordInterval is read once per chord with no argument.
        /// </summary>
        [AppendSelection(typeof(FixedChordCount), typeof(RovingChordCount))]
        public IChordCount ChordCount { get; set; }

        [AppendSelection(typeof(FixedInterChordInterval), typeof(RovingInterChordInterval))]
        public IInterChordInterval InterChordInterval { get; set; }
        [AppendSelection(typeof(FixedChordDuration), typeof(RovingChordDuration))]
        public IChordDuration ChordDuration { get; set; }

        /// <summary>
        /// Target and masker transforms act on their own tone streams before the two are summed and
        /// truncated to the chord length. The combined transforms act on the truncated chord.
        /// </summary>
        [AppendSelection(typeof(TransformCollection))]
        [PropertyGroupTitle("Chord Transforms (Targets)", "")]
        [PropertyGroupInfo("Transforms applied to the collection of target tones prior to windowing.")]
        public TransformCollection TargetChordTransforms { get; set; }
        [AppendSelection(typeof(TransformCollection))]
        [PropertyGroupTitle("Chord Transforms (Maskers)", "")]
        [PropertyGroupInfo("Transforms applied to the collection of masking tones prior to windowing.")]
        public TransformCollection MaskerChordTransforms { get; set; }
        [AppendSelection(typeof(TransformCollection))]
        [PropertyGroupTitle("Chord Transforms (Combined)", "")]
        [PropertyGroupInfo("Transforms applied to each chord after windowing.")]
        public TransformCollection CombinedChordTransforms { get; set; }

        /// <summary>
        /// Number of tones each chord should sound. The renderer subtracts the chord's target tones
        /// to get how many maskers to place.
        /// </summary>
        [AppendSelection(typeof(FixedChordToneCount), typeof(RovingChordToneCount))]
        public IChordToneCount ChordToneCount { get; set; }

        /// <summary>
        /// Provides the discrete tone set whose indexes are the columns of the renderer's tone
        /// mask.
        /// </summary>
        [AppendSelection(typeof(ToneComposition))]
        public IToneComposition ToneComposition { get; set; }

        /// <summary>
        /// Fills target cells in the tone mask and may return extra tones that mask values of
        /// TONE_INDEX or more point to.
        /// </summary>
        [AppendSelection(typeof(FixedFrequencyTargetComposer), typeof(FlatChordTargetComposer))]
        public ITargetComposition TargetComposition { get; set; }

        [AppendSelection(typeof(FixedTargetToneCoherence), typeof(RovingTargetToneCoherence))]
        public ITargetToneCoherence TargetToneCoherence { get; set; }

        [AppendSelection(typeof(FixedTargetProtectiveDecoherence))]
        public ITargetProtectiveDecoherence TargetProtectiveDecoherence { get; set; }
        [AppendSelection(typeof(MaskerProperties))]
        public IMaskerProperties MaskerProperties { get; set; }
        /// <summary>
        /// Coherence sets how many consecutive chords a masker tone spans, and decoherence sets the
        /// region MarkTone blocks around it.
        /// </summary>
        [AppendSelection(typeof(FixedMaskerCoherence), typeof(RovingMaskerCoherence))]
        public IMaskerCoherence MaskerCoherence { get; set; }
        [AppendSelection(typeof(FixedMaskerProtectiveDecoherence))]
        public IMaskerDecoherence MaskerDecoherence { get; set; }

        [AppendSelection(typeof(SineWaveform), typeof(SquareWaveform), typeof(TriangleWaveform))]
        [PropertyGroupTitle("Tone Waveform", "")]
        public IWaveform Waveform { get; set; }

        public override SoundBase ConstructSound() => new MultiBurstRenderer(this);

        /// <summary>
        /// Level counts as regulated if the base or the combined transforms regulate it. Otherwise
        /// both target and masker transforms must, since each covers only its own part of the
        /// chord.
        /// </summary>
        public override bool HasLevelRegulation()
        {
            return base.HasLevelRegulation() || CombinedChordTransforms.HasLevelRegulation()
                || (TargetChordTransforms.HasLevelRegulation() && MaskerChordTransforms.HasLevelRegulation());
        }
    }
}
