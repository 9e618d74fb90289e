/*
 * Target composer behind the "Target Chord" editor choice. The tone count comes from a fixed or
 * roving integer behaviour. Placing the tones in the mask is handed to
 * RandomTargetTonesComposition, which draws from the randomizer this class is given through
 * IRandomizer.
 */
using System;
using System.Collections.Generic;
using BGC.Audio;
using BGC.Mathematics;

namespace Stimuli.MultiBurst
{
	[PropertyChoiceTitle("Target Chord", "", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]

	[IntFieldDisplay("Value", "Target Tone Count", 8, 1, 10000, "tones")]

	[IntFieldDisplay("LowerBound", "Tone Count Lower Bound", 6, 1, 10000, "tones")]
	[IntFieldDisplay("UpperBound", "Tone Count Upper Bound", 10, 1, 10000, "tones")]
	[IntFieldDisplay("CentralValue", "Tone Count Central Value", 8, 1, 10000, "tones")]
	[IntFieldDisplay("RovingRadius", "Tone Count Roving Radius", 2, 0, 10000, "tones")]

	public class FlatChordTargetComposer : StimulusPropertyGroup, IRandomTargetTonesComposition, ITargetComposition, IRandomizer
	{
		/// <summary>
		/// A getter rather than a Random, so each read of Randomizer returns whatever the getter
		/// yields at that moment.
		/// </summary>
		private Func<Random> randomizerGetter;

		Random IRandomTargetTonesComposition.Randomizer { get => Randomizer; }

		[AppendSelection(typeof(FixedSimpleValueBehavior<int>), typeof(RovingIntValueBehavior))]
		public ISimpleValueBehavior<int> TargetCountBehavior { get; set; }

		/// <summary>
		/// The count is whatever the behaviour gives on this call, which is made once per
		/// composition.
		/// </summary>
		int IRandomTargetTonesComposition.GetTargetToneCount()
		{
			return TargetCountBehavior.GetValue();
		}

		List<ComplexCarrierTone> ITargetComposition.ComposeTargets(ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask)
		{
			return RandomTargetTonesComposition.GenerateTargetTones(this, targetToneCoherence, targetProtectiveDecoherence, toneMask);
		}

		/// <summary>
		/// Invoking a getter that AssignRandomizer never set throws, so that call must come before
		/// any composition.
		/// </summary>
		protected Random Randomizer { get => randomizerGetter.Invoke(); }

		void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter)
		{
			this.randomizerGetter = randomizerGetter;
		}
	}
}
