/*
 * Interaural delay drawn by the randomizing base from millisecond bounds, a central value and a
 * roving radius declared in the attributes.
 */
namespace Stimuli.Clicks
{
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "ITD Lower Bound", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "ITD Upper Bound", 20.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "ITD Central Value", 10.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "ITD Roving Radius", 10.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "ITD Roving Radial Factor", 2.0, 1.0, 100000.0)]
    public class RovingInterAuralDelay : RandomizingDoubleProperty, IInterAuralDelay
    {
        /// <summary>
        /// The target flag is not consulted, so target and non-target buffers both get the current
        /// DoubleValue, converted by 0.001 into seconds.
        /// </summary>
        double IInterAuralDelay.GetDelay(bool target)
        {
            return 0.001 * DoubleValue;
        }
    }
}
