using System.Linq;
using BGC.Scripting;
using Stimuli.Algorithms.StagedStaircase;

namespace Stimuli.Algorithms
{
    /// <summary>
    /// Staircase in stages: each stage moves by its own steps up and down until its reversals are
    /// reached; the run ends with the last stage, whose reversals give the threshold.
    /// </summary>
    [PropertyChoiceTitle("Staged Staircase", "StagedStaircase")]
    [IntFieldDisplay(nameof(CorrectToStepDown), "Correct Answers To Step Down", 2, 1, 100, "trials")]
    [IntFieldDisplay(nameof(WrongToStepUp), "Wrong Answers To Step Up", 1, 1, 100, "trials")]
    [IntFieldDisplay("Steps", "Steps", 1, 1, 100, "steps")]
    [IntFieldDisplay("Reversals", "Reversals", 4, 1, 10000, "reversals")]
    public class StagedStaircaseAlgorithm : StimulusPropertyGroup, IAlgorithm
    {
        [DisplayInputField(nameof(CorrectToStepDown))]
        public int CorrectToStepDown { get; set; }

        [DisplayInputField(nameof(WrongToStepUp))]
        public int WrongToStepUp { get; set; }

        [AppendSelection(typeof(Staircase1Stage), typeof(Staircase2Stage), typeof(Staircase3Stage))]
        public Staircase1Stage Stages { get; set; }

        public AlgorithmHandlerBase GetHandler(GlobalRuntimeContext context, double guessRate)
        {
            (int up, int down, int reversals)[] stages = Stages.GetStages();
            int total = stages.Sum(x => x.reversals);
            return new StaircaseHandler(this, context, CorrectToStepDown, WrongToStepUp, stages,
                stages[stages.Length - 1].reversals, (trials, reversals) => reversals >= total);
        }
    }
}
