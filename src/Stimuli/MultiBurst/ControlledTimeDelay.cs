/*
 * Adapts the double held by its ControlledSimpleDoubleProperty base into an ITimeDelay value in
 * seconds. The field attributes set that value up in milliseconds, from 0 to 10000.
 */
using BGC.Randomizers;
using BGC.Localization;
using Random = System.Random;
using BGC.UI.Layout;

namespace Stimuli.MultiBurst
{
    [DoubleFieldDisplay("BaseValue", "Base Time Delay", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Time Delay", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Time Delay", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Time Delay", 10000, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100, "ms")]
    public class ControlledTimeDelay : ControlledSimpleDoubleProperty, ITimeDelay
    {
        double ITimeDelay.GetTimeDelay()
        {
            // Scales milliseconds to seconds, so a value of 20 becomes 0.02.
            return 0.001 * GetValue();
        }
    }
}
