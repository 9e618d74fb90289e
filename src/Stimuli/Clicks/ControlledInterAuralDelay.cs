/*
 * Adaptively controlled interaural delay whose fields are entered in milliseconds, with the
 * attributes supplying each field's label, default and allowed range.
 */
namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("BaseValue", "Base ITD", 20.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence ITD", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("Min", "Minimum ITD", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("Max", "Maximum ITD", 100.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard ITD", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 100.0, "ms")]
    public class ControlledInterAuralDelay : ControlledDoubleProperty, IInterAuralDelay
    {
        /// <summary>
        /// GetValue(target) is scaled by 0.001 into seconds, so the default base of 20 ms yields
        /// 0.020.
        /// </summary>
        double IInterAuralDelay.GetDelay(bool target)
        {
            return 0.001 * GetValue(target);
        }
    }
}
