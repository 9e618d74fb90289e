/*
 * Fixed interaural delay entered in milliseconds; GetDelay scales GetValue(target) by 0.001, so 5
 * ms becomes 0.005 seconds.
 */
namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("Value", "ITD", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard ITD", 0.0, 0.0, 10000.0, "ms")]
    public class FixedInterAuralDelay : SimpleDoubleValueStore, IInterAuralDelay
    {
        double IInterAuralDelay.GetDelay(bool target)
        {
            return 0.001 * GetValue(target);
        }
    }
}
