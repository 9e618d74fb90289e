using UnityEngine;
using System;

namespace Stimuli.Clicks
{
    /// <summary>
    /// A Click Duration property that returns the fixed value of the standard click duration. It doesn't vary over trials or experiments.
    /// </summary>
    [DoubleFieldDisplay("Value", "Click Duration", 4, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Click Duration", 4, 0, 10000, "ms")]
    public class FixedClickDuration : SimpleDoubleValueStore, IClickDuration
    {
        double IClickDuration.GetDuration(bool target) => 0.001 * GetValue(target);
        double IClickDuration.GetMaxDuration() => 0.001 * Math.Max(GetValue(true), GetValue(false));
    }
}
