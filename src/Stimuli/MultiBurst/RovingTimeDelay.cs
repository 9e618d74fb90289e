/*
 * Supplies a time delay from the DoubleValue of its RandomizingDoubleProperty base and returns it
 * in seconds. That value is configured in milliseconds by the bound, central value, radius, radial
 * factor and generation frequency fields.
 */
using BGC.Localization;
using BGC.UI.Layout;

namespace Stimuli.MultiBurst
{
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationFrequency.Generate_Once_Before_Block, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Time Delay Lower Bound", 15, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Time Delay Upper Bound", 25, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Time Delay Central Value", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Time Delay Roving Radius", 5, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Time Delay Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingTimeDelay : RandomizingDoubleProperty, ITimeDelay
    {
        double ITimeDelay.GetTimeDelay()
        {
            // The default central value of 20 ms becomes 0.02.
            return 0.001 * DoubleValue;
        }
    }
}
