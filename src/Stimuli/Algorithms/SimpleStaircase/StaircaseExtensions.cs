/*
 * Gives each StaircaseParameter slot the label shown in the algorithm dropdowns.
 */
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Datafile;
using BGC.Extensions;
using BGC.IO;
using BGC.MonoBGC;
using BGC.Noise;
using BGC.Scripting;
using BGC.Task;
using BGC.Task.Feedback;
using BGC.Task.Omissions;
using BGC.Task.RuleLevelsMachine;
using BGC.Utility;
using UnityEngine;

namespace Stimuli.Algorithms.SimpleStaircase
{
    public static class StaircaseExtensions
    {
        public static string ToDisplayName(this StaircaseParameter staircaseParameter)
        {
            switch (staircaseParameter)
            {
                case StaircaseParameter.Unassigned:
                    return "Unassigned";

                case StaircaseParameter.StaircaseParameter:
                    return "Staircase Parameter";

                // Any value not listed above logs an error and returns an empty label instead of
                // throwing, so each new enum member needs its own case here.
                default:
                    Debug.LogError(string.Format("Unexpected StaircaseParameter: {0}", staircaseParameter));
                    return "";
            }
        }
    }

}
