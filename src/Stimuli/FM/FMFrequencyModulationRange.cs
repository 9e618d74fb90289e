/*
 * Provides three interchangeable sources of an FM modulation range in Hz, each answering
 * IFrequencyModulationRange from the value handling of its base class. The controlled and fixed
 * versions pass the target flag to GetValue, so target and non-target presentations can get
 * different values. The roving version returns its current random draw. The display attributes
 * bind labels, numbers and units to the named fields of each base class.
 */
using System;

namespace Stimuli.FM
{
	[DoubleFieldDisplay("BaseValue", "Base Modulation Range", 20, 0, 10000, "Hz")]
	[DoubleFieldDisplay("ConvergenceValue", "Convergence Modulation Range", 0, 0, 10000, "Hz")]
	[DoubleFieldDisplay("Min", "Minimum Modulation Range", 0, 0, 10000, "Hz")]
	[DoubleFieldDisplay("Max", "Maximum Modulation Range", 10000, 0, 10000, "Hz")]
	[DoubleFieldDisplay("StandardValue", "Standard Modulation Range", 0, 0, 10000, "Hz")]
	[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
	[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
	[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100, "Hz")]
	public class ControlledFrequencyModulationRange : ControlledDoubleProperty, IFrequencyModulationRange
	{
		/// <summary>
		/// The implementation is explicit, so callers reach the range only through the interface,
		/// and the target flag picks which value GetValue reports.
		/// </summary>
		double IFrequencyModulationRange.GetFrequencyModulationRange(bool target)
		{
			return GetValue(target);
		}
	}

	[DoubleFieldDisplay("Value", "Modulation Range", 20, 0, 10000, "Hz")]
	[DoubleFieldDisplay("StandardValue", "Standard Modulation Range", 20, 0, 10000, "Hz")]
	public class FixedFrequencyModulationRange : SimpleDoubleValueStore, IFrequencyModulationRange
	{
		double IFrequencyModulationRange.GetFrequencyModulationRange(bool target)
		{
			return GetValue(target);
		}
	}

	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]

	[DoubleFieldDisplay("LowerBound", "Modulation Range Lower Bound", 10, 0, 10000, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Modulation Range Upper Bound", 40, 0, 10000, "Hz")]
	[DoubleFieldDisplay("CentralValue", "Modulation Range Central Value", 20, 0, 10000, "Hz")]
	[DoubleFieldDisplay("RovingRadius", "Modulation Range Roving Radius", 10, 0, 10000, "Hz")]
	[DoubleFieldDisplay("RovingRadialFactor", "Modulation Range Roving Radial Factor", 2, 1, 100000, "")]
	public class RovingFrequencyModulationRange : RandomizingDoubleProperty, IFrequencyModulationRange
	{
		/// <summary>
		/// The target flag is ignored, so both presentations receive whatever DoubleValue currently
		/// holds.
		/// </summary>
		double IFrequencyModulationRange.GetFrequencyModulationRange(bool target)
		{
			return DoubleValue;
		}
	}
}
