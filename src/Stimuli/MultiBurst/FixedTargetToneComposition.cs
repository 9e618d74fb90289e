/*
 * Places a fixed set of target tones in the tone mask. Each tone's frequency comes from the
 * composer and is snapped to the nearest tone index by the tone composer. Every tone starts near
 * one shared random offset. Each tone is marked in the mask and returned as a carrier.
 */
using System;
using System.Collections.Generic;
using BGC.Audio;
using BGC.Mathematics;

namespace Stimuli.MultiBurst
{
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
				// Coherence is requested once per tone and capped at the mask's first dimension,
				// so no span is longer than the mask.
				temporalCoherence[i] = Math.Min(targetToneCoherence.GetTargetTemporalCoherence(), toneMask.GetLength(0));
				if (temporalCoherence[i] > maxTemporalCoherence)
				{
					maxTemporalCoherence = temporalCoherence[i];
				}
				frequencies[i] = targetComposer.GetTargetFrequency(i);
				toneIndex[i] = toneComposer.GetClosestToneIndex(frequencies[i]);
			}

			// Next excludes its upper bound. A mask length of 10 and a longest span of 4 give a
			// base of 0 to 6, so the longest span ends by 10.
			var baseTemporalOffset = targetComposer.Randomizer.Next(0, toneMask.GetLength(0) - maxTemporalCoherence + 1);

			for (int i = 0; i < toneCount; i++)
			{
				temporalOffset[i] = baseTemporalOffset;
				if (temporalCoherence[i] < maxTemporalCoherence)
				{
					// A shorter tone slides by 0 up to the difference, so it stays inside the
					// longest tone's window: a span of 2 against 4 shifts by 0, 1 or 2.
					temporalOffset[i] += targetComposer.Randomizer.Next(0, maxTemporalCoherence - temporalCoherence[i] + 1);
				}
			}

			for (int i = 0; i < toneCount; i++)
			{
				MultiBurstRenderer.MarkTone(toneMask, temporalOffset[i], toneIndex[i], temporalCoherence[i], targetProtectiveDecoherence.GetDecoherencePattern(), targetProtectiveDecoherence.GetTemporalDecoherence(), targetProtectiveDecoherence.GetSpectralDecoherence(), MultiBurstRenderer.TONE_INDEX + i, 0, -1);
				// The carrier has magnitude 1 and a phase drawn uniformly over a full turn. The
				// marks use TONE_INDEX + i, a distinct value for each tone.
				toneList.Add(new ComplexCarrierTone(frequencies[i], Complex64.FromPolarCoordinates(1, Math.PI * 2 * targetComposer.Randomizer.NextDouble())));
			}

			return toneList;
		}
	}
}
