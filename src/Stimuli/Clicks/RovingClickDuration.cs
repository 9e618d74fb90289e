using UnityEngine;

namespace Stimuli.Clicks
{
    /// <summary>
    /// A Click Duration property that is generated from a generating any value in a range of click durations defined by the roving radius (e.g. roving radius = 2, central value = 4 => click duration = value in {2 .. 6}).
    /// The generation of the value can be defined in different generation phases. 'Interval' is best used for isolated click train humanness classification test as each interval is individually randomized with respect to click duration.
    /// 'Trial' or 'Instance' is preferred for bar code humanness classification tasks where click duration roves from trial to trial or from 32-click instances to instances. 'Task' specifies a fixed value for the entire
    /// task.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Click Duration Lower Bound", 2, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Click Duration Upper Bound", 6, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Click Duration Central Value", 4, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Click Duration Roving Radius", 2, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Click Duration Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingClickDuration : RandomizingDoubleProperty, IClickDuration
    {
        double IClickDuration.GetDuration(bool target) => 0.001 * DoubleValue;
        double IClickDuration.GetMaxDuration() => 0.001 * UpperBound;
    }
}
