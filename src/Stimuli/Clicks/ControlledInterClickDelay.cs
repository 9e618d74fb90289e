/*
 * Adaptively controlled gap between two clicks, configured in milliseconds through the
 * attribute-declared fields with their defaults and limits.
 */
namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("BaseValue", "Base InterClick Delay", 20.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence InterClick Delay", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("Min", "Minimum InterClick Delay", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("Max", "Maximum InterClick Delay", 100.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard InterClick Delay", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 100.0, "ms")]
    public class ControlledInterClickDelay : ControlledDoubleProperty, IInterClickDelay
    {
        /// <summary>
        /// Multiplying GetValue(target) by 0.001 converts milliseconds to seconds: a base of 20 ms
        /// becomes 0.020, which the sequential renderer adds after the first click's duration.
        /// </summary>
        double IInterClickDelay.GetDelay(bool target)
        {
            return 0.001 * GetValue(target);
        }
    }
}
