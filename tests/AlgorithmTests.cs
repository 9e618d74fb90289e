/*
 * Tests the trial algorithms on a gap-detection assessment. Each test builds an assessment whose
 * single stimulus has a controlled gap duration, attaches an algorithm template to that setting,
 * and asks the algorithm for a handler. It then feeds the handler correct and wrong results,
 * checking the value the setting yields after each trial, when the handler reports done, and the
 * threshold it computes. NewAssessment and Control wire each property group the same way: set its
 * parent, build it, then assign it. Run does the submitting and sampling. The tests read and set
 * the engine clock through PlayerLoop, and the "engine" collection keeps xUnit from running them
 * in parallel with other tests in that collection.
 */
using System;
using System.Linq;
using BGC.Scripting;
using Stimuli;
using Stimuli.Algorithms;
using Stimuli.Algorithms.AdaptiveScan;
using Stimuli.Algorithms.ConstantStimulus;
using Stimuli.Algorithms.SimpleStaircase;
using Stimuli.Algorithms.StagedStaircase;
using Stimuli.GapDetection;
using UnityEngine.StandIn;
using Xunit;

[Collection("engine")]
public class AlgorithmTests
{
    /// <summary>
    /// Key of the gap setting in the handler's thresholds and in the assessment's logged
    /// parameters: the path to the first stimulus's GapDuration.
    /// </summary>
    private const string GapPath = "StimulusCollection.Stimuli[0].GapDuration";

    /// <summary>A gap-detection assessment with the algorithm (or the default one) and a controlled gap.</summary>
    private static (AssessmentInfo assessment, ControlledGapDuration gap) NewAssessment(IAlgorithm algorithm = null)
    {
        AssessmentInfo assessment = new AssessmentInfo { Name = "Gap" };
        PropertyGroupExtensions.BuildPartialPropertyGroup(assessment);
        // Tests that pass no algorithm keep the one the build gave the assessment; after their
        // template is set they find a SimpleStaircaseAlgorithm there.
        if (algorithm != null)
        {
            ((IPropertyGroup)algorithm).SetParent(assessment);
            // The parent is set before the build, and the algorithm is assigned only once built,
            // the same order Control and the stage setup in the last test use.
            PropertyGroupExtensions.BuildPartialPropertyGroup((IPropertyGroup)algorithm);
            assessment.Algorithm = algorithm;
        }

        GapDetectionStimulus stimulus = new GapDetectionStimulus();
        PropertyGroupExtensions.BuildPartialPropertyGroup(stimulus);
        assessment.StimulusCollection.Stimuli.Add(stimulus);
        // The stimulus's gap is replaced by a controlled one, returned so the caller can attach a
        // template and read the value it yields.
        ControlledGapDuration gap = new ControlledGapDuration();
        stimulus.GapDuration = gap;
        return (assessment, gap);
    }

    /// <summary>Gives the setting the chosen template, as the editor does: made with its setting, then filled with defaults.</summary>
    private static T Control<T>(ControlledDoubleProperty controlled, Func<IControlled, T> create) where T : ControlledParameterTemplate
    {
        // The factory gets the setting itself, so a new template can take its defaults from it, as
        // the last test checks.
        T template = create(controlled);
        ((IPropertyGroup)template).SetParent(controlled);
        PropertyGroupExtensions.BuildPartialPropertyGroup(template);
        controlled.ParameterTemplate = template;
        return template;
    }

    /// <summary>
    /// Each result is submitted only after checking the handler is not yet done, and value is
    /// sampled after the submit. So entry i is the value for the next trial, and the starting value
    /// must be asserted separately. ToArray forces the lazy Select to run in order.
    /// </summary>
    private static double[] Run(AlgorithmHandlerBase handler, Func<double> value, params bool[] results) =>
        results.Select(correct =>
        {
            Assert.False(handler.IsDone());
            handler.SubmitTrialResult(correct);
            return value();
        }).ToArray();

    [Fact]
    public void SimpleStaircaseStepsTheGapAndWritesItsThreshold()
    {
        (AssessmentInfo assessment, ControlledGapDuration gap) = NewAssessment();
        SimpleStaircaseDoubleParameterTemplate template = Control(gap, c => new SimpleStaircaseDoubleParameterTemplate(c));
        template.AlgorithmSlot = StaircaseParameter.StaircaseParameter;
        template.ThresholdKey = "gapThreshold";
        SimpleStaircaseAlgorithm staircase = Assert.IsType<SimpleStaircaseAlgorithm>(assessment.Algorithm);
        // The default is two correct answers in a row per step down; one error steps up.
        Assert.Equal(2, staircase.CorrectToStepDown);
        ((ReversalCountTermination)staircase.TerminationRule).Value = 3;

        GlobalRuntimeContext context = new GlobalRuntimeContext();
        AlgorithmHandlerBase handler = assessment.Algorithm.GetHandler(context, 0.5);
        // Linear steps with the gap's defaults: base 4 ms, step 2 ms, limits 0 and 20 ms.
        Assert.Equal(4.0, gap.GetValue(true));
        // The same 4 ms in seconds, compared to 9 decimal places.
        Assert.Equal(0.004, ((IGapDuration)gap).GetDuration(true), 9);
        // Trial 1 alone does not step (4); trials 2 and 4 each complete a pair (2, then 0); trials
        // 5–6 cannot go below the 0 ms limit; trial 7's error gives 2; trial 9 completes a pair
        // (0); and trial 10's error gives 2. That third change of direction meets the
        // three-reversal rule.
        double[] values = Run(handler, () => gap.GetValue(true), true, true, true, true, true, true, false, true, true, false);
        Assert.Equal(new[] { 4.0, 2, 2, 0, 0, 0, 2, 2, 0, 2 }, values);
        Assert.True(handler.IsDone());

        // Reversals at 0, 2 and 0 ms (steps -2, -1, -2): their mean step gives 2/3 ms.
        handler.PopulateScriptContext(context);
        // PopulateScriptContext writes the threshold under ThresholdKey; the same value is in the
        // handler's thresholds by GapPath and in the template's Threshold.
        Assert.Equal(2.0 / 3.0, context.GetVariable<double>("gapThreshold"), 9);
        Assert.Equal(2.0 / 3.0, handler.GetThresholds()[GapPath].AsNumber, 9);
        Assert.Equal(2.0 / 3.0, template.Threshold, 9);
        // The logged parameter is 2, the gap's last value in the run, not the threshold.
        Assert.Equal(2.0, assessment.GetLoggedParameters()[GapPath].AsNumber);
    }

    [Fact]
    public void StaircaseEndsByTrialsOrByTestDuration()
    {
        (AssessmentInfo assessment, ControlledGapDuration gap) = NewAssessment();
        Control(gap, c => new SimpleStaircaseDoubleParameterTemplate(c)).AlgorithmSlot = StaircaseParameter.StaircaseParameter;
        SimpleStaircaseAlgorithm staircase = (SimpleStaircaseAlgorithm)assessment.Algorithm;

        // Three trials end it whatever the answers are, so Run samples a dummy value.
        staircase.TerminationRule = new TrialCountTermination { Value = 3 };
        AlgorithmHandlerBase handler = assessment.Algorithm.GetHandler(new GlobalRuntimeContext(), 0.5);
        Run(handler, () => 0, true, false, true);
        Assert.True(handler.IsDone());

        staircase.TerminationRule = new TestDurationTermination { Value = 1.0 };
        // The clock stands at 100 s when the handler is made, and the handler is not done at 159
        // s, so the duration counts from the handler's creation. It is done at 160.5 s, which is
        // consistent with a Value of 1.0 lasting 60 s.
        PlayerLoop.Clock = 100f;
        handler = assessment.Algorithm.GetHandler(new GlobalRuntimeContext(), 0.5);
        PlayerLoop.Clock = 159f;
        Assert.False(handler.IsDone());
        PlayerLoop.Clock = 160.5f;
        Assert.True(handler.IsDone());
    }

    [Fact]
    public void StagedStaircaseChangesItsStepAtEachStage()
    {
        StagedStaircaseAlgorithm staged = new StagedStaircaseAlgorithm();
        (AssessmentInfo assessment, ControlledGapDuration gap) = NewAssessment(staged);
        StagedStaircaseDoubleParameterTemplate template = Control(gap, c => new StagedStaircaseDoubleParameterTemplate(c));
        template.AlgorithmSlot = StaircaseParameter.StaircaseParameter;
        SimpleDoubleLinearSteps steps = (SimpleDoubleLinearSteps)template.StepTemplate;
        steps.BaseValue = 10;
        steps.BaseStepSize = 1;
        // Every correct answer steps down.
        staged.CorrectToStepDown = 1;
        staged.Stages = new Staircase2Stage
        {
            Stage1StepsDown = 2, Stage1StepsUp = 2, Stage1Reversals = 2,
            Stage2StepsDown = 1, Stage2StepsUp = 1, Stage2Reversals = 2
        };

        AlgorithmHandlerBase handler = assessment.Algorithm.GetHandler(new GlobalRuntimeContext(), 0.5);
        // From 10: 8, 6, then the error turns upward to 8 (first reversal). The turn back down at
        // trial 4 is the second reversal and already uses stage 2's step of 1 (7). Trial 5 goes up
        // to 8 and trial 6 down to 7, the third and fourth reversals.
        double[] values = Run(handler, () => gap.GetValue(true), true, true, false, true, false, true);
        // Steps of 2 until the second reversal, then of 1; done at the fourth.
        Assert.Equal(new[] { 8.0, 6, 8, 7, 8, 7 }, values);
        Assert.True(handler.IsDone());
        // 7.5 equals the mean of 7 and 8, the values at the last two reversals.
        Assert.Equal(7.5, handler.GetThresholds()[GapPath].AsNumber, 9);
    }

    [Fact]
    public void AdaptiveScanEndsScansByErrorsOrRangeAndStopsAfterItsScans()
    {
        AdaptiveScanAlgorithm scan = new AdaptiveScanAlgorithm();
        (AssessmentInfo assessment, ControlledGapDuration gap) = NewAssessment(scan);
        AdaptiveScanDoubleParameterTemplate template = Control(gap, c => new AdaptiveScanDoubleParameterTemplate(c));
        template.AlgorithmSlot = AdaptiveScanParameter.ScanParameter;
        SimpleDoubleLinearSteps steps = (SimpleDoubleLinearSteps)template.StepTemplate;
        steps.BaseValue = 10;
        // With the gap's default step of 2 ms, a scan runs 10, 8, 6, 4.
        steps.Min = 4;
        ((ErrorCountScanTerminationRule)scan.ScanTerminationRule).Value = 2;
        ((TotalScansStoppingRule)scan.StoppingRule).Value = 2;

        AlgorithmHandlerBase handler = assessment.Algorithm.GetHandler(new GlobalRuntimeContext(), 0.5);
        Assert.Equal(10.0, gap.GetValue(true));
        // First scan ends at its second error (6 ms), the second at the range's end (4 ms).
        double[] values = Run(handler, () => gap.GetValue(true), true, true, false, false, true, true, true, true);
        // An error does not move the value: the first error leaves 6. Once a scan ends, the value
        // goes back to the base of 10.
        Assert.Equal(new[] { 8.0, 6, 6, 10, 8, 6, 4, 10 }, values);
        Assert.True(handler.IsDone());
        // 5 is the mean of the two scans' end values, 6 and 4.
        Assert.Equal(5.0, handler.GetThresholds()[GapPath].AsNumber, 9);
    }

    [Fact]
    public void ConstantStimulusPresentsEveryCombinationItsTimes()
    {
        ConstantStimulusAlgorithm constant = new ConstantStimulusAlgorithm();
        (AssessmentInfo assessment, ControlledGapDuration gap) = NewAssessment(constant);
        ConstantStimulusDoubleParameterTemplate gapTemplate = Control(gap, c => new ConstantStimulusDoubleParameterTemplate(c));
        gapTemplate.AlgorithmSlot = ConstantStimulusParameter.Dimension_1;
        ((SimpleDoubleLinearSteps)gapTemplate.StepTemplate).BaseValue = 10;
        GapDetectionStimulus stimulus = (GapDetectionStimulus)assessment.StimulusCollection.Stimuli[0];
        ControlledStimulusDuration duration = new ControlledStimulusDuration();
        stimulus.StimulusDuration = duration;
        Control(duration, c => new ConstantStimulusDoubleParameterTemplate(c)).AlgorithmSlot = ConstantStimulusParameter.Dimension_2;
        // Three gap levels (10, 8, 6 with the default step) times two duration levels, each shown
        // twice: 12 trials, as the loop runs.
        constant.Dimensions = new ConstantStim2Dim { Dim1Steps = 3, Dim2Steps = 2 };
        constant.Repetitions = 2;

        AlgorithmHandlerBase handler = assessment.Algorithm.GetHandler(new GlobalRuntimeContext(), 0.5);
        var presented = Enumerable.Range(0, 12).Select(_ =>
        {
            Assert.False(handler.IsDone());
            (double gap, double duration) shown = (gap.GetValue(true), duration.GetValue(true));
            // The answer depends only on the gap, so the duration has no effect on the outcome.
            handler.SubmitTrialResult(shown.gap >= 8);
            return shown;
        }).ToList();
        Assert.True(handler.IsDone());

        // Both sides are sorted, so presentation order is not checked; equality of the sorted
        // sequences still requires each of the six pairs exactly twice.
        Assert.Equal(
            new[] { 6.0, 8, 10 }.SelectMany(g => new[] { 450.0, 500 }.SelectMany(d => new[] { (g, d), (g, d) })),
            presented.OrderBy(x => x.gap).ThenBy(x => x.duration));
        // All correct at 10 and 8 ms, none at 6: 75 % (halfway from the guess rate) is crossed at 7.5 ms.
        Assert.Equal(7.5, handler.GetThresholds()[GapPath].AsNumber, 9);
    }

    [Fact]
    public void ScriptedStepsTakeTheirValuesFromTheScript()
    {
        (AssessmentInfo assessment, ControlledGapDuration gap) = NewAssessment();
        SimpleStaircaseDoubleParameterTemplate template = Control(gap, c => new SimpleStaircaseDoubleParameterTemplate(c));
        template.AlgorithmSlot = StaircaseParameter.StaircaseParameter;
        ScriptedDoubleSteps steps = new ScriptedDoubleSteps
        {
            Script = "extern double start;\nList<double> GetStepValues() => new List<double> { start, start / 2, start / 4 };"
        };
        template.StepTemplate = steps;
        GlobalRuntimeContext context = new GlobalRuntimeContext();
        // The extern start in the script is read from this context, so it must be set before
        // GetHandler.
        context.SetVariable("start", 16.0);

        AlgorithmHandlerBase handler = assessment.Algorithm.GetHandler(context, 0.5);
        Assert.Equal(16.0, gap.GetValue(true));
        // Steps move along the script's list {16, 8, 4}. Two correct answers move one entry down
        // the list (16→8, 8→4), the value stays at 4, the list's last entry, and the error moves
        // back to 8.
        Assert.Equal(new[] { 16.0, 8, 8, 4, 4, 4, 8 }, Run(handler, () => gap.GetValue(true), true, true, true, true, true, true, false));

        // Setting a script without GetStepValues does not throw; GetHandler does, so the script is
        // checked only when a handler is made.
        steps.Script = "List<double> Values() => new List<double>();";
        Assert.Throws<ScriptParsingException>(() => assessment.Algorithm.GetHandler(context, 0.5));
    }

    [Fact]
    public void AlgorithmsAndTemplatesSurviveJsonAndClone()
    {
        StagedStaircaseAlgorithm staged = new StagedStaircaseAlgorithm();
        (AssessmentInfo assessment, ControlledGapDuration gap) = NewAssessment(staged);
        staged.Stages = new Staircase3Stage();
        ((IPropertyGroup)staged.Stages).SetParent(staged);
        PropertyGroupExtensions.BuildPartialPropertyGroup(staged.Stages);
        // Set after the build, so it overrides the default, and the clone must keep 2.
        staged.Stages.Stage1Reversals = 2;
        StagedStaircaseDoubleParameterTemplate template = Control(gap, c => new StagedStaircaseDoubleParameterTemplate(c));
        template.AlgorithmSlot = StaircaseParameter.StaircaseParameter;
        template.ThresholdKey = "gapThreshold";
        template.StepTemplate = new ScriptedDoubleSteps { Script = "List<double> GetStepValues() => new List<double> { 3 };" };

        string text = assessment.Serialize().ToString();
        AssessmentInfo clone = assessment.Clone();
        // The clone serializes to the same text as the original.
        Assert.Equal(text, clone.Serialize().ToString());

        ControlledGapDuration loadedGap = (ControlledGapDuration)((GapDetectionStimulus)clone.StimulusCollection.Stimuli[0]).GapDuration;
        Assert.IsType<StagedStaircaseDoubleParameterTemplate>(loadedGap.ParameterTemplate);
        // The stages' fields mirror the algorithm's "Steps" and "Reversals" for their defaults.
        Staircase3Stage stages = Assert.IsType<Staircase3Stage>(((StagedStaircaseAlgorithm)clone.Algorithm).Stages);
        // 2 is the value set above; 4 and 1 are defaults that survived the clone.
        Assert.Equal((2, 4, 1), (stages.Stage1Reversals, stages.Stage3Reversals, stages.Stage3StepsDown));
        // A new controlled setting's template takes its defaults from that setting.
        ControlledGapDuration fresh = new ControlledGapDuration();
        PropertyGroupExtensions.BuildPartialPropertyGroup(fresh);
        // Built on its own, a gap yields its 4 ms default.
        Assert.Equal(4.0, fresh.GetValue(true));
        clone.Algorithm.GetHandler(new GlobalRuntimeContext(), 0.5);
        // After GetHandler, the cloned gap yields 3, the only entry of the cloned script's step
        // list, so the script survived the clone and the handler drives the clone's own setting.
        Assert.Equal(3.0, loadedGap.GetValue(true));
    }
}
