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
		private Func<Random> randomizerGetter;

		Random IRandomTargetTonesComposition.Randomizer { get => Randomizer; }

		[AppendSelection(typeof(FixedSimpleValueBehavior<int>), typeof(RovingIntValueBehavior))]
		public ISimpleValueBehavior<int> TargetCountBehavior { get; set; }

		int IRandomTargetTonesComposition.GetTargetToneCount()
		{
			return TargetCountBehavior.GetValue();
		}

		List<ComplexCarrierTone> ITargetComposition.ComposeTargets(ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask)
		{
			return RandomTargetTonesComposition.GenerateTargetTones(this, targetToneCoherence, targetProtectiveDecoherence, toneMask);
		}

		protected Random Randomizer { get => randomizerGetter.Invoke(); }

		void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter)
		{
			this.randomizerGetter = randomizerGetter;
		}
	}



	public static class FixedTargetToneComposition
	{
		public static List<ComplexCarrierTone> GenerateTargetTones(this IFixedTargetToneComposition targetComposer, ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask)
		{
			var toneList = new List<ComplexCarrierTone>();

			var toneCount = targetComposer.GetTargetToneCount();

			var maxTemporalCoherence = 0;

			var toneIndex = new int[toneCount];
			var temporalCoherence = new int[toneCount];
			var temporalOffset = new int[toneCount];

			var frequencies = new double[toneCount];

			for (int i = 0; i < toneCount; i++)
			{
				temporalCoherence[i] = Math.Min(targetToneCoherence.GetTargetTemporalCoherence(), toneMask.GetLength(0));
				if (temporalCoherence[i] > maxTemporalCoherence)
				{
					maxTemporalCoherence = temporalCoherence[i];
				}
				frequencies[i] = targetComposer.GetTargetFrequency(i);
				toneIndex[i] = toneComposer.GetClosestToneIndex(frequencies[i]);
			}

			var baseTemporalOffset = targetComposer.Randomizer.Next(0, toneMask.GetLength(0) - maxTemporalCoherence + 1);

			for (int i = 0; i < toneCount; i++)
			{
				temporalOffset[i] = baseTemporalOffset;
				if (temporalCoherence[i] < maxTemporalCoherence)
				{
					temporalOffset[i] += targetComposer.Randomizer.Next(0, maxTemporalCoherence - temporalCoherence[i] + 1);
				}
			}

			for (int i = 0; i < toneCount; i++)
			{
				MultiBurstRenderer.MarkTone(toneMask, temporalOffset[i], toneIndex[i], temporalCoherence[i], targetProtectiveDecoherence.GetDecoherencePattern(), targetProtectiveDecoherence.GetTemporalDecoherence(), targetProtectiveDecoherence.GetSpectralDecoherence(), 4 + i, 0, -1);
				toneList.Add(new ComplexCarrierTone(frequencies[i], Complex64.FromPolarCoordinates(1, Math.PI * 2 * targetComposer.Randomizer.NextDouble())));
			}

			return toneList;
		}
	}

	public static class RandomTargetTonesComposition
	{
		public static List<ComplexCarrierTone> GenerateTargetTones(this IRandomTargetTonesComposition composer, ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, int[,] toneMask)
		{
			var toneCount = composer.GetTargetToneCount();

			var maxTemporalCoherence = 0;

			var toneIndex = new int[toneCount];
			var temporalCoherence = new int[toneCount];
			var temporalOffset = new int[toneCount];

			for (int i = 0; i < toneCount; i++)
			{
				temporalCoherence[i] = Math.Min(targetToneCoherence.GetTargetTemporalCoherence(), toneMask.GetLength(0));
				if (temporalCoherence[i] > maxTemporalCoherence)
				{
					maxTemporalCoherence = temporalCoherence[i];
				}
				toneIndex[i] = -1;
			}

			var baseTemporalOffset = composer.Randomizer.Next(0, toneMask.GetLength(0) - maxTemporalCoherence + 1);

			for (int i = 0; i < toneCount; i++)
			{
				temporalOffset[i] = baseTemporalOffset;
				if (temporalCoherence[i] < maxTemporalCoherence)
				{
					temporalOffset[i] += composer.Randomizer.Next(0, maxTemporalCoherence - temporalCoherence[i] + 1);
				}
			}

			for (int i = baseTemporalOffset; i < baseTemporalOffset + maxTemporalCoherence; i++)
			{
				for (int j = 0; j < toneCount; j++)
				{
					if (i == temporalOffset[j] && toneIndex[j] == -1)
					{
						toneIndex[j] = MultiBurstRenderer.SelectRandomTone(composer.Randomizer, toneMask, i, 0, -1);
						if(toneIndex[j] != -1)
						{
							MultiBurstRenderer.MarkTone(toneMask, temporalOffset[j], toneIndex[j], temporalCoherence[j], targetProtectiveDecoherence.GetDecoherencePattern(), targetProtectiveDecoherence.GetTemporalDecoherence(), targetProtectiveDecoherence.GetSpectralDecoherence(), 1, 0, -1);
						}
					}
				}
			}

			return new List<ComplexCarrierTone>();
		}
	}
}
