/*
 * Runs an up-down staircase on one slot. The simple algorithm builds a StaircaseHandler with a
 * single stage that moves one step each way, and the staged algorithm reuses the same handler with
 * its own stages. Each result extends a run of correct or wrong answers. A completed run moves the
 * step, a change of direction records a reversal, and enough reversals advance to the next stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Scripting;
using Stimuli.Algorithms.SimpleStaircase;

namespace Stimuli.Algorithms
{
    /// <summary>
    /// One staircase on the StaircaseParameter slot: one step down (harder) after a run of correct
    /// answers, one up after a run of wrong ones; the threshold is the mean of the last reversals.
    /// </summary>
    [PropertyChoiceTitle("Simple Staircase", "SimpleStaircase")]
    [IntFieldDisplay(nameof(CorrectToStepDown), "Correct Answers To Step Down", 2, 1, 100, "trials")]
    [IntFieldDisplay(nameof(WrongToStepUp), "Wrong Answers To Step Up", 1, 1, 100, "trials")]
    [IntFieldDisplay(nameof(ThresholdReversals), "Reversals Averaged For Threshold", 6, 1, 10000, "reversals")]
    public class SimpleStaircaseAlgorithm : StimulusPropertyGroup, IAlgorithm
    {
        [DisplayInputField(nameof(CorrectToStepDown))]
        public int CorrectToStepDown { get; set; }

        [DisplayInputField(nameof(WrongToStepUp))]
        public int WrongToStepUp { get; set; }

        [DisplayInputField(nameof(ThresholdReversals))]
        public int ThresholdReversals { get; set; }

        [AppendSelection(typeof(ReversalCountTermination), typeof(TrialCountTermination), typeof(TestDurationTermination))]
        public ITerminationRule TerminationRule { get; set; }

        /// <summary>
        /// The stage tuple is (up, down, reversals); int.MaxValue reversals means the single stage
        /// is never left.
        /// </summary>
        public AlgorithmHandlerBase GetHandler(GlobalRuntimeContext context, double guessRate) =>
            new StaircaseHandler(this, context, CorrectToStepDown, WrongToStepUp, new[] { (1, 1, int.MaxValue) },
                ThresholdReversals, TerminationRule.IsDone);
    }

    internal class StaircaseHandler : AlgorithmHandlerBase
    {
        private const int SLOT = (int)StaircaseParameter.StaircaseParameter;

        private readonly int correctToStepDown;
        private readonly int wrongToStepUp;
        /// <summary>
        /// Each stage's up and down step sizes and how many reversals it lasts; at least one stage
        /// must be given, since the constructor reads stages[0].
        /// </summary>
        private readonly (int up, int down, int reversals)[] stages;
        private readonly int thresholdReversals;
        private readonly Func<int, int, bool> isDone;
        private readonly List<int> reversalSteps = new List<int>();

        private int step;
        private int stage;
        /// <summary>
        /// The total reversal count at which the current stage ends, summed over the stages so far.
        /// </summary>
        private int stageEnd;
        /// <summary>
        /// The sign of the last move: -1 for down, 1 for up, 0 before any move.
        /// </summary>
        private int direction;
        private int correctRun;
        private int wrongRun;
        private int trials;

        public StaircaseHandler(StimulusPropertyGroup algorithm, GlobalRuntimeContext context, int correctToStepDown,
            int wrongToStepUp, (int up, int down, int reversals)[] stages, int thresholdReversals, Func<int, int, bool> isDone)
            : base(algorithm, context)
        {
            this.correctToStepDown = correctToStepDown;
            this.wrongToStepUp = wrongToStepUp;
            this.stages = stages;
            this.thresholdReversals = thresholdReversals;
            this.isDone = isDone;
            stageEnd = stages[0].reversals;
        }

        public override bool IsDone() => isDone(trials, reversalSteps.Count);

        public override void SubmitTrialResult(bool correct)
        {
            trials++;
            int sign = 0;
            if (correct)
            {
                wrongRun = 0;
                // With correctToStepDown set to 2, two correct answers in a row move down; any
                // wrong answer resets the correct run.
                if (++correctRun >= correctToStepDown)
                {
                    correctRun = 0;
                    sign = -1;
                }
            }
            else
            {
                correctRun = 0;
                if (++wrongRun >= wrongToStepUp)
                {
                    wrongRun = 0;
                    sign = 1;
                }
            }

            if (sign == 0)
            {
                return;
            }

            // A reversal is a move against the previous one; the step stored is the turning point,
            // before this move is applied.
            if (direction != 0 && sign != direction)
            {
                reversalSteps.Add(step);
                // With stages (2, 2, 2) then (1, 1, 4), the second reversal switches to 1-step
                // moves and stageEnd becomes 6; the last stage is never left.
                if (reversalSteps.Count >= stageEnd && stage < stages.Length - 1)
                {
                    stage++;
                    stageEnd += stages[stage].reversals;
                }
            }

            direction = sign;
            step = MoveStep(SLOT, step, sign > 0 ? stages[stage].up : -stages[stage].down);
        }

        /// <summary>
        /// Averages the last thresholdReversals turning points, or all of them when fewer are
        /// recorded, since Skip with a negative count skips none. For example, reversals -3, -5,
        /// -4, -6 with 2 averaged give -5. With no reversals the current step is used, and the slot
        /// argument is ignored.
        /// </summary>
        protected override double GetThresholdStep(int slot) =>
            reversalSteps.Count == 0 ? step : reversalSteps.Skip(reversalSteps.Count - thresholdReversals).Average();
    }
}
