using System.Collections.Generic;
using System.Linq;
using BGC.Scripting;
using Stimuli.Algorithms.AdaptiveScan;

namespace Stimuli.Algorithms
{
    /// <summary>
    /// Scans down the ScanParameter slot: each scan starts at step 0 and steps one harder after every
    /// correct answer. A scan ends when its errors satisfy the scan termination rule or when a correct
    /// answer comes at the hardest step; the run stops when the stopping rule says so. The threshold is
    /// the mean of the steps where the scans ended.
    /// </summary>
    [PropertyChoiceTitle("Adaptive Scan", "AdaptiveScan")]
    public class AdaptiveScanAlgorithm : StimulusPropertyGroup, IAlgorithm
    {
        [AppendSelection(typeof(ErrorCountScanTerminationRule), typeof(NoScanTerminationRule))]
        public IScanTerminationRule ScanTerminationRule { get; set; }

        [AppendSelection(typeof(TotalScansStoppingRule), typeof(NoAdditionalStoppingRule), typeof(TestDurationStoppingRule))]
        public IStoppingRule StoppingRule { get; set; }

        public AlgorithmHandlerBase GetHandler(GlobalRuntimeContext context, double guessRate) =>
            new AdaptiveScanHandler(this, context);

        private class AdaptiveScanHandler : AlgorithmHandlerBase
        {
            private const int SLOT = (int)AdaptiveScanParameter.ScanParameter;

            private readonly AdaptiveScanAlgorithm settings;
            private readonly List<int> scanEnds = new List<int>();
            private int step;
            private int errors;

            public AdaptiveScanHandler(AdaptiveScanAlgorithm settings, GlobalRuntimeContext context)
                : base(settings, context)
            {
                this.settings = settings;
            }

            public override bool IsDone() => settings.StoppingRule.IsDone(scanEnds.Count);

            public override void SubmitTrialResult(bool correct)
            {
                bool scanEnded;
                if (correct)
                {
                    int next = MoveStep(SLOT, step, -1);
                    scanEnded = next == step;
                    step = next;
                }
                else
                {
                    scanEnded = settings.ScanTerminationRule.IsDone(++errors);
                }

                if (scanEnded)
                {
                    scanEnds.Add(step);
                    errors = 0;
                    step = 0;
                    SetStep(SLOT, step);
                }
            }

            protected override double GetThresholdStep(int slot) => scanEnds.Count == 0 ? step : scanEnds.Average();
        }
    }
}
