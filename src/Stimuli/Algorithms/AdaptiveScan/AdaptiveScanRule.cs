/*
 * Holds the stopping conditions for the adaptive scan, each one a selectable choice. Termination
 * rules are asked with an error count, and stopping rules with a scan count. Each rule compares
 * its input against its stored Value, with two exceptions: the None rules never finish, and the
 * duration rule compares the clock against an end time set when the Task phase begins.
 */
namespace Stimuli.Algorithms.AdaptiveScan
{
    using BGC.Scripting.Fields;
    using UnityEngine;

    [PropertyChoiceTitle(
        choiceTitle: "None",
        choiceKey: "",
        modifier: ChoiceRenderingModifier.Normal)]
    public class NoScanTerminationRule :
        StimulusPropertyGroup,
        IScanTerminationRule
    {
        bool IScanTerminationRule.IsDone(int errorCount) => false;
    }

    [PropertyChoiceTitle(
        choiceTitle: "Error Count",
        choiceKey: "",
        modifier: ChoiceRenderingModifier.Normal)]
    [IntFieldDisplay(
        key: "Value",
        formalName: "Error Count",
        defaultValue: 3,
        minimum: 1,
        maximum: 10000,
        units: "errors")]
    public class ErrorCountScanTerminationRule :
        SimpleValueStore<int>,
        IScanTerminationRule
    {
        /// <summary>
        /// The comparison is inclusive: with the default of 3, an error count of 3 ends the scan.
        /// </summary>
        bool IScanTerminationRule.IsDone(int errorCount) => errorCount >= Value;
    }

    [PropertyChoiceTitle(
        choiceTitle: "Total Scans",
        choiceKey: "",
        modifier: ChoiceRenderingModifier.Normal)]
    [IntFieldDisplay(
        key: "Value",
        formalName: "Total Scans",
        defaultValue: 4,
        minimum: 1,
        maximum: 10000,
        units: "scans")]
    public class TotalScansStoppingRule :
        SimpleValueStore<int>,
        IStoppingRule
    {
        /// <summary>
        /// The comparison is inclusive: with the default of 4, the rule reports done once
        /// totalScans reaches 4.
        /// </summary>
        bool IStoppingRule.IsDone(int totalScans) => totalScans >= Value;
    }

    [PropertyChoiceTitle(
        choiceTitle: "None",
        choiceKey: "",
        modifier: ChoiceRenderingModifier.Normal)]
    public class NoAdditionalStoppingRule :
        StimulusPropertyGroup,
        IStoppingRule
    {
        bool IStoppingRule.IsDone(int totalScans) => false;
    }

    [PropertyChoiceTitle(
        choiceTitle: "Test Duration",
        choiceKey: "",
        modifier: ChoiceRenderingModifier.Normal)]
    [DoubleFieldDisplay(
        key: "Value",
        formalName: "Duration",
        defaultValue: 5,
        minimum: 0,
        maximum: 10000,
        units: "minutes")]
    public class TestDurationStoppingRule :
        SimpleValueStore<double>,
        IStoppingRule
    {
        /// <summary>
        /// Reads Unity's Time.time in seconds and ignores totalScans. It relies on InitiatePhase
        /// having set endTime for the Task phase first.
        /// </summary>
        bool IStoppingRule.IsDone(int totalScans) => Time.time >= endTime;

        private double endTime;

        /// <summary>
        /// Only the Task phase starts the clock. Value is in minutes, so with the default of 5 and
        /// Time.time at 120 seconds, endTime becomes 120 + 300 = 420. Other known phases leave
        /// endTime unchanged.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Base:
                case GenerationPhase.Practice:
                case GenerationPhase.Probe:
                    break;

                case GenerationPhase.Task:
                    endTime = Time.time + 60d * Value;
                    break;

                default:
                    Debug.LogError($"Unsupported GenerationPhase: {phase}");
                    break;
            }
        }
    }
}
