/*
 * Drives the example scene's assessment editor with console commands, as a user would, and checks
 * both the controls on screen and what the serialization layer stores afterwards. Every test
 * reaches the assessment management panel through ToManage, then sends batches of commands through
 * the hiding Do, which fails as soon as any exception was recorded during a batch. Find and Text
 * read controls by name and fail when the control is absent, while ModalTitle reads whichever
 * modal is open. Results are checked by reading shared assessments and batteries back from
 * AssessmentSerialization and BatterySerialization, sometimes by comparing their serialized JSON
 * text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGC.Audio;
using Example;
using Serialization;
using Stimuli;
using Stimuli.GapDetection;
using Stimuli.Transforms;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>The assessment editor, driven as a user does: console commands on the example's scene.</summary>
public class AssessmentEditorTests : SceneTests
{
    public AssessmentEditorTests() : base(errors: true)
    {
    }

    /// <summary>As the base's Do, then no exception (nor error) may have been logged.</summary>
    private new void Do(params string[] commands)
    {
        // The whole batch runs first, so the exceptions check covers everything the batch
        // triggered without naming which command caused it.
        base.Do(commands);
        Assert.Empty(exceptions);
    }

    /// <summary>As the base's Find, but the control must exist.</summary>
    private new T Find<T>(string name) where T : class => Assert.IsAssignableFrom<T>(base.Find<T>(name));

    private string Text(string field) => Find<InputField>(field).text;

    /// <summary>
    /// Looked up through SceneConsole rather than Find, so it reads the title of whatever modal is
    /// currently open.
    /// </summary>
    private string ModalTitle => SceneConsole.Find<Text>(scene, "Title").text;

    /// <summary>
    /// Each click acts on the panel the previous one opened, so these three commands only work in
    /// this order.
    /// </summary>
    private void ToManage() => Do("type UserName tester", "click Continue", "click Assessments");

    [Fact]
    public void NewSharedAssessmentIsEditedSavedAndLoadedBack()
    {
        ToManage();
        // A new assessment opens the settings panel holding the attribute defaults: a 250 ms
        // interstimulus interval, the Four Interval task and feedback shown.
        Do("type NewAssessmentName Gaps", "click New Assessment");
        Assert.IsType<AssessmentSettingsUI>(scene.ActivePanel);
        Assert.Equal("250", Text("InterstimulusInterval"));
        Dropdown task = Find<Dropdown>("Task");
        Assert.Equal("Four Interval", task.options[task.value].text);
        Assert.True(Find<Toggle>("DisplayFeedback").isOn);

        // Numbers keep the declared range (0..10000 ms); text that is no number is refused.
        Do("type InterstimulusInterval 20000", "type FeedbackDuration abc", "click CartoonVersion");
        Assert.Equal("10000", Text("InterstimulusInterval"));
        Assert.Equal("250", Text("FeedbackDuration"));
        Do("select Stimuli Gap In Noise Detection", "click Add Stimuli", "click Stimuli");
        Assert.Equal("Gap In Noise Detection", Find<Dropdown>("Stimulus").options.Single().text);
        Assert.Equal("4", Text("GapDuration"));
        Do("select GapDuration Roving", "type GapDurationLowerBound 3", "select GenerationFrequency Interval");
        // Adding a transform brings in a level regulator whose presentation level of 65 is stored
        // as a FixedStimulusLevel.
        Do("click Transforms", "click Add Transforms", "type PresentationLevel 65", "click Algorithm");
        Dropdown algorithm = Find<Dropdown>("Algorithm");
        Assert.NotEqual("None", algorithm.options[algorithm.value].text);

        // The first save of a new shared name reports Assessment Saved, and saving again under the
        // same name asks to overwrite.
        Do("click Save");
        Assert.Equal("Assessment Saved", ModalTitle);
        Do("click OK", "click Save");
        Assert.Equal("Overwrite Assessment?", ModalTitle);
        Do("click Overwrite", "click OK", "click Done");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);

        AssessmentInfo saved = AssessmentSerialization.GetSharedAssessment("Gaps");
        Assert.Equal(10000.0, ((FourInterval)saved.TaskConfiguration).InterStimulusInterval);
        Assert.True(((FourInterval)saved.TaskConfiguration).CartoonVersion);
        RovingGapDuration gap = Assert.IsType<RovingGapDuration>(((GapDetectionStimulus)saved.StimulusCollection.Stimuli.Single()).GapDuration);
        Assert.Equal(GenerationPhase.Interval, gap.GenerationPhase);
        Assert.Equal(3.0, ((BoundedRovingRange)gap.RovingRange).LowerBound);
        Assert.Equal(65.0, ((FixedStimulusLevel)((LevelRegulatorTransform)saved.StimulusCollection.TransformCollection.Transforms.Single()).StimulusLevel).Value);

        // Removing the stimulus and pressing Done without saving raises Unsaved Changes; Cancel
        // leaves without storing, so the stored assessment keeps its single stimulus.
        Do("select Assessment Gaps", "click Edit Assessment", "click Stimuli");
        Assert.Equal("3", Text("GapDurationLowerBound"));
        Do("click General", "click GapInNoiseDetection/Remove", "click Done");
        Assert.Equal("Unsaved Changes", ModalTitle);
        Do("click Cancel");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        Assert.Single(AssessmentSerialization.GetSharedAssessment("Gaps").StimulusCollection.Stimuli);
    }

    /// <summary>A field bound to a variable in the editor is checked when the battery holding the assessment runs.</summary>
    [Fact]
    public void BoundFieldsGoThroughTheBatteryCheck()
    {
        // The battery names a shared stage before any assessment called Ripples exists; the editor
        // creates that assessment afterwards.
        BatteryInfo battery = new BatteryInfo("Morning", "");
        battery.batteryStages.Add(new SharedAssessmentStageInfo("Ripples"));
        BatterySerialization.AddBattery(battery);
        ToManage();
        Do("type NewAssessmentName Ripples", "click New Assessment", "select Stimuli STM (Chi)", "click Add Stimuli");
        // Clicking CarrierSpacingVariable binds the field to a battery variable but leaves its key
        // empty, and saving does not stop this.
        Do("click Transforms", "click Add Transforms", "click Stimuli", "click CarrierSpacingVariable", "click Save", "click OK", "click Done");

        // Running the battery checks its variables, and the empty key surfaces as a Parsing Error
        // whose body names the field path.
        Do("click Run Battery");
        Assert.Equal("Parsing Error", ModalTitle);
        Assert.Contains("ComponentDistribution.CarrierSpacing", SceneConsole.Find<Text>(scene, "Body").text);
        Do("click OK", "select Assessment Ripples", "click Edit Assessment", "click Stimuli");
        Assert.True(Find<Toggle>("CarrierSpacingVariable").isOn);
        // The name now exists, hence Overwrite; with the key set, the next run gets past the check
        // to the input panel.
        Do("type CarrierSpacingKey spacing", "click Save", "click Overwrite", "click OK", "click Done");

        Do("click Run Battery");
        Assert.IsType<InputPanelUI>(scene.ActivePanel);
    }

    [Fact]
    public void LocalStageIsEditedInPlaceAndExported()
    {
        ToManage();
        Do("click New Battery", "type BatteryName Morning", "click Add Stage", "type StageName Gaps", "click Submit");
        // The assessment lives inside the battery's local stage, so Save reports Assessment
        // Updated rather than Assessment Saved.
        Do("click Edit Stage", "type FeedbackDuration 300", "click Save");
        Assert.Equal("Assessment Updated", ModalTitle);
        Do("click OK", "click Done");
        Assert.IsType<BatteryCustomizationUI>(scene.ActivePanel);

        Do("click Local: Gaps", "click Edit Stage");
        Assert.Equal("300", Text("FeedbackDuration"));
        // Export stores the stage's assessment as a shared one under the stage name, and the
        // battery is then saved, so the two serialized forms must match text for text.
        Do("click Export", "click OK", "click Done", "click Save", "click OK");
        AssessmentInfo local = ((LocalAssessmentStageInfo)BatterySerialization.GetBattery("Morning").batteryStages.Single()).Assessment;
        Assert.Equal(300.0, ((FourInterval)local.TaskConfiguration).FeedbackDuration);
        Assert.Equal(local.Serialize().ToString(), AssessmentSerialization.GetSharedAssessment("Gaps").Serialize().ToString());
    }

    /// <summary>Save hands the stage a copy: later edits stay in the editor, and Done asks about them.</summary>
    [Fact]
    public void LocalStageSaveKeepsACopy()
    {
        ToManage();
        Do("click New Battery", "type BatteryName Morning", "click Add Stage", "type StageName Gaps", "click Submit");
        // The first Save hands 777 to the stage; typing 888 afterwards changes only the editor,
        // which is why Done reports unsaved changes.
        Do("click Edit Stage", "type FeedbackDuration 777", "click Save", "click OK", "type FeedbackDuration 888", "click Done");
        Assert.Equal("Unsaved Changes", ModalTitle);
        // After Cancel, the Save and OK store the battery, whose stage must still hold the 777
        // copy.
        Do("click Cancel", "click Save", "click OK");
        AssessmentInfo local = ((LocalAssessmentStageInfo)BatterySerialization.GetBattery("Morning").batteryStages.Single()).Assessment;
        Assert.Equal(777.0, ((FourInterval)local.TaskConfiguration).FeedbackDuration);
    }

    /// <summary>MultiBurst builds its target first: both clips are plotted, and each saved WAV is its own clip.</summary>
    [Fact]
    public void MultiBurstVisualizationShowsAndSavesTargetAndStandard()
    {
        ToManage();
        // Ten 60 ms chords with onsets 100 ms apart last 9 × 100 + 60 = 960 ms, the length both
        // labels report.
        Do("type NewAssessmentName Bursts", "click New Assessment", "select Stimuli MultiBurst", "click Add Stimuli", "click Visualize", "click Continue");
        Assert.StartsWith("Target: 0.960 s", Find<Text>("Target").text);
        Assert.StartsWith("Standard: 0.960 s", Find<Text>("Standard").text);
        // Save writes the clip on display; selecting Standard changes it, so the second Save
        // writes the other file, read back in Tone.
        Do("click Save", "select Stimulus Standard", "click Save");

        // The target tone (1 kHz, on the default grid 1001.19 Hz) in each of the ten 60 ms chords, 100 ms apart;
        // the standard's maskers only now and then fall on that tone.
        double[] Tone(string clip)
        {
            // Only the first channel of the interleaved samples is kept; chord k starts at k ×
            // 4410 samples, 100 ms at 44100 Hz, and spans 2646 samples, 60 ms.
            Assert.True(WaveEncoding.LoadFile(Path.Combine(folder, "Stimuli", $"Bursts {clip}.wav"), out int channels, out float[] samples));
            float[] left = Enumerable.Range(0, samples.Length / channels).Select(i => samples[channels * i]).ToArray();
            return Enumerable.Range(0, 10).Select(chord => Amplitude(left, chord * 4410, 2646, 1001.19)).ToArray();
        }
        // Comparing minima requires every target chord to carry the tone, while the weakest
        // standard chord must fall more than five times lower.
        Assert.True(Tone("Target").Min() > 5 * Tone("Standard").Min());
    }

    /// <summary>The battery editor opens a bare assessment for a shared stage whose file is missing: its parts are offered as "None".</summary>
    [Fact]
    public void MissingSharedAssessmentOpensWithEmptyChoices()
    {
        BatteryInfo battery = new BatteryInfo("Morning", "");
        battery.batteryStages.Add(new SharedAssessmentStageInfo("Lost"));
        BatterySerialization.AddBattery(battery);
        ToManage();
        Do("click Edit Battery", "click Shared: Lost", "click Edit Stage");
        Dropdown task = Find<Dropdown>("Task");
        Assert.Equal("None", task.options[task.value].text);
        // With no task chosen, the task's fields are not created, so SceneConsole.Find is used
        // here because Find would fail on the missing control.
        Assert.Null(SceneConsole.Find<InputField>(scene, "InterstimulusInterval"));

        Do("select Task Three Interval", "type InterstimulusInterval 100", "select TestingFeatures Testing Features", "click Save", "click OK");
        AssessmentInfo saved = AssessmentSerialization.GetSharedAssessment("Lost");
        Assert.Equal(100.0, Assert.IsType<ThreeInterval>(saved.TaskConfiguration).InterStimulusInterval);
        Assert.True(saved.TestingFeatures.GetDisplayFeedback());
    }
}
