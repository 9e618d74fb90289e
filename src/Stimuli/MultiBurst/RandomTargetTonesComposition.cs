/*
 * Picks target tones at random positions of the tone mask. Spans and start offsets are drawn as in
 * FixedTargetToneComposition. The time positions are then walked in order, and each tone starting
 * at a position asks SelectRandomTone for a tone index there; if one is found, the tone is marked
 * as a render target. The choices live only in the mask, and the returned list is always empty.
 */
using System;
using System.Collections.Generic;
using BGC.Audio;
using BGC.Mathematics;

namespace Stimuli.MultiBurst
{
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
				// -1 means not yet placed, and it also stays when no tone could be selected.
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

			// Walking time first means tones that start earlier are marked before later ones pick.
			// With a longest span of 0 this loop never runs and nothing is placed.
			for (int i = baseTemporalOffset; i < baseTemporalOffset + maxTemporalCoherence; i++)
			{
				for (int j = 0; j < toneCount; j++)
				{
					if (i == temporalOffset[j] && toneIndex[j] == -1)
					{
						toneIndex[j] = MultiBurstRenderer.SelectRandomTone(composer.Randomizer, toneMask, i, 0, -1);
						if(toneIndex[j] != -1)
						{
							MultiBurstRenderer.MarkTone(toneMask, temporalOffset[j], toneIndex[j], temporalCoherence[j], targetProtectiveDecoherence.GetDecoherencePattern(), targetProtectiveDecoherence.GetTemporalDecoherence(), targetProtectiveDecoherence.GetSpectralDecoherence(), MultiBurstRenderer.TONE_RENDER_TARGET, 0, -1);
						}
					}
				}
			}

			return new List<ComplexCarrierTone>();
		}
	}
}
