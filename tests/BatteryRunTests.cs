/*
 * Runs saved batteries from the manage screen and follows them stage by stage through the scene.
 * Each test first stores its batteries with Save, then logs in with OpenManage, then picks and
 * starts a battery with Run. The tests cover storing every stage kind, batteries that are refused
 * before they start, the volume warning and the prompt for missing script variables, stages
 * playing in order with the report written to disk, sub-batteries and stage failures, and a script
 * value that reaches a report plot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGC.Audio.Visualization;
using BGC.Reports;
using BGC.Scripting;
using Example;
using Serialization;
using Stimuli;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class BatteryRunTests : SceneTests
{
    /// <summary>
    /// Reads "age", which an earlier stage or the Unsatisfied Variables screen must supply, and
    /// sets the global "twice" that report stages display; for example, age 21 gives 42.
    /// </summary>
    private const string Double = "extern int age;\nglobal int twice;\nvoid Run() { twice = age * 2; }";

    private static void Save(string name, params BatteryStageInfo[] stages)
    {
        BatteryInfo battery = new BatteryInfo(name);
        battery.batteryStages.AddRange(stages);
        // Requiring SavedNew makes a test fail at once if a battery of that name is already
        // stored.
        Assert.Equal(SaveDataResult.SavedNew, BatterySerialization.AddBattery(battery));
    }

    private string Header => Find<Text>("Header").text;

    private void OpenManage()
    {
        Type("UserName", "tester");
        Click("Continue");
        Click("Assessments");
    }

    private void Run(string battery)
    {
        Dropdown batteries = Find<Dropdown>("Battery");
        // Selects the battery by the text of its dropdown option and not by its position.
        batteries.value = batteries.options.FindIndex(x => x.text == battery);
        Click("Run Battery");
    }

    [Fact]
    public void EveryStageKindSurvivesTheStore()
    {
        // One stage of each kind, listed in the order of the BatteryStageType values.
        BatteryStageInfo[] stages =
        {
            new SubBatteryStageInfo("Warm-up", "Inner"),
            new ConditionalSubBatteryStageInfo("Adults", "Adults", "bool RunBattery() { return true; }"),
            new SharedAssessmentStageInfo("Gaps"),
            new LocalAssessmentStageInfo(new AssessmentInfo { Name = "Local" }),
            new BreakStageInfo(5, "Rest", true, false),
            new InputStageInfo("About you", "Enter", new[] { new InputStageElement("Age", typeof(string), "age") }),
            new SurveyStageInfo("Mood", "Today", "How do you feel?", "Bad", "Good", "mood"),
            new ReportStageInfo("Results", "Body", new[] { new ReportStageElement("Twice", typeof(string), "twice") }),
            new ScriptStageInfo("Double", Double),
            new InstructionsStageInfo("Welcome", "Listen"),
            new VisualizationStageInfo(new AssessmentInfo { Name = "Shown" }),
            new MatrixReasoningStageInfo("Matrices", true, false, 2),
            new DogsAndMonkeysStageInfo("Pets", true),
        };
        Save("All", stages);
        // Snapshot of the stored battery's JSON, used to check the reloaded copy.
        string text = BatterySerialization.GetBattery("All").Serialize().ToString();

        // Moving the data folder away and back makes the store read the file again.
        PlayerLoop.PersistentDataPath = Path.Combine(folder, "elsewhere");
        // Pointed at a new, empty folder, the store lists no batteries, so switching back makes it
        // load "All" from its file again.
        Assert.Empty(BatterySerialization.GetBatteryNames());
        PlayerLoop.PersistentDataPath = folder;
        BatteryInfo loaded = BatterySerialization.GetBattery("All");

        // Because the expected list is built from the enum itself, this fails if a stage type is
        // added to the enum without a matching stage here, or if one comes back as another type.
        Assert.Equal(Enum.GetValues<BatteryStageType>().Except(new[] { BatteryStageType.AssessmentNotFound, BatteryStageType.MAX }),
            loaded.batteryStages.Select(x => x.StageType));
        Assert.Equal(stages.Select(x => x.DisplayText), loaded.batteryStages.Select(x => x.DisplayText));
        Assert.Equal(text, loaded.Serialize().ToString());

        loaded.Standard = true;
        // A Standard battery is refused with OverwriteLocked even when overwriting is asked for.
        Assert.Equal(SaveDataResult.OverwriteLocked, BatterySerialization.AddBattery(loaded, overwrite: true));
    }

    [Fact]
    public void FaultyBatteriesShowTheirModalAndNothingRuns()
    {
        Save("Empty");
        // LoopA and LoopB name each other as sub-batteries, so the loop has to be caught before
        // LoopA's first stage, the break, is played.
        Save("LoopA", new BreakStageInfo(2, "A", true, true), new SubBatteryStageInfo("Back", "LoopB"));
        Save("LoopB", new SubBatteryStageInfo("Again", "LoopA"));
        Save("BadScript", new ScriptStageInfo("Bad", "void Run() { int x = ; }"));
        // One script declares "level" as an int and the other reads it as a string, so the two
        // disagree on its type.
        Save("TwoTypes", new ScriptStageInfo("Set", "global int level;\nvoid Run() { level = 3; }"),
            new ScriptStageInfo("Read", "extern string level;\nvoid Run() { }"));
        OpenManage();
        // If the session number is unchanged at the end, none of the four refused batteries
        // started a run.
        int session = SettingsMenu.SessionNumber;

        foreach ((string battery, string title, string body) in new[]
        {
            ("Empty", "Invalid Battery", "no stages"),
            ("LoopA", "Battery Loop Error", "circular loop"),
            ("BadScript", "Parsing Error", "line 1 column 22"),
            ("TwoTypes", "Parsing Error", "\"level\""),
        })
        {
            Run(battery);
            Assert.Equal(title, Find<Text>("Title").text);
            Assert.Contains(body, Find<Text>("Body").text);
            // After each error is acknowledged, the manage screen must be back so the next battery
            // can be run.
            Click("OK");
            Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        }
        Assert.Equal(session, SettingsMenu.SessionNumber);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void LowVolumeWarningThenUnsatisfiedVariablesComeFirst()
    {
        // The value 0.5 is taken as the device volume, which makes the run open with the Volume
        // Warning screen.
        Environment.SetEnvironmentVariable("DEVICE_VOLUME", "0.5");
        Save("Double", new ScriptStageInfo("Double", Double));
        OpenManage();
        Run("Double");

        Assert.IsType<InstructionsPanelUI>(scene.ActivePanel);
        Assert.Equal("Volume Warning", Header);
        Click("Continue");
        // No stage before the script supplies "age", so the run asks for it on a screen that holds
        // one input field per missing variable.
        Assert.Equal("Unsatisfied Variables", Header);
        Assert.NotNull(Find<InputField>("age"));
        Click("Quit");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void StagesPlayInOrderAndTheReportIsSaved()
    {
        Save("Morning",
            new BreakStageInfo(2, "Get ready", true, true),
            new InstructionsStageInfo("Welcome", new InstructionsUIElement[] { new InstructionsUIImageElement("arrow"), new InstructionsUIImageElement("missing") }),
            new InputStageInfo("About you", "", new[] { new InputStageElement("Age", typeof(string), "age") }),
            new ScriptStageInfo("Double", Double),
            new ReportStageInfo("Results", "", new[] { new ReportStageElement("Twice your age", typeof(string), "twice") }),
            new SurveyStageInfo("Mood", "Mood", "How do you feel?", "Bad", "Good", ""));
        // Gives the instructions panel one 1-by-1 texture named "arrow", so of the stage's two
        // image keys only "arrow" can be found.
        AppScene.Wire(scene.Root.GetComponentInChildren<InstructionsPanelUI>(true), ("images", new List<Texture2D> { new Texture2D(1, 1) { name = "arrow" } }));
        OpenManage();
        Run("Morning");

        Assert.Equal("Get ready", Find<Text>("BreakText").text);
        // The 2-second break ends by itself, and 180 frames are enough to move on to the
        // instructions.
        scene.RunFrames(3 * 60);
        Assert.Equal("Welcome", Header);
        InstructionsStageInfo instructions = (InstructionsStageInfo)BatterySerialization.GetBattery("Morning").batteryStages[1];
        // The lookup results are written back to the stored stage object, so the flags can be read
        // from the store.
        Assert.Equal(new[] { true, false }, instructions.instructionsElements.Select(x => ((InstructionsUIImageElement)x).imageFound));
        // The image whose key was not found still gets an Image in the panel.
        Assert.NotNull(Find<Image>("missing"));
        Click("Continue");

        // The input stage takes the type the script reads it as: a value that is no int is refused.
        Type("age", "21.5");
        Click("Submit");
        Assert.Equal("Invalid Input", Find<Text>("Title").text);
        Click("OK");
        Type("age", "21");
        Click("Submit");
        // 21 times 2 gives 42; the script stage shows no panel of its own, so the report comes
        // next.
        Assert.Equal("Twice your age: 42", Find<Text>("twice").text);
        Click("Continue");

        Assert.Equal("How do you feel?", Find<Text>("Question").text);
        // Submit stays disabled until an answer is chosen.
        Assert.False(Find<Button>("Submit").interactable);
        Click("2");
        Click("4");
        // Choosing 4 after 2 clears 2, so only one answer is held at a time.
        Assert.Equal(new[] { false, true }, new[] { Find<Toggle>("2").isOn, Find<Toggle>("4").isOn });
        Click("Submit");

        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        // Finishing the last stage returns to the manage screen and leaves exactly one report file
        // in the user's report folder, which holds the value under its label.
        Assert.Contains("\"Twice your age\": 42", File.ReadAllText(Directory.GetFiles(ReportElement.ReportDirectory("tester")).Single()));
        Assert.Empty(exceptions);
    }

    [Fact]
    public void SubBatteriesPlayInPlaceAndFailuresShowBreaks()
    {
        Save("Inner", new InstructionsStageInfo("Inner stage", "From the sub-battery"));
        Save("Adults", new InstructionsStageInfo("Adults only", "You are an adult"));
        Save("Nested",
            new InputStageInfo("Age", "", new[] { new InputStageElement("Age", typeof(string), "age") }),
            new SubBatteryStageInfo("Warm-up", "Inner"),
            new ConditionalSubBatteryStageInfo("Grown-ups", "Adults", "extern int age;\nbool RunBattery() { return age >= 18; }"),
            new SubBatteryStageInfo("Gone", "Nowhere"),
            new ScriptStageInfo("Crash", "void Run() { int[] none = new int[0]; none[1] = 2; }"),
            new InstructionsStageInfo("The end", "Done"));
        OpenManage();

        Run("Nested");
        // Age 30 makes the conditional script return true, so "Adults" plays after "Inner".
        Type("age", "30");
        Click("Submit");
        Assert.Equal("Inner stage", Header);
        Click("Continue");
        Assert.Equal("Adults only", Header);
        Click("Continue");
        // "Gone" names a battery that does not exist, so the run shows a break that explains this
        // instead of stopping.
        Assert.Contains("Missing SubBattery", Find<Text>("BreakText").text);
        scene.RunFrames(6 * 60 + 5);
        Click("Continue");
        // Writing to index 1 of an empty array fails at run time, and this failure is also shown
        // as a break, which is skipped here.
        Assert.Contains("Script Runtime Error", Find<Text>("BreakText").text);
        Click("Skip Break");
        Click("Confirm");
        Assert.Equal("The end", Header);
        Click("Continue");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);

        Run("Nested");
        // With age 12 the condition is false, so "Adults" is passed over and the missing
        // sub-battery comes right after "Inner".
        Type("age", "12");
        Click("Submit");
        Assert.Equal("Inner stage", Header);
        Click("Continue");
        Assert.Contains("Missing SubBattery", Find<Text>("BreakText").text);
        // Quitting from the break, and confirming, ends the run early.
        Click("Quit");
        Click("Confirm");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void SurveyAnswerReachesItsKey()
    {
        Save("Mood", new SurveyStageInfo("Mood", "Mood", "How do you feel?", "Bad", "Good", "mood"),
            new ReportStageInfo("Results", "", new[] { new ReportStageElement("Mood", typeof(string), "mood") }));
        OpenManage();
        Run("Mood");

        Assert.IsType<SurveyPanelUI>(scene.ActivePanel);
        // The chosen answer, 3, is stored under the survey's output key "mood", which the report
        // then shows.
        Click("3");
        Click("Submit");
        Assert.Equal("Mood: 3", Find<Text>("mood").text);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void ScriptFillsAReportPlotAndTheReportRecordsWhatItShows()
    {
        // The script fills a three-point curve and a score, which the report stage reads through
        // the keys "curve" and "score".
        Save("Plots", new ScriptStageInfo("Curve", "global List<PlotPoint> curve;\nglobal double score;\n" +
                "void Run() { curve = new List<PlotPoint> { new PlotPoint(0, 0), new PlotPoint(1, 2), new PlotPoint(2, 1) }; score = 3.5; }"),
            new ReportStageInfo("Results", "", new[]
            {
                new ReportStageElement("Curve", typeof(List<PlotPoint>), "curve"),
                new ReportStageElement("Score", typeof(string), "score"),
            }));
        OpenManage();
        Run("Plots");

        Assert.Equal(new[] { "Curve: plot of 3 points", "Score: 3.5" }, new[] { "curve", "score" }.Select(x => Find<Text>(x).text));
        Texture2D plot = (Texture2D)Find<RawImage>("curve plot").texture;
        // The points (0,0), (1,2) and (2,1) fill the x and y ranges 0 to 2, so they fall on the
        // bottom-left pixel, the top middle pixel and the middle of the right edge.
        Assert.Equal(Color.black, plot.GetPixel(0, 0));
        Assert.Equal(Color.black, plot.GetPixel(plot.width / 2, plot.height - 1));
        Assert.Equal(Color.black, plot.GetPixel(plot.width - 1, plot.height / 2));

        Click("Continue");
        // Continue ends the battery, and the saved report records the score it showed.
        Assert.Contains("\"Score\": 3.5", File.ReadAllText(Directory.GetFiles(ReportElement.ReportDirectory("tester")).Single()));
        Assert.Empty(exceptions);
    }
}
