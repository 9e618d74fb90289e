/*
 * Describes a single target tone whose frequency comes from a chosen fixed or roving value
 * behaviour. The actual target placement is handed to
 * FixedTargetToneComposition.GenerateTargetTones, which gets this object as its source of
 * frequency, tone count and random generator. The random generator is not stored here. A supplier
 * function is assigned through AssignRandomizer and called on every access.
 */
using System;
using System.Collections.Generic;
using BGC.Audio;
using BGC.Audio.Filters;
using UnityEngine;

using BGC.UI.Layout;
using BGC.Datafiles;
using BGC.Localization;


namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Target Frequency", "", ChoiceRenderingModifier.Normal)]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationFrequency.Generate_Once_Before_Block, "GenFreq023")]
    [DoubleFieldDisplay("Value", "Target Tone Frequency", 1000, 1, 20000, "Hz")]
    [DoubleFieldDisplay("LowerBound", "Target Tone Frequency Lower Bound", 900, 1, 20000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Target Tone Frequency Upper Bound", 1111, 1, 20000, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Target Tone Frequency Central Value", 1000, 1, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Target Tone Frequency Roving Radius", 100, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Target Tone Frequency Roving Radial Factor", 2, 1, 100000, "")]
    public class FixedFrequencyTargetComposer : StimulusPropertyGroup, IFixedTargetToneComposition
    {
        /// <summary>
        /// Either behaviour is chosen in the property UI, and GetTargetFrequency just reads
        /// whichever one is set.
        /// </summary>
        [AppendSelection(typeof(FixedSimpleValueBehavior<double>), typeof(RovingSimpleDoubleValueBehavior))]
        public ISimpleValueBehavior<double> TargetFrequencyBehavior { get; set; }

        // From IFixedTargetToneComposition interface

        double IFixedTargetToneComposition.GetTargetFrequency(int index)
        {
            // index will always be zero in this implementation
            return TargetFrequencyBehavior.GetValue();
        }

        int IFixedTargetToneComposition.GetTargetToneCount()
        {
            // GetTargetFrequency ignores its index, which matches this count of one.
            return 1;
        }

        System.Random IFixedTargetToneComposition.Randomizer => Randomizer;

        /// <summary>
        /// The shared generator writes target marks into toneMask. The renderer then treats mask
        /// values of TONE_INDEX or more as indexes into the list returned here.
        /// </summary>
        List<ComplexCarrierTone> ITargetComposition.ComposeTargets(ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask)
        {
            return FixedTargetToneComposition.GenerateTargetTones(
                this,
                targetToneCoherence, targetProtectiveDecoherence,
                toneComposer, toneMask);
        }

        // From IRandomizer interface

        private Func<System.Random> randomizerGetter;

        /// <summary>
        /// Throws NullReferenceException if read before AssignRandomizer has supplied a getter.
        /// </summary>
        protected System.Random Randomizer => randomizerGetter.Invoke();

        void IRandomizer.AssignRandomizer(Func<System.Random> randomizerGetter)
        {
            this.randomizerGetter = randomizerGetter;
        }
    }
}
