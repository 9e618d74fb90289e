/*
 * Supplies three stop rules for a staircase run, each answering IsDone from the trial and reversal
 * counts or from the clock. The count rules compare against their stored Value on every call; the
 * duration rule sets its deadline when the Task phase starts.
 */
using BGC.App;
using BGC.Extensions;
using BGC.Task;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

namespace Stimuli.Algorithms.SimpleStaircase
{
    [PropertyChoiceTitle("Total Reversal Count", "", ChoiceRenderingModifier.Normal)]
    [IntFieldDisplay(nameof(Value), "Reversal Count", 12, 1, 10000, "reversals")]
    public class ReversalCountTermination : SimpleValueStore<int>, ITerminationRule
    {
        bool ITerminationRule.IsDone(int trials, int reversals)
        {
            // Done once reversals reach the limit; with the default of 12, a count of 12 returns
            // true.
            return reversals >= Value;
        }
    }

    [PropertyChoiceTitle("Trial Count", "", ChoiceRenderingModifier.Normal)]
    [IntFieldDisplay(nameof(Value), "Trial Count", 40, 1, 10000, "trials")]
    public class TrialCountTermination : SimpleValueStore<int>, ITerminationRule
    {
        bool ITerminationRule.IsDone(int trials, int reversals)
        {
            return trials >= Value;
        }
    }

    [PropertyChoiceTitle("Test Duration", "", ChoiceRenderingModifier.Normal)]
    [DoubleFieldDisplay(nameof(Value), "Duration", 5.0, 0.0, 10000.0, "minutes")]
    public class TestDurationTermination : SimpleValueStore<double>, ITerminationRule
    {
        private double endTime;

        bool ITerminationRule.IsDone(int trials, int reversals)
        {
            // Ignores both counts and compares Unity's seconds-since-start clock with endTime.
            return (Time.time >= endTime);
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Orientation:
                case GenerationPhase.Transition:
                case GenerationPhase.Instruction:
                    break;

                case GenerationPhase.Task:
                    // Value is in minutes, so 60 * Value gives seconds; for example, 5.0 minutes
                    // starting at Time.time 120 gives an endTime of 420.
                    endTime = Time.time + 60 * Value;
                    break;

                default:
                    Debug.LogError(string.Format("Unsupported GenerationPhase: {0}", phase));
                    break;
            }
        }
    }
}
