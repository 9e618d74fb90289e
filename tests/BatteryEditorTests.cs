/*
 * Drives the battery editor through console commands ("click", "type", "select") on a scene that
 * is built only after a battery named Morning, holding a break and an instructions stage, has been
 * saved to the store. Three helpers read the editor back. StageLabels gives the rows of the Stages
 * list in display order, ModalTitle gives the open dialog's title, and EditorStages gives the
 * private stage list behind the rows. The tests open new and saved batteries, add each kind of
 * stage, edit, move and remove stages, save with name and overwrite checks, and test one stage
 * alone. Each test ends by asserting that no exception was recorded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BGC.Audio.Visualization;
using Serialization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The battery editor driven as a console user drives it: commands on the visible controls.</summary>
public class BatteryEditorTests : SceneTests
{
    /// <summary>The scene starts on the manage screen, with a battery saved before it was built.</summary>
    public BatteryEditorTests() : base(build: false)
    {
        // The battery is stored before Build, which is why the base constructor is told not to
        // build: once the scene is built, the manage screen already lists Morning, and the first
        // test edits it without selecting it.
        BatteryInfo morning = new BatteryInfo("Morning", "Warm-up");
        morning.batteryStages.Add(new BreakStageInfo(5, "Rest", true, true));
        morning.batteryStages.Add(new InstructionsStageInfo("Welcome", "Listen."));
        BatterySerialization.AddBattery(morning);
        Build();
        // Logs in as "tester" and goes to the manage screen, where the Edit Battery and New
        // Battery buttons live.
        Do("type UserName tester", "click Continue", "click Assessments");
    }

    private string[] StageLabels()
    {
        // The first child of the viewport holds one child per stage row, and iterating a Transform
        // walks its children in sibling order, so the labels come back in the order shown; each
        // label is the first Text found under its row.
        Transform content = Find<ScrollRect>("Stages").viewport.GetChild(0);
        return content.Cast<Transform>().Select(x => x.GetComponentInChildren<Text>().text).ToArray();
    }

    /// <summary>
    /// Returns null rather than reading the Title text when the modal is hidden, so
    /// Assert.Null(ModalTitle()) means that no dialog is open.
    /// </summary>
    private string ModalTitle() => scene.Modal.gameObject.activeSelf ? Find<Text>("Title").text : null;

    /// <summary>
    /// Reads the panel's private field by reflection, so it only works while a
    /// BatteryCustomizationUI is the active panel; it checks the stage objects themselves, which
    /// the labels cannot show.
    /// </summary>
    private List<BatteryStageUIInfo> EditorStages() => (List<BatteryStageUIInfo>)typeof(BatteryCustomizationUI)
        .GetField("batteryStageInfoList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scene.ActivePanel);

    [Fact]
    public void OpensNewAndSavedBatteries()
    {
        Do("click Edit Battery");
        Assert.IsType<BatteryCustomizationUI>(scene.ActivePanel);
        Assert.Equal(new[] { "Break: 5 seconds", "Instructions: Welcome" }, StageLabels());
        Assert.Equal("Morning", Find<InputField>("BatteryName").text);

        // With nothing changed, Cancel leaves without the Unsaved Changes prompt, which the null
        // title then confirms.
        Do("click Cancel");
        Assert.Null(ModalTitle());
        Do("click New Battery");
        Assert.Empty(StageLabels());
        Assert.Equal("", Find<InputField>("BatteryName").text);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void AddsEveryKindOfStageThenEditsMovesAndRemoves()
    {
        (string kind, string[] commands, string label)[] kinds =
        {
            ("New Auditory Assessment", new[] { "type StageName Tones" }, "Local: Tones"),
            ("New Auditory Assessment", new[] { "type StageName Speech", "click AddAsLocal" }, "Shared: Speech"),
            ("Shared Assessment", new[] { "select Assessment Speech" }, "Shared: Speech"),
            ("Clone Battery Stage", new[] { "select Battery Morning", "select Stage Instructions: Welcome" }, "Instructions: Welcome"),
            ("SubBattery", new[] { "type StageName Warmup" }, "SubBattery: Warmup (Morning)"),
            ("Conditional SubBattery", new[] { "type StageName Gate", "type Script bool RunBattery() { return true; }" }, "Conditional SubBattery: Gate (Morning)"),
            ("Instructions Screen", new[] { "type WindowName Intro", "click Add Text" }, "Instructions: Intro"),
            ("Likert Scale Question", new[] { "type BatteryStageLabel Mood", "type OutputKey mood" }, "Survey: Mood"),
            ("Input Values Screen", new[] { "click Add Input", "type Key age" }, "Input: Input Window"),
            ("Script Stage", new[] { "type ScriptName Tally", "type Script void Run() { }" }, "Script: Tally"),
            ("Break", new[] { "type Duration 65" }, "Break: 1 minutes 5 seconds"),
            ("Report Screen", new[] { "click Add Plot", "type Key curve" }, "Report: Results"),
            ("Cognitive: Dogs And Monkeys", new string[0], "Dogs And Monkeys: Dogs & Monkeys"),
            ("Cognitive: UCMRT", new[] { "type FormNumber 2" }, "Matrix Reasoning: UCMRT")
        };
        // Each tuple names the stage type to pick, the commands that fill that stage's dialog, and
        // the label the new row must show. Rows are appended in this order, so row indices later
        // match tuple indices (Break is 10, Report 11).
        Do("click New Battery");
        foreach ((string kind, string[] commands, string label) in kinds)
        {
            Do("click Add Stage", "select StageType " + kind);
            Do(commands);
            Do("click Submit");
            // A new stage goes to the end of the list, so the last label is the one just added;
            // for Break, a Duration of 65 shows as 1 minute and 5 seconds.
            Assert.Equal(label, StageLabels().Last());
        }
        Assert.Equal(kinds.Length, StageLabels().Length);
        // The second entry ends up as a shared stage, so "Speech" is stored as a shared
        // assessment, and this is what lets the third entry select it by name.
        Assert.NotNull(AssessmentSerialization.GetSharedAssessment("Speech"));
        List<BatteryStageUIInfo> stages = EditorStages();
        // Row 3 is the stage cloned from Morning's instructions, so its first element must carry
        // the saved text "Listen.", not just the label.
        Assert.Equal("Listen.", ((InstructionsUITextElement)((InstructionsStageInfo)stages[3].StageInfo).instructionsElements[0]).text);
        Assert.Equal("age", ((InputStageInfo)stages[8].StageInfo).inputElements.Single().key);
        ReportStageElement plot = ((ReportStageInfo)stages[11].StageInfo).reportElements.Single();
        Assert.Equal(("curve", typeof(List<PlotPoint>)), (plot.key, plot.type));
        Assert.Equal(2, ((MatrixReasoningStageInfo)stages[13].StageInfo).formNumber);

        // The script lacks the semicolon after "true", so submitting raises the parsing-error
        // modal instead of adding a stage.
        Do("click Add Stage", "select StageType Conditional SubBattery", "type Script bool RunBattery() { return true }", "click Submit");
        Assert.Equal("Parsing Error", ModalTitle());
        Assert.StartsWith("A parsing error occurred on Line 1, Column ", Find<Text>("Body").text);
        // "AddStage/Cancel" qualifies the name so that the command hits the add-stage dialog's
        // Cancel and not the editor's; the stage count stays at fourteen.
        Do("click OK", "click AddStage/Cancel");
        Assert.Equal(kinds.Length, StageLabels().Length);

        // Clicking a row selects it, and Edit Stage, the Move buttons and Remove all act on that
        // selection, which stays on the break throughout.
        Do("click Break: 1 minutes 5 seconds", "click Edit Stage", "type Duration 30", "click Submit");
        Assert.Equal("Break: 30 seconds", StageLabels()[10]);
        Do("click Move Up");
        Assert.Equal(new[] { "Break: 30 seconds", "Script: Tally" }, StageLabels()[9..11]);
        // The break moves up from row 10 to row 9 and then down twice to row 11, which brings
        // Report up to row 10.
        Do("click Move Down", "click Move Down");
        Assert.Equal(new[] { "Report: Results", "Break: 30 seconds" }, StageLabels()[10..12]);
        Do("click Remove");
        Assert.DoesNotContain("Break: 30 seconds", StageLabels());
        // The visible rows and the editor's data list must hold the same stages in the same order
        // after all the moves and the removal.
        Assert.Equal(StageLabels(), EditorStages().Select(x => x.StageInfo.DisplayText));
        Assert.Empty(exceptions);
    }

    [Fact]
    public void SavesWithChecksAndAsksBeforeLosingChanges()
    {
        // Changing the break to 7 seconds and then cancelling must ask before the change is lost.
        Do("click Edit Battery", "click Break: 5 seconds", "click Edit Stage", "type Duration 7", "click Submit", "click Cancel");
        Assert.Equal("Unsaved Changes", ModalTitle());
        // "No" discards the edit, so reopening the editor shows the stored 5-second break.
        Do("click No", "click Edit Battery");
        Assert.Equal("Break: 5 seconds", StageLabels()[0]);

        // A blank name is refused with "Invalid Name" before anything is written.
        Do("type BatteryName  ", "click Save");
        Assert.Equal("Invalid Name", ModalTitle());
        Do("click OK", "type BatteryName Evening", "click Save");
        Assert.Equal("Battery Saved", ModalTitle());
        // Saving again under the same name now finds "Evening" in the store and asks to overwrite
        // it.
        Do("click OK", "click Save");
        Assert.Equal("Overwrite Battery?", ModalTitle());
        Do("click Overwrite");
        Assert.Equal("Battery Saved", ModalTitle());
        Do("click OK", "click Cancel");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        Assert.Contains("Evening", Find<Dropdown>("Battery").options.Select(x => x.text));
        // The saved copy has Morning's two stages, because the 7-second edit was discarded
        // earlier.
        Assert.Equal(2, BatterySerialization.GetBattery("Evening").batteryStages.Count);

        // Marking the stored battery as Standard locks it, so the next save is refused under the
        // same "Invalid Name" title, with a body that names the lock.
        BatterySerialization.GetBattery("Evening").Standard = true;
        Do("select Battery Evening", "click Edit Battery", "click Save");
        Assert.Equal("Invalid Name", ModalTitle());
        Assert.Contains("locked default", Find<Text>("Body").text);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void TestsOneStageAndReturnsToTheEditor()
    {
        // Test Stage plays only the selected stage. The break's third constructor argument makes
        // it end on its own, so running frames past its five seconds brings the editor back with
        // its stage list unchanged.
        Do("click Edit Battery", "click Break: 5 seconds", "click Test Stage");
        Assert.IsType<BreakPanelUI>(scene.ActivePanel);
        scene.RunFrames(6 * 60);
        Assert.IsType<BatteryCustomizationUI>(scene.ActivePanel);
        Assert.Equal(new[] { "Break: 5 seconds", "Instructions: Welcome" }, StageLabels());
        Assert.Empty(exceptions);
    }
}
