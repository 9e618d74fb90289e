/*
 * Returns a constant delay entered in milliseconds as seconds, so the default 20 gives 0.02.
 */
using BGC.UI.Layout;
using BGC.Localization;

namespace Stimuli.MultiBurst
{
    [DoubleFieldDisplay("Value", "Time Delay", 20, 0, 10000, "ms")]
    public class FixedTimeDelay : SimpleValueStore<double>, ITimeDelay
    {
        double ITimeDelay.GetTimeDelay()
        {
            return 0.001 * Value;
        }
    }
}
