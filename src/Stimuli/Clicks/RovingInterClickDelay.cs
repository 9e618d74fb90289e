/*
 * Inter-click gap drawn by the randomizing base from bounds, a central value and a radius entered
 * in milliseconds.
 */
namespace Stimuli.Clicks
{
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "InterClick Delay Lower Bound", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "InterClick Delay Upper Bound", 20.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "InterClick Delay Central Value", 10.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "InterClick Delay Roving Radius", 10.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "InterClick Delay Roving Radial Factor", 2.0, 1.0, 100000.0)]
    public class RovingInterClickDelay : RandomizingDoubleProperty, IInterClickDelay
    {
        /// <summary>
        /// The target flag is ignored, so every buffer shares the current DoubleValue converted by
        /// 0.001 into seconds; a central 10 ms becomes 0.010.
        /// </summary>
        double IInterClickDelay.GetDelay(bool target)
        {
            return 0.001 * DoubleValue;
        }
    }
}
