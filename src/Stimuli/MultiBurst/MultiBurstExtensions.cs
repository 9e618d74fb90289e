/*
 * Maps three MultiBurst enums to the labels shown in their dropdowns; the choice lists in
 * FixedMaskerProtectiveDecoherence and MaskerProperties call these methods. Any value without a
 * case is logged as an error to the Unity console and gets an empty label rather than an
 * exception.
 */
using UnityEngine;

namespace Stimuli.MultiBurst
{
    public static class MultiBurstExtensions
    {
        public static string ToDisplayName(this DecoherencePattern pattern)
        {
            switch (pattern)
            {
                case DecoherencePattern.Rectangular:
                    return "Rectangular";
                case DecoherencePattern.Diminishing:
                    return "Diminishing";
                default:
                    // Reached only for values outside the two handled patterns, such as an integer
                    // cast to the enum.
                    Debug.LogError($"Unexpected DecoherencePattern: {pattern}");
                    return "";
            }
        }

        public static string ToDisplayName(this ToneDistribution distribution)
        {
            switch (distribution)
            {
                case ToneDistribution.Linear:
                    return "Linear";
                case ToneDistribution.Exponential:
                    return "Exponential";
                default:
                    // Same fallback as above: log the value and return an empty label.
                    Debug.LogError($"Unexpected ToneDistribution: {distribution}");
                    return "";
            }
        }

        public static string ToDisplayName(this IntervalMirroring intervalMirroring)
        {
            switch (intervalMirroring)
            {
                case IntervalMirroring.None:
                    return "None";
                case IntervalMirroring.TargetExclusion:
                    return "Target Exclusion";
                case IntervalMirroring.MaskerSelection:
                    return "Masker Selection";
                default:
                    Debug.LogError($"Unexpected IntervalMirroring: {intervalMirroring}");
                    return "";
            }
        }
    }
}
