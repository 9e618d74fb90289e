/*
 * Mirrors the modulation range sources for the FM modulation rate: controlled, fixed and roving
 * classes each expose a rate in Hz through IFrequencyModulationRate. The controlled and fixed
 * classes let the target flag choose the value through GetValue. The roving class returns its
 * current randomized value whatever the flag is. Display attributes attach labels, numbers and
 * units to the fields inherited from each base class.
 */
namespace Stimuli.FM
{
	[DoubleFieldDisplay("BaseValue", "Base Modulation Rate", 2, 0, 10000, "Hz")]
	[DoubleFieldDisplay("ConvergenceValue", "Convergence Modulation Rate", 0, 0, 10000, "Hz")]
	[DoubleFieldDisplay("Min", "Minimum Modulation Rate", 0, 0, 10000, "Hz")]
	[DoubleFieldDisplay("Max", "Maximum Modulation Rate", 10000, 0, 10000, "Hz")]
	[DoubleFieldDisplay("StandardValue", "Standard Modulation Rate", 0, 0, 10000, "Hz")]
	[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
	[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
	[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100, "Hz")]
	public class ControlledFrequencyModulationRate : ControlledDoubleProperty, IFrequencyModulationRate
	{
		double IFrequencyModulationRate.GetFrequencyModulationRate(bool target)
		{
			return GetValue(target);
		}
	}

	[DoubleFieldDisplay("Value", "Modulation Rate", 2, 0, 10000, "Hz")]
	[DoubleFieldDisplay("StandardValue", "Standard Modulation Rate", 2, 0, 10000, "Hz")]
	public class FixedFrequencyModulationRate : SimpleDoubleValueStore, IFrequencyModulationRate
	{
		/// <summary>
		/// The rate is returned in Hz without scaling, unlike the gap sources, which convert
		/// milliseconds to seconds.
		/// </summary>
		double IFrequencyModulationRate.GetFrequencyModulationRate(bool target)
		{
			return GetValue(target);
		}
	}

	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]

	[DoubleFieldDisplay("LowerBound", "Modulation Rate Lower Bound", 1, 0, 10000, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Modulation Rate Upper Bound", 4, 0, 10000, "Hz")]
	[DoubleFieldDisplay("CentralValue", "Modulation Rate Central Value", 2, 0, 10000, "Hz")]
	[DoubleFieldDisplay("RovingRadius", "Modulation Rate Roving Radius", 1, 0, 10000, "Hz")]
	[DoubleFieldDisplay("RovingRadialFactor", "Modulation Rate Roving Radial Factor", 2, 1, 100000, "")]
	public class RovingFrequencyModulationRate : RandomizingDoubleProperty, IFrequencyModulationRate
	{
		/// <summary>
		/// Ignores the target flag, so target and reference share one draw until DoubleValue
		/// changes.
		/// </summary>
		double IFrequencyModulationRate.GetFrequencyModulationRate(bool target)
		{
			return DoubleValue;
		}
	}
}
