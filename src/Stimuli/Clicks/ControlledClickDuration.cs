using UnityEngine;
using Stimuli;

namespace Stimuli.Clicks
{
    /// <summary>
    /// A Click Duration property that can be controlled by an adaptive algorithm. It specifies a separate click duration value for target and masker.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Click Duration", 4, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Click Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Click Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Click Duration", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Click Duration", 4, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100, "ms")]
    public class ControlledClickDuration : ControlledDoubleProperty, IClickDuration
    {
        double IClickDuration.GetDuration(bool target) => 0.001 * GetValue(target);
        double IClickDuration.GetMaxDuration() => 0.001 * System.Math.Max(GetValue(true), GetValue(false));
    }
}
