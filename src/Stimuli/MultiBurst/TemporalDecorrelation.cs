/*
 * Provides property groups that feed multi-burst settings: a fixed set of target-protective
 * decoherence values, and fixed or roving counts of target temporal coherence in chords. Each
 * group exposes its values only through explicit interface methods, so callers go through
 * ITargetProtectiveDecoherence or ITargetToneCoherence.
 */
using System.Collections.Generic;

namespace Stimuli.MultiBurst
{
	[PropertyChoiceTitle("", "Fixed", ChoiceRenderingModifier.Normal)]
	[EnumDropdownDisplay("DecoherencePattern", "Decoherence Pattern", (int)DecoherencePattern.Rectangular, "GetDecoherencePatternChoices")]
	[IntFieldDisplay("TemporalDecoherence", "Temporal Decoherence", 8, 0, 10000, "chords")]
	[IntFieldDisplay("SpectralDecoherence", "Spectral Decoherence", 3, 0, 10000, "tones")]
	public class FixedTargetProtectiveDecoherence : StimulusPropertyGroup, ITargetProtectiveDecoherence
	{
		[DisplayInputField("DecoherencePattern")]
		public DecoherencePattern DecoherencePattern { get; set; }

		[DisplayInputField("TemporalDecoherence")]
		public int TemporalDecoherence { get; set; }

		[DisplayInputField("SpectralDecoherence")]
		public int SpectralDecoherence { get; set; }

		/// <summary>
		/// Builds a new list on each call with the two offered patterns, pairing each enum's
		/// integer value with its display name.
		/// </summary>
		public static List<ValueNamePair> GetDecoherencePatternChoices()
		{
			return new List<ValueNamePair>()
			{
				new ValueNamePair((int)DecoherencePattern.Rectangular, DecoherencePattern.Rectangular.ToDisplayName()),
				new ValueNamePair((int)DecoherencePattern.Diminishing, DecoherencePattern.Diminishing.ToDisplayName()),
			};
		}

		DecoherencePattern ITargetProtectiveDecoherence.GetDecoherencePattern()
		{
			return DecoherencePattern;
		}

		int ITargetProtectiveDecoherence.GetTemporalDecoherence()
		{
			return TemporalDecoherence;
		}

		int ITargetProtectiveDecoherence.GetSpectralDecoherence()
		{
			return SpectralDecoherence;
		}
	}



	[IntFieldDisplay("Value", "Temporal Coherence", 10, 1, 10000, "chords")]
	public class FixedTargetToneCoherence : SimpleValueStore<int>, ITargetToneCoherence
	{
		int ITargetToneCoherence.GetTargetTemporalCoherence()
		{
			// Returns the single stored chord count, with no distinction between target and
			// non-target.
			return Value;
		}
	}

	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq0123")]

	[IntFieldDisplay("LowerBound", "Temporal Coherence Lower Bound", 8, 1, 10000, "chords")]
	[IntFieldDisplay("UpperBound", "Temporal Coherence Upper Bound", 12, 1, 10000, "chords")]
	[IntFieldDisplay("CentralValue", "Temporal Coherence Central Value", 10, 1, 10000, "chords")]
	[IntFieldDisplay("RovingRadius", "Temporal Coherence Roving Radius", 2, 0, 10000, "chords")]

	public class RovingTargetToneCoherence : RandomizingIntProperty, ITargetToneCoherence
	{
		int ITargetToneCoherence.GetTargetTemporalCoherence()
		{
			// Returns the current randomized count, which is the same for every caller until
			// IntValue changes.
			return IntValue;
		}
	}
}
