/*
 * Defines the gap-in-noise stimulus and the interchangeable sources of its gap duration and gap
 * position. The stimulus holds four replaceable parts: stimulus duration, gap duration, gap
 * position and carrier. GapDetectionRenderer reads these parts when ConstructSound hands it this
 * object. Every gap source here stores milliseconds and multiplies by 0.001, so callers receive
 * seconds. GetMaxDuration returns the larger of the target and non-target values for controlled
 * and fixed sources, and the upper bound for the roving source.
 */
using System;

namespace Stimuli.GapDetection
{
	[PropertyChoiceTitle("Gap In Noise Detection", "GapInNoise", ChoiceRenderingModifier.Normal)]
	public class GapDetectionStimulus : StimulusBase
	{
		/// <summary>
		/// Whichever implementation fills this property supplies the length that the renderer turns
		/// into a sample count.
		/// </summary>
		[AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
		public ISimulusDuration StimulusDuration { get; set; }

		[AppendSelection(typeof(FixedGapDuration), typeof(RovingGapDuration), typeof(ControlledGapDuration))]
		public IGapDuration GapDuration { get; set; }

		/// <summary>
		/// The position is an offset from the stimulus midpoint, not from its start, because the
		/// renderer adds it to half the sample count.
		/// </summary>
		[AppendSelection(typeof(FixedGapPosition), typeof(RovingGapPosition))]
		public IGapPosition GapPosition { get; set; }

		[AppendSelection(typeof(NoiseCarrierComposition), typeof(FixedSingleToneCarrierComposition), typeof(RovingSingleToneCarrierComposition), typeof(FixedHarmonicComplexCarrierComposition), typeof(RovingHarmonicComplexCarrierComposition))]
		public ICarrierComposition CarrierComposition { get; set; }

		/// <summary>
		/// Each call creates a new renderer bound to this stimulus.
		/// </summary>
		public override SoundBase ConstructSound()
		{
			return new GapDetectionRenderer(this);
		}
	}


	[DoubleFieldDisplay("BaseValue", "Base Gap Duration", 4, 0, 10000, "ms")]
	[DoubleFieldDisplay("ConvergenceValue", "Convergence Gap Duration", 0, 0, 10000, "ms")]
	[DoubleFieldDisplay("Min", "Minimum Gap Duration", 0, 0, 10000, "ms")]
	[DoubleFieldDisplay("Max", "Maximum Gap Duration", 20, 0, 10000, "ms")]
	[DoubleFieldDisplay("StandardValue", "Standard Gap Duration", 4, 0, 10000, "ms")]
	[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
	[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
	[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100, "ms")]
	public class ControlledGapDuration : ControlledDoubleProperty, IGapDuration
	{
		double IGapDuration.GetDuration(bool target)
		{
			// The value is stored in milliseconds, so 4 ms becomes 0.004 s.
			return 0.001 * GetValue(target);
		}

		/// <summary>
		/// Covers both presentations: a target value of 6 ms and a non-target value of 4 ms give
		/// 0.006 s.
		/// </summary>
		double IGapDuration.GetMaxDuration()
		{
			return 0.001 * Math.Max(GetValue(true), GetValue(false));
		}
	}


	[DoubleFieldDisplay("Value", "Gap Duration", 4, 0, 10000, "ms")]
	[DoubleFieldDisplay("StandardValue", "Standard Gap Duration", 4, 0, 10000, "ms")]
	public class FixedGapDuration : SimpleDoubleValueStore, IGapDuration
	{
		double IGapDuration.GetDuration(bool target)
		{
			return 0.001 * GetValue(target);
		}

		double IGapDuration.GetMaxDuration()
		{
			return 0.001 * Math.Max(GetValue(true), GetValue(false));
		}
	}

	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]

	[DoubleFieldDisplay("LowerBound", "Gap Duration Lower Bound", 2, 0, 10000, "ms")]
	[DoubleFieldDisplay("UpperBound", "Gap Duration Upper Bound", 6, 0, 10000, "ms")]
	[DoubleFieldDisplay("CentralValue", "Gap Duration Central Value", 4, 0, 10000, "ms")]
	[DoubleFieldDisplay("RovingRadius", "Gap Duration Roving Radius", 2, 0, 10000, "ms")]
	[DoubleFieldDisplay("RovingRadialFactor", "Gap Duration Roving Radial Factor", 2, 1, 100000, "")]
	public class RovingGapDuration : RandomizingDoubleProperty, IGapDuration
	{
		double IGapDuration.GetDuration(bool target)
		{
			// Target and reference get the same value, scaled from milliseconds to seconds.
			return 0.001 * DoubleValue;
		}

		/// <summary>
		/// Uses UpperBound rather than the current draw, so an upper bound of 6 ms gives 0.006 s.
		/// </summary>
		double IGapDuration.GetMaxDuration()
		{
			return 0.001 * UpperBound;
		}
	}

	[DoubleFieldDisplay("Value", "Gap Offset", 4, 0, 10000, "ms")]
	[DoubleFieldDisplay("StandardValue", "Standard Gap Offset", 4, 0, 10000, "ms")]
	public class FixedGapPosition : SimpleDoubleValueStore, IGapPosition
	{
		double IGapPosition.GetOffset(bool target)
		{
			return 0.001 * GetValue(target);
		}
	}

	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]

	[DoubleFieldDisplay("LowerBound", "Gap Offset Lower Bound", -200, -10000, 10000, "ms")]
	[DoubleFieldDisplay("UpperBound", "Gap Offset Upper Bound", 200, -10000, 10000, "ms")]
	[DoubleFieldDisplay("CentralValue", "Gap Offset Central Value", 0, 0, 10000, "ms")]
	[DoubleFieldDisplay("RovingRadius", "Gap Offset Roving Radius", 200, 0, 10000, "ms")]
	[DoubleFieldDisplay("RovingRadialFactor", "Gap Duration Roving Radial Factor", 2, 1, 100000, "")]
	public class RovingGapPosition : RandomizingDoubleProperty, IGapPosition
	{
		/// <summary>
		/// Returns seconds, so a draw of -200 ms moves the gap centre 0.2 s before the stimulus
		/// midpoint.
		/// </summary>
		double IGapPosition.GetOffset(bool target)
		{
			return 0.001 * DoubleValue;
		}
	}
}
