/*
 * Generates the discrete tone set for a multi-burst stimulus, spacing DiscreteToneCount
 * frequencies between LowerBound and UpperBound either evenly or geometrically. GetTone turns an
 * index into a frequency with a random phase taken from the randomizer. GetClosestToneIndex does
 * the inverse mapping, rounding and clamping the result to a valid index. AssignRandomizer must
 * run before GetTone, because the Randomizer property invokes the stored delegate.
 */
using System;
using System.Collections.Generic;
using BGC.Audio;
using BGC.Mathematics;
using UnityEngine;

namespace Stimuli.MultiBurst
{
	[PropertyChoiceTitle("", "Default", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay("ToneDistribution", "Tone Distribution", (int)ToneDistribution.Exponential, "GetToneDistributionChoices")]
	[IntFieldDisplay("DiscreteToneCount", "Discrete Tone Count", 200, 1, 100000, "tones")]
	[DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 180, 0, 20000, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 8000, 0, 20000, "Hz")]
	public class ToneComposition : StimulusPropertyGroup, IToneComposition, IRandomizer
	{
		private Func<System.Random> randomizerGetter;

		[DisplayInputField("ToneDistribution")]
		public ToneDistribution ToneDistribution { get; set; }

		[DisplayInputField("DiscreteToneCount")]
		public int DiscreteToneCount { get; set; }

		[DisplayInputField("LowerBound")]
		public double LowerBound { get; set; }

		[DisplayInputField("UpperBound")]
		public double UpperBound { get; set; }

		int IToneComposition.GetDiscreteToneCount()
		{
			return DiscreteToneCount;
		}

		double IToneComposition.GetFrequencyLowerBound()
		{
			return LowerBound;
		}

		double IToneComposition.GetFrequencyUpperBound()
		{
			return UpperBound;
		}

		ComplexCarrierTone IToneComposition.GetTone(int index)
		{
			double frequency;
			switch (ToneDistribution)
			{
				case ToneDistribution.Linear:
					// The Math.Max guard avoids dividing by zero when there is a single tone. With
					// 200 tones from 180 to 8000 Hz, index 99 gives about 4070 Hz.
					frequency = LowerBound + (index * (UpperBound - LowerBound)) / Math.Max(1, DiscreteToneCount - 1);
					break;
				case ToneDistribution.Exponential:
					// Neighbouring tones have equal frequency ratios. With the same settings,
					// index 0 gives 180 Hz and index 199 gives 8000 Hz.
					frequency = LowerBound * Math.Pow(UpperBound / LowerBound, (double)index / Math.Max(1, DiscreteToneCount - 1));
					break;
				default:
					Debug.LogError(string.Format("Unexpected ToneDistribution: {0}", ToneDistribution));
					// An unknown distribution is logged and produces a default tone.
					return default;
			}
			// Each tone has unit magnitude and a phase that is uniform over a full cycle, so every
			// tone has equal amplitude.
			return new ComplexCarrierTone(frequency, Complex64.FromPolarCoordinates(1, Math.PI * 2 * Randomizer.NextDouble()));
		}

		int IToneComposition.GetClosestToneIndex(double frequency)
		{
			switch (ToneDistribution)
			{
				case ToneDistribution.Linear:
					// Frequencies outside the bounds clamp to the end tones, so any frequency
					// above UpperBound returns DiscreteToneCount - 1.
					return GeneralMath.Clamp((int)Math.Round((DiscreteToneCount - 1) * (frequency - LowerBound) / (UpperBound - LowerBound)), 0, DiscreteToneCount - 1);
				case ToneDistribution.Exponential:
					return GeneralMath.Clamp((int)Math.Round((DiscreteToneCount - 1) * Math.Log(frequency / LowerBound) / Math.Log(UpperBound / LowerBound)), 0, DiscreteToneCount - 1);
				default:
					Debug.LogError(string.Format("Unexpected ToneDistribution: {0}", ToneDistribution));
					return 0;
			}
		}

		public static List<ValueNamePair> GetToneDistributionChoices()
		{
			return new List<ValueNamePair>()
			{
				new ValueNamePair((int)ToneDistribution.Linear, ToneDistribution.Linear.ToDisplayName()),
				new ValueNamePair((int)ToneDistribution.Exponential, ToneDistribution.Exponential.ToDisplayName()),
			};
		}

		protected System.Random Randomizer { get => randomizerGetter.Invoke(); }

		void IRandomizer.AssignRandomizer(Func<System.Random> randomizerGetter)
		{
			this.randomizerGetter = randomizerGetter;
		}
	}
}
