/*
 * Runs a method of constant stimuli over one or more dimensions. The handler's constructor builds
 * every combination of per-dimension step offsets, repeats each combination Repetitions times and
 * shuffles the list. The trial at index results.Count is the one on show, so each
 * SubmitTrialResult appends a result and sets the slots for the next trial. Thresholds are read
 * per slot from the trials answered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Scripting;
using Stimuli.Algorithms.ConstantStimulus;

namespace Stimuli.Algorithms
{
    /// <summary>
    /// Presents every combination of the dimensions' steps (0, -1, ... : from the base value, one step
    /// harder each) the set number of times, in random order. Each dimension's threshold is the step
    /// where its proportion correct crosses halfway between the guess rate and 1.
    /// </summary>
    [PropertyChoiceTitle("Constant Stimulus", "ConstantStimulus")]
    [IntFieldDisplay(nameof(Repetitions), "Presentations Per Step", 10, 1, 10000, "trials")]
    [IntFieldDisplay("Steps", "Steps", 5, 1, 1000, "steps")]
    public class ConstantStimulusAlgorithm : StimulusPropertyGroup, IAlgorithm
    {
        [DisplayInputField(nameof(Repetitions))]
        public int Repetitions { get; set; }

        [AppendSelection(typeof(ConstantStim1Dim), typeof(ConstantStim2Dim), typeof(ConstantStim3Dim), typeof(ConstantStim4Dim))]
        public IConstantStimulusDimensions Dimensions { get; set; }

        public AlgorithmHandlerBase GetHandler(GlobalRuntimeContext context, double guessRate) =>
            new ConstantStimulusHandler(this, context, guessRate);

        private class ConstantStimulusHandler : AlgorithmHandlerBase
        {
            private readonly int[] steps;
            private readonly List<int[]> trials;
            private readonly List<bool> results = new List<bool>();
            private readonly double target;

            public ConstantStimulusHandler(ConstantStimulusAlgorithm settings, GlobalRuntimeContext context, double guessRate)
                : base(settings, context)
            {
                // steps[d] is the number of step levels of slot d + 1; slots are numbered from 1
                // up to the dimensions' parameter limit.
                steps = Enumerable.Range(1, (int)settings.Dimensions.GetParameterLimit())
                    .Select(d => settings.Dimensions.GetSteps((ConstantStimulusParameter)d))
                    .ToArray();
                // Starts from one empty combination, and each dimension multiplies the count:
                // steps {2, 3} give [0,0], [0,-1], [0,-2], [-1,0], [-1,-1], [-1,-2]. A dimension
                // with zero steps leaves no combinations and no trials.
                IEnumerable<int[]> combinations = new[] { new int[0] };
                foreach (int count in steps)
                {
                    combinations = combinations.SelectMany(x => Enumerable.Range(0, count).Select(k => x.Append(-k).ToArray()));
                }

                Random random = new Random();
                // With 6 combinations and 10 repetitions there are 60 trials, each ordered by its
                // own random key.
                trials = combinations.SelectMany(x => Enumerable.Repeat(x, settings.Repetitions))
                    .OrderBy(x => random.Next()).ToList();
                // Halfway between the guess rate and 1: a guess rate of 0.25 gives 0.625.
                target = guessRate + 0.5 * (1.0 - guessRate);
                Present();
            }

            private void Present()
            {
                // Once every trial has a result, results.Count equals trials.Count and indexing
                // would run past the list.
                if (!IsDone())
                {
                    for (int d = 0; d < steps.Length; d++)
                    {
                        SetStep(d + 1, trials[results.Count][d]);
                    }
                }
            }

            public override bool IsDone() => results.Count >= trials.Count;

            public override void SubmitTrialResult(bool correct)
            {
                results.Add(correct);
                Present();
            }

            protected override double GetThresholdStep(int slot)
            {
                if (slot > steps.Length)
                {
                    return 0;
                }

                // p[k] is the proportion correct among answered trials at step -k for this slot; a
                // step with no answers yet counts as 1.0.
                double[] p = Enumerable.Range(0, steps[slot - 1])
                    .Select(k => Enumerable.Range(0, results.Count).Where(i => trials[i][slot - 1] == -k).ToList())
                    .Select(x => x.Count == 0 ? 1.0 : x.Count(i => results[i]) / (double)x.Count)
                    .ToArray();
                for (int k = 0; k < p.Length - 1; k++)
                {
                    if (p[k] >= target && p[k + 1] < target)
                    {
                        // Linear interpolation between the two steps: with target 0.625, p[1] =
                        // 0.8 and p[2] = 0.5, the result is -(1 + 0.175 / 0.3) ≈ -1.58.
                        return -(k + (p[k] - target) / (p[k] - p[k + 1]));
                    }
                }

                // With no crossing, the result is 0 when the easiest step is already below target,
                // and otherwise the hardest step, e.g. -4 with 5 steps.
                return p[0] < target ? 0 : 1 - p.Length;
            }
        }
    }
}
