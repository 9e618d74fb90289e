/*
 * Fixed inter-click gap entered in milliseconds; GetDelay scales GetValue(target) by 0.001, so 10
 * ms becomes 0.010 seconds.
 */
namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("Value", "InterClick Delay", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard InterClick Delay", 0.0, 0.0, 10000.0, "ms")]
    public class FixedInterClickDelay : SimpleDoubleValueStore, IInterClickDelay
    {
        double IInterClickDelay.GetDelay(bool target)
        {
            return 0.001 * GetValue(target);
        }
    }
}
