/*
 * Turns a bandwidth setting into a (low, high) frequency range around a center frequency.
 * Exponential types treat the value as octaves and put the center at the geometric middle. Linear
 * types treat it as Hz and put the center at the arithmetic middle. Each comes in fixed, roving
 * and controlled forms, which differ only in where the value comes from: a stored value, a
 * randomized value or an adaptively controlled value.
 */
using System;
using BGC.Scripting;
using BGC.UI;

namespace Stimuli.Synthesized
{
    [PropertyChoiceTitle("Fixed (Exponential)")]
    [DoubleFieldDisplay("Value", "Bandwidth", 2, 0, 1000, "octaves")]
    public class FixedExponentialBandwidth : SimpleValueStore<double>, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // Half the octave span goes on each side. Value 2 gives r = 2, so a 1000 Hz center
            // yields (500, 2000), which is two octaves wide.
            var r = Math.Pow(2, Value/2d);
            return (centerFreq/r, centerFreq*r);
        }
    }

    [PropertyChoiceTitle("Fixed (Linear)")]
    [DoubleFieldDisplay("Value", "Bandwidth", 200, 0, 10000, "Hz")]
    public class FixedLinearBandwidth : SimpleValueStore<double>, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // Value 200 around a 1000 Hz center yields (900, 1100).
            double r = Value / 2d;
            return (centerFreq - r, centerFreq + r);
        }
    }

    [PropertyChoiceTitle("Roving (Exponential)")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Bandwidth Lower Bound", 0.5, 0, 20000, "octaves")]
    [DoubleFieldDisplay("UpperBound", "Bandwidth Upper Bound", 4, 0, 20000, "octaves")]
    [DoubleFieldDisplay("CentralValue", "Bandwidth Central Value", 1, 0, 20000, "octaves")]
    [DoubleFieldDisplay("RovingRadius", "Bandwidth Roving Radius", 0.5, 0, 20000, "octaves")]
    [DoubleFieldDisplay("RovingRadialFactor", "Bandwidth Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingExponentialBandwidth : RandomizingDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // Same octave formula as the fixed form, applied to the current roving value; a value
            // of 1 gives r of about 1.414.
            var r = Math.Pow(2, DoubleValue / 2d);
            return (centerFreq/r, centerFreq*r);
        }
    }

    [PropertyChoiceTitle("Roving (Linear)")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Bandwidth Lower Bound", 100, 0, 20000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Bandwidth Upper Bound", 400, 0, 20000, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Bandwidth Central Value", 200, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Bandwidth Roving Radius", 100, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Bandwidth Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingLinearBandwidth : RandomizingDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // The roving width in Hz is split evenly on both sides of the center.
            var r = DoubleValue / 2d;
            return (centerFreq-r, centerFreq+r);
        }
    }

    [PropertyChoiceTitle("Controlled (Exponential)")]
    [DoubleFieldDisplay("BaseValue", "Base Bandwidth", 2, 0, 1000, "octaves")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Bandwidth", 0, 0, 1000, "octaves")]
    [DoubleFieldDisplay("Min", "Minimum Bandwidth", 0.01, 0, 1000, "octaves")]
    [DoubleFieldDisplay("Max", "Maximum Bandwidth", 10, 0, 1000, "octaves")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 1000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 13, 1, 1000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 10, 0, 20000, "octaves")]
    public class ControlledExponentialBandwidth : ControlledSimpleDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // Uses the controlled value from GetValue. A value of 0 gives r = 1, which collapses
            // the range onto the center itself.
            var r = Math.Pow(2, GetValue() / 2d);
            return (centerFreq / r, centerFreq * r);
        }
    }


    /// <summary>
    /// Linear counterpart of ControlledExponentialBandwidth, driven by the same controlled base
    /// class.
    /// </summary>
    [PropertyChoiceTitle("Adaptive (Linear)")]
    [DoubleFieldDisplay("BaseValue", "Base Bandwidth", 200, 0, 20000, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Bandwidth", 0, 0, 20000, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Bandwidth", 200, 0, 20000, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Bandwidth", 1000, 0, 20000, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 1000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 13, 1, 1000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 10, 0, 20000, "Hz")]
    public class ControlledLinearBandwidth : ControlledSimpleDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // A controlled width of 400 Hz around a 1000 Hz center gives (800, 1200).
            var r = GetValue() / 2d;
            return (centerFreq-r, centerFreq+r);
        }
    }
}
