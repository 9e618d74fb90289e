/*
 * Runs tasks inside batteries through the example's UI and checks the sounds played, the answers
 * scored and the per-user JSON log. Each test builds assessments in code with Group and
 * NewAssessment. Run saves them as the battery "Tasks" and starts it from the manage screen. The
 * scene is then advanced frame by frame with RunUntil, and the clips recorded by scene.ClipPlayer
 * are inspected. Modules that need audio data are first downloaded from a StandInServer with
 * Download. Errors logged during a test count as exceptions as well.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BGC.Users;
using Cognitive.DogsAndMonkeys;
using Cognitive.MatrixReasoning;
using LightJson;
using Serialization;
using Server;
using Stimuli;
using Stimuli.Algorithms;
using Stimuli.Algorithms.SimpleStaircase;
using Stimuli.DichoticSentences;
using Stimuli.GapDetection;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class TaskEngineTests : SceneTests
{
    /// <summary>
    /// This key names the first stimulus's gap duration inside each log line's Parameters and
    /// Thresholds objects.
    /// </summary>
    private const string GapPath = "StimulusCollection.Stimuli[0].GapDuration";

    /// <summary>
    /// Passing errors: true makes a logged error fail each test's final Assert.Empty(exceptions).
    /// </summary>
    public TaskEngineTests() : base(errors: true)
    {
    }

    /// <summary>
    /// The condition is checked before each frame, so a condition already true runs no frames. A
    /// condition still false after maxFrames frames (1800 by default) fails the test.
    /// </summary>
    private void RunUntil(Func<bool> done, int maxFrames = 60 * 30)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < maxFrames, "timed out");
            scene.RunFrames(1);
        }
    }

    /// <summary>
    /// Reaches the manage screen from settings or from the title screen, and does nothing on any
    /// other panel.
    /// </summary>
    private void OpenManage()
    {
        if (scene.ActivePanel is SettingsInnerPanel)
        {
            Type("UserName", "tester");
            Click("Continue");
        }
        if (scene.ActivePanel is TitleScreenUI)
        {
            Click("Assessments");
        }
    }

    /// <summary>Downloads the module from the stand-in server through the manage screen.</summary>
    private void Download(StandInServer server, string module)
    {
        // The server's settings go into environment variables, which the base class's Dispose
        // clears by the same names.
        foreach ((string name, string value) in StandInServer.Settings(server.Address))
        {
            Environment.SetEnvironmentVariable(name, value);
        }
        OpenManage();
        Click($"Download {module}");
        Stopwatch waited = Stopwatch.StartNew();
        // Downloads are polled in real time, for up to 30 s, until the Modules text reports the
        // module as present.
        while (!Find<Text>("Modules").text.Contains($"{module}: present") && waited.ElapsedMilliseconds < 30000)
        {
            Thread.Sleep(10);
            scene.RunFrames(1);
        }
        Assert.Contains($"{module}: present", Find<Text>("Modules").text);
        Click("Back");
    }

    /// <summary>Saves the battery and runs it from the manage screen, past the level regulation warning.</summary>
    private void Run(params BatteryStageInfo[] stages)
    {
        BatteryInfo battery = new BatteryInfo("Tasks");
        battery.batteryStages.AddRange(stages);
        // Saving with overwrite lets each call replace the previous "Tasks" battery. The dropdown
        // is then set to that battery by its text.
        BatterySerialization.AddBattery(battery, overwrite: true);
        OpenManage();
        Dropdown batteries = Find<Dropdown>("Battery");
        batteries.value = batteries.options.FindIndex(x => x.text == "Tasks");
        Click("Run Battery");
        // The level regulation warning is skipped only when its header is shown. The
        // null-conditional allows for there being no Header text at all.
        if (Find<Text>("Header")?.text == "Level Regulation Warning")
        {
            Click("Continue");
        }
    }

    private static T Group<T>(IPropertyGroup parent, T group, Action<T> set = null) where T : IPropertyGroup
    {
        // The group is parented first, then given its built sub-properties, and only then passed
        // to the optional setter, so the setter sees and can change the built values.
        group.SetParent(parent);
        PropertyGroupExtensions.BuildPartialPropertyGroup(group);
        set?.Invoke(group);
        return group;
    }

    /// <summary>An assessment of the task with the stimulus (if any), ended by the default staircase after a few trials.</summary>
    private static AssessmentInfo NewAssessment<T>(string name, T task, StimulusBase stimulus = null, int trials = 2)
        where T : IPropertyGroup, ITaskConfiguration
    {
        AssessmentInfo assessment = new AssessmentInfo { Name = name };
        // The default algorithm is cast to a simple staircase, and its termination is replaced by
        // a trial count, so each assessment ends after the given number of trials (2 unless
        // stated).
        PropertyGroupExtensions.BuildPartialPropertyGroup(assessment);
        assessment.TaskConfiguration = Group(assessment, task);
        if (stimulus != null)
        {
            assessment.StimulusCollection.Stimuli.Add(Group(assessment.StimulusCollection, stimulus));
        }
        ((SimpleStaircaseAlgorithm)assessment.Algorithm).TerminationRule = new TrialCountTermination { Value = trials };
        return assessment;
    }

    /// <summary>
    /// The tester's Logs folder must hold exactly one file, or Single throws. Each line of that
    /// file parses as one JSON object.
    /// </summary>
    private JsonObject[] ReadLog() => File.ReadAllLines(Directory.GetFiles(PlayerData.UserDirectory("tester", "Logs")).Single())
        .Select(x => JsonReader.Parse(x).AsJsonObject).ToArray();

    /// <summary>Length (in samples, interleaved) of the longest run of silence between sounds: the gap.</summary>
    private static int Gap(List<float> samples)
    {
        // Scanning only from the first to the last nonzero sample ignores leading and trailing
        // silence. For the samples 1,0,0,1,0,1 the longest run is 2.
        int first = samples.FindIndex(x => x != 0), last = samples.FindLastIndex(x => x != 0);
        int longest = 0, run = 0;
        for (int i = first; i <= last; i++)
        {
            run = samples[i] == 0 ? run + 1 : 0;
            longest = Math.Max(longest, run);
        }
        return longest;
    }

    /// <summary>The two sentences (0 to 5) loudest in the clip: each stand-in sentence is a tone of its own.</summary>
    private static int[] Sentences((int channels, List<float> samples) clip)
    {
        // The channels of each frame are summed into one mono signal. Each of the six sentence
        // tones is measured over the whole clip, and the two strongest are returned as ascending
        // indices from 0.
        float[] both = Enumerable.Range(0, clip.samples.Count / clip.channels)
            .Select(frame => Enumerable.Range(0, clip.channels).Sum(channel => clip.samples[frame * clip.channels + channel])).ToArray();
        return Enumerable.Range(0, 6).OrderByDescending(sentence => Amplitude(both, 0, both.Length, StandInServer.SentenceFrequency(sentence + 1)))
            .Take(2).OrderBy(x => x).ToArray();
    }

    /// <summary>A roving intertrial interval set in the editor's General tab is drawn each trial, within its bounds.</summary>
    [Fact]
    public void RovingIntertrialIntervalIsDrawnEachTrialWithinItsBounds()
    {
        OpenManage();
        // The assessment is created and started through console commands typed into the editor,
        // not built in code.
        Do("type NewAssessmentName Iti", "click New Assessment", "select IntertrialInterval Roving", "select GenerationFrequency Trial",
            "select Stimuli Gap In Noise Detection", "click Add Stimuli", "click Run", "click Continue");
        List<float> intervals = new List<float>();
        // Each trial plays four clips, so the waits end at 4, 8, 12 and 16 clips. Each interval
        // runs from the answer to the first clip of the next trial, minus the 250 ms feedback.
        for (int played = 4; played <= 16; played += 4)
        {
            RunUntil(() => scene.ClipPlayer.Played.Count == played && !scene.ClipPlayer.IsPlaying);
            Click("Alt1");
            float answered = PlayerLoop.Clock;
            RunUntil(() => scene.ClipPlayer.Played.Count > played);
            // After the feedback (250 ms), the interval (250 to 750 ms), give or take a few frames.
            intervals.Add(PlayerLoop.Clock - answered - 0.25f);
        }
        // The bounds allow one frame early and three late. At least two distinct values show that
        // the interval was drawn again for each trial.
        Assert.All(intervals, x => Assert.InRange(x, 0.25f - Example.AppScene.FrameTime, 0.75f + 3 * Example.AppScene.FrameTime));
        Assert.True(intervals.Distinct().Count() > 1);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void FourIntervalGapTaskAdaptsLogsAndReportsItsThreshold()
    {
        GapDetectionStimulus stimulus = new GapDetectionStimulus();
        // The gap is driven by the staircase from a base of 10 ms, and its threshold is stored
        // under "gapThreshold", which the report stage then reads.
        AssessmentInfo assessment = NewAssessment("Gap", new FourInterval(), stimulus, trials: 3);
        ControlledGapDuration gap = Group(stimulus, new ControlledGapDuration());
        stimulus.GapDuration = gap;
        SimpleStaircaseDoubleParameterTemplate template = Group(gap, new SimpleStaircaseDoubleParameterTemplate(gap));
        gap.ParameterTemplate = template;
        template.AlgorithmSlot = StaircaseParameter.StaircaseParameter;
        template.ThresholdKey = "gapThreshold";
        ((SimpleDoubleLinearSteps)template.StepTemplate).BaseValue = 10;

        Run(new LocalAssessmentStageInfo(assessment),
            new ReportStageInfo("Results", "", new[] { new ReportStageElement("Gap", typeof(string), "gapThreshold") }));
        Assert.IsType<QAAQTaskEngine>(scene.ActivePanel);

        bool[] answers = { true, true, false };
        List<int> gaps = new List<int>();
        foreach (bool correct in answers)
        {
            int played = scene.ClipPlayer.Played.Count;
            RunUntil(() => scene.ClipPlayer.Played.Count == played + 4 && !scene.ClipPlayer.IsPlaying);
            // Cue, alternative, alternative, cue: the standard gap (4 ms) in all but the target alternative.
            int[] intervals = scene.ClipPlayer.Played.Skip(played).Select(x => Gap(x.samples) / x.channels).ToArray();
            // 4 ms at 44.1 samples per ms is 176 samples a channel. The alternative with the
            // longer gap is the target.
            Assert.Equal((176, 176), (intervals[0], intervals[3]));
            Assert.Equal(176, Math.Min(intervals[1], intervals[2]));
            gaps.Add(intervals.Max());
            string target = intervals[1] > intervals[2] ? "Alt1" : "Alt2";
            string other = target == "Alt1" ? "Alt2" : "Alt1";
            Click(correct ? target : other);
            // The answered image's colour shows the result: its red component is below half after
            // a correct answer, and its green component after a wrong one.
            Color flash = Find<Image>(correct ? target : other).color;
            Assert.True(correct ? flash.r < 0.5f : flash.g < 0.5f);
            // The log holding only three trial lines shows that this second click was not scored.
            Click(correct ? other : target); // ignored: one answer a trial
        }

        // 2 down, 1 up from 10 ms in steps of 2 ms (44.1 samples a ms).
        Assert.Equal(new[] { 441, 441, 352 }, gaps);
        RunUntil(() => scene.ActivePanel is ReportPanelUI);
        JsonObject[] lines = ReadLog();
        // The five lines are a header with user, assessment, session and run, three trials, and a
        // final line with thresholds.
        Assert.Equal(5, lines.Length);
        Assert.Equal(("tester", "Gap"), (lines[0]["User"].AsString, lines[0]["Assessment"].AsString));
        // The warning was the battery's run 0.
        Assert.Equal((SettingsMenu.SessionNumber, 1), ((int)lines[0]["Session"].AsNumber, (int)lines[0]["Run"].AsNumber));
        Assert.Equal(answers, lines.Skip(1).Take(3).Select(x => x["Correct"].AsBoolean));
        Assert.Equal(new[] { 10.0, 10, 8 }, lines.Skip(1).Take(3).Select(x => x["Parameters"].AsJsonObject[GapPath].AsNumber));
        double threshold = lines[4]["Thresholds"].AsJsonObject[GapPath].AsNumber;
        // The report shows the logged threshold in C#'s default number format.
        Assert.Equal($"Gap: {threshold}", Find<Text>("gapThreshold").text);
        Click("Continue");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);

        // Quit asks first; confirmed, it ends the battery before its report.
        Click("Run Battery");
        // Run Battery is clicked directly this time, and Continue is clicked before Quit.
        Click("Continue");
        Click("Quit");
        Click("No");
        Assert.IsType<QAAQTaskEngine>(scene.ActivePanel);
        Click("Quit");
        Click("Yes");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void FourIntervalChoiceAndThreeIntervalTasksShowTheirBreakAndTheBatteryGoesOn()
    {
        Run(new LocalAssessmentStageInfo(NewAssessment("Choice", new FourIntervalChoice())),
            new LocalAssessmentStageInfo(NewAssessment("Three", new ThreeInterval())),
            new InstructionsStageInfo("The end", "Done"));
        // Neither task is implemented yet; each shows a break with its task type and assessment
        // name instead.
        foreach (string text in new[] { "Four Interval Choice Tasks\n\nNot Yet Fully Implemented: Choice", "Three Interval Tasks\n\nNot Yet Fully Implemented: Three" })
        {
            Assert.Equal(text, Find<Text>("BreakText").text);
            // Each break runs for 365 frames before Continue is clicked. The next stage then
            // follows, ending at the instructions.
            scene.RunFrames(6 * 60 + 5);
            Click("Continue");
        }
        Assert.Equal("The end", Find<Text>("Header").text);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void GamePanelsShowTheirSettingsAndEndTheirStage()
    {
        Run(new MatrixReasoningStageInfo("Matrices", true, false, 2), new DogsAndMonkeysStageInfo("Pets", true), new InstructionsStageInfo("The end", "Done"));
        Assert.IsType<MatrixReasoningEngine>(scene.ActivePanel);
        // The constructor arguments appear as settings: the first true as a shown tutorial, false
        // as a hidden ending score, and 2 as the form number.
        Assert.Equal("Matrix Reasoning\nForm Number: 2\nTutorial: Shown\nEnding Score: Hidden", Find<Text>("Settings").text);
        Click("Done");
        Assert.IsType<DogsAndMonkeysEngine>(scene.ActivePanel);
        Assert.Equal("Dogs and Monkeys\nEnding Score: Shown", Find<Text>("Settings").text);
        Click("Done");
        Assert.Equal("The end", Find<Text>("Header").text);
        Click("Continue");

        // Quit, once confirmed, aborts the battery.
        Click("Run Battery");
        Click("Quit");
        Click("Yes");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void SpatialReleaseGridPlaysOnGoAndScoresTheColourAndNumber()
    {
        using StandInServer server = new StandInServer(0);
        Download(server, "CRM Corpus");
        SpatialReleaseStimulus stimulus = new SpatialReleaseStimulus();
        AssessmentInfo assessment = NewAssessment("Grid", new CRMGrid(), stimulus);
        ((CRMGrid)assessment.TaskConfiguration).AutoAdvance = false;
        TargetCRMTrack target = (TargetCRMTrack)stimulus.TargetProperties;
        target.ColorSelection = Group(target, new FixedColorSelection(), x => x.SelectionColor = SelectionColor.Red);
        target.NumberSelection = Group(target, new FixedNumberSelection(), x => x.SelectionNumber = SelectionNumber._8);
        stimulus.MaskingTrackA = Group(stimulus, new DisabledMaskingTrack());
        stimulus.MaskingTrackB = Group(stimulus, new DisabledMaskingTrack());
        Run(new LocalAssessmentStageInfo(assessment), new InstructionsStageInfo("The end", "Done"));
        Assert.IsType<SpatialReleaseEngine>(scene.ActivePanel);

        foreach (bool correct in new[] { true, false })
        {
            RunUntil(() => Find<Button>("Go").interactable);
            int played = scene.ClipPlayer.Played.Count;
            Click("Go");
            // Go plays exactly one clip, and the answer grid is not interactable while it plays.
            RunUntil(() => scene.ClipPlayer.Played.Count == played + 1);
            Assert.False(Find<Button>("Red 8").interactable);
            RunUntil(() => !scene.ClipPlayer.IsPlaying);
            Assert.NotEmpty(scene.ClipPlayer.Played[played].samples);
            Click(correct ? "Red 8" : "Blue 3");
            Assert.Equal(correct ? "Correct" : "Incorrect", Find<Text>("Feedback").text);
        }

        RunUntil(() => scene.ActivePanel is InstructionsPanelUI);
        JsonObject[] lines = ReadLog();
        Assert.Equal(new[] { ("Red", 8.0, "Red", 8.0, true), ("Red", 8, "Blue", 3, false) }, lines.Skip(1).Take(2).Select(x =>
            (x["TargetColor"].AsString, x["TargetNumber"].AsNumber, x["Color"].AsString, x["Number"].AsNumber, x["Correct"].AsBoolean)));
        Assert.Equal(4, lines.Length);
        Assert.NotNull(lines[3]["Thresholds"].AsJsonObject);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void DichoticSentencesPlayTwoSentencesAndScoreTwoAnswers()
    {
        using StandInServer server = new StandInServer(0);
        Download(server, "Dichotic Sentences");
        Run(new LocalAssessmentStageInfo(NewAssessment("Sentences", new DSITask(), new DichoticSentencesStimulus())),
            new InstructionsStageInfo("The end", "Done"));
        Assert.IsType<DichoticSentencesTaskEngine>(scene.ActivePanel);

        List<int[]> played = new List<int[]>();
        foreach (bool correct in new[] { true, false })
        {
            RunUntil(() => scene.ClipPlayer.Played.Count == played.Count + 1 && !scene.ClipPlayer.IsPlaying);
            played.Add(Sentences(scene.ClipPlayer.Played[played.Count]));
            // The wrong answer is the lowest sentence index not among this trial's two targets.
            int other = Enumerable.Range(0, 6).Except(played[^1]).First();
            Click($"Sentence {played[^1][0] + 1}");
            // Each chosen sentence button is disabled after its click, so the same sentence cannot
            // be picked twice.
            Assert.False(Find<Button>($"Sentence {played[^1][0] + 1}").interactable);
            Click($"Sentence {(correct ? played[^1][1] : other) + 1}");
            Assert.Equal(correct ? "Correct" : "Incorrect", Find<Text>("Feedback").text);
        }

        RunUntil(() => scene.ActivePanel is InstructionsPanelUI);
        JsonObject[] lines = ReadLog();
        Assert.Equal(4, lines.Length);
        // The log's target lists are compared sorted, because Sentences returns them in ascending
        // order.
        Assert.Equal(played, lines.Skip(1).Take(2).Select(x => x["Targets"].AsJsonArray.Select(y => (int)y.AsNumber).OrderBy(y => y).ToArray()));
        Assert.Equal(new[] { true, false }, lines.Skip(1).Take(2).Select(x => x["Correct"].AsBoolean));
        Assert.Empty(exceptions);
    }

    [Fact]
    public void StepScriptsAreCheckedBeforeTheRunAndAFailingOneEndsOnlyItsAssessment()
    {
        GapDetectionStimulus stimulus = new GapDetectionStimulus();
        AssessmentInfo assessment = NewAssessment("Steps", new FourInterval(), stimulus);
        ControlledGapDuration gap = Group(stimulus, new ControlledGapDuration());
        stimulus.GapDuration = gap;
        SimpleStaircaseDoubleParameterTemplate template = Group(gap, new SimpleStaircaseDoubleParameterTemplate(gap));
        gap.ParameterTemplate = template;
        template.AlgorithmSlot = StaircaseParameter.StaircaseParameter;
        // The step script lacks its closing semicolon: column 55 is just past the closing brace.
        ScriptedDoubleSteps steps = Group(template, new ScriptedDoubleSteps(), x => x.Script = "List<double> GetStepValues() => new List<double> { 8 }");
        template.StepTemplate = steps;

        Run(new LocalAssessmentStageInfo(assessment));
        // Scripts are parsed before the run starts. The dialog names the position, and OK
        // dismisses it without running.
        Assert.Contains("line 1 column 55", Find<Text>("Body").text);
        Click("OK");

        // The variable the step script reads is asked for first; with 0 the script gives no steps.
        steps.Script = "extern double start;\nList<double> GetStepValues() => start > 0 ? new List<double> { start } : new List<double>();";
        Run(new LocalAssessmentStageInfo(assessment), new InstructionsStageInfo("The end", "Done"));
        // Run shows a prompt for the extern start, and submitting 0 makes the script return an
        // empty list.
        Type("start", "0");
        Click("Submit");
        // The failure ends only this assessment, shown as a break. Skip Break and Confirm then
        // move on to the next stage.
        Assert.Equal("Script Runtime Error: Battery stage \"Steps\" failed with error: GetStepValues returned no values.", Find<Text>("BreakText").text);
        Click("Skip Break");
        Click("Confirm");
        Assert.Equal("The end", Find<Text>("Header").text);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void AssessmentWithNoStimuliRunsSilentTrialsToItsEnd()
    {
        // With no stimuli, each trial still records four clips, but every sample in them is zero.
        Run(new LocalAssessmentStageInfo(NewAssessment("Silent", new FourInterval())), new InstructionsStageInfo("The end", "Done"));
        for (int trial = 0; trial < 2; trial++)
        {
            int played = scene.ClipPlayer.Played.Count;
            RunUntil(() => scene.ClipPlayer.Played.Count == played + 4 && !scene.ClipPlayer.IsPlaying);
            Assert.All(scene.ClipPlayer.Played.Skip(played).SelectMany(x => x.samples), x => Assert.Equal(0, x));
            Click("Alt1");
        }
        RunUntil(() => Find<Text>("Header")?.text == "The end");
        // Four log lines are the header, the two default trials and the closing line.
        Assert.Equal(4, ReadLog().Length);
        Assert.Empty(exceptions);
    }
}
