/*
 * Builds assessments in code and checks their model: the defaults filled in by
 * BuildPartialPropertyGroup, edits surviving battery JSON and Clone, shared assessments stored on
 * disk, and fields bound to battery variables. NewAssessment gives each test an assessment whose
 * parts hold their defaults and which carries one default stimulus. Components reaches into the
 * component distribution of a Chi STM stimulus. The class belongs to the engine collection, so
 * xUnit never runs it in parallel with the other classes there; this matters because the storage
 * test changes the static PlayerLoop.PersistentDataPath.
 */
using System;
using System.IO;
using System.Linq;
using BGC.Scripting;
using LightJson;
using Serialization;
using Stimuli;
using Stimuli.MultiBurst;
using Stimuli.STM;
using Stimuli.Transforms;
using UnityEngine.StandIn;
using Xunit;

[Collection("engine")]
public class AssessmentTests
{
    private static AssessmentInfo NewAssessment(string name, StimulusBase stimulus)
    {
        AssessmentInfo assessment = new AssessmentInfo { Name = name };
        // The assessment and the stimulus are filled separately, and the stimulus is filled before
        // it is added, so it arrives with its own defaults.
        PropertyGroupExtensions.BuildPartialPropertyGroup(assessment);
        PropertyGroupExtensions.BuildPartialPropertyGroup(stimulus);
        assessment.StimulusCollection.Stimuli.Add(stimulus);
        return assessment;
    }

    private static LogComponentDistribution Components(AssessmentInfo assessment) =>
        (LogComponentDistribution)((ChiSTMStimulus)assessment.StimulusCollection.Stimuli[0]).ComponentDistribution;

    [Fact]
    public void NewAssessmentHoldsTheAttributeDefaults()
    {
        AssessmentInfo assessment = NewAssessment("New", new MultiBurstStim());

        FourInterval task = Assert.IsType<FourInterval>(assessment.TaskConfiguration);
        Assert.Equal(250.0, task.InterStimulusInterval);
        Assert.Equal(TaskType._4I2A, assessment.TaskType);
        Assert.True(assessment.TestingFeatures.GetDisplayFeedback());
        Assert.IsType<Stimuli.Algorithms.SimpleStaircaseAlgorithm>(assessment.Algorithm);

        MultiBurstStim stimulus = (MultiBurstStim)assessment.StimulusCollection.Stimuli[0];
        Assert.Equal("MultiBurst", stimulus.ItemTitle);
        ToneComposition tones = Assert.IsType<ToneComposition>(stimulus.ToneComposition);
        Assert.Equal(ToneDistribution.Exponential, tones.ToneDistribution);
        Assert.Equal(200, tones.DiscreteToneCount);
        // The key "Value" is declared on the composer, the field lives in its child.
        FixedFrequencyTargetComposer target = Assert.IsType<FixedFrequencyTargetComposer>(stimulus.TargetComposition);
        Assert.Equal(1000.0, Assert.IsType<FixedSimpleValueBehavior<double>>(target.TargetFrequencyBehavior).Value);

        // A bare assessment (as the battery editor makes for a missing shared one) can be walked and copied.
        AssessmentInfo bare = new AssessmentInfo { Name = "Bare" };
        // A bare assessment that was never filled reports no level regulation, still counts as
        // having its required modules, and its clone serializes to the same text.
        Assert.False(bare.HasLevelRegulation());
        Assert.True(bare.GetHasRequiredModules());
        Assert.Equal(bare.Serialize().ToString(), bare.Clone().Serialize().ToString());
    }

    [Fact]
    public void EditedAssessmentSurvivesJsonAndClone()
    {
        AssessmentInfo assessment = NewAssessment("Ripples", new ChiSTMStimulus());
        ChiSTMStimulus stimulus = (ChiSTMStimulus)assessment.StimulusCollection.Stimuli[0];
        ((FixedTemporalModulationRate)stimulus.TemporalModulationRate).Value = 8.5;
        stimulus.StimulusDuration = new RovingStimulusDuration();
        PropertyGroupExtensions.BuildPartialPropertyGroup((IPropertyGroup)stimulus.StimulusDuration);
        // The empty BandwidthKey must come back as an empty string, not be lost on the round trip.
        Components(assessment).CarrierSpacingKey = "spacing";
        Components(assessment).BandwidthKey = "";
        // The transform is added without a level, and the loaded copy reports 50.
        assessment.StimulusCollection.TransformCollection.Transforms.Add(new LevelRegulatorTransform { ItemTitle = "Level" });

        BatteryInfo battery = new BatteryInfo("Battery");
        battery.batteryStages.Add(new LocalAssessmentStageInfo(assessment));
        // The whole battery is serialized and parsed back through BatteryInfo's JSON constructor,
        // so the assessment travels as a local stage does.
        BatteryInfo loadedBattery = new BatteryInfo(JsonValue.Parse(battery.Serialize().ToString()).AsJsonObject, false);
        AssessmentInfo loaded = ((LocalAssessmentStageInfo)loadedBattery.batteryStages[0]).Assessment;

        ChiSTMStimulus loadedStimulus = (ChiSTMStimulus)loaded.StimulusCollection.Stimuli[0];
        Assert.Equal(8.5, ((FixedTemporalModulationRate)loadedStimulus.TemporalModulationRate).Value);
        RovingStimulusDuration duration = Assert.IsType<RovingStimulusDuration>(loadedStimulus.StimulusDuration);
        // The roving duration was built with its defaults and loads with the Trial phase.
        Assert.Equal(GenerationPhase.Trial, duration.GenerationPhase);
        Assert.Equal("spacing", Components(loaded).CarrierSpacingKey);
        Assert.Equal("", Components(loaded).BandwidthKey);
        Assert.True(loaded.HasLevelRegulation());
        Assert.Equal(50.0, ((LevelRegulatorTransform)loaded.StimulusCollection.TransformCollection.Transforms[0]).StimulusLevel.GetStimulusLevel());

        // Equal text for the original, the loaded copy and that copy's clone means neither the
        // JSON path nor Clone lost or changed a field.
        string text = assessment.Serialize().ToString();
        Assert.Equal(text, loaded.Serialize().ToString());
        Assert.Equal(text, loaded.Clone().Serialize().ToString());
    }

    [Fact]
    public void SharedAssessmentsAreStoredAndLoadedBack()
    {
        // A unique folder under the temp path keeps each run's stored files apart.
        string folder = Path.Combine(Path.GetTempPath(), "assessments-" + Guid.NewGuid().ToString("N"));
        PlayerLoop.PersistentDataPath = folder;
        try
        {
            // The name holds a slash and a colon, and the listing below must return it unchanged.
            AssessmentInfo assessment = NewAssessment("Left/Right: A", new ChiSTMStimulus());

            Assert.Equal(SaveDataResult.SavedNew, AssessmentSerialization.AddSharedAssessment(assessment));
            Assert.Equal(new[] { "Left/Right: A" }, AssessmentSerialization.GetSharedAssessmentNames());
            // Adding again without the overwrite flag only returns OverwriteQuery.
            Assert.Equal(SaveDataResult.OverwriteQuery, AssessmentSerialization.AddSharedAssessment(assessment));

            // Edits go to a clone: HasUnsavedChanges turns true only after the edit, and the store
            // keeps its default 0.0625 until the overwrite.
            AssessmentInfo edited = AssessmentSerialization.GetSharedAssessment("Left/Right: A").Clone();
            Assert.False(AssessmentSerialization.HasUnsavedChanges(edited));
            Components(edited).CarrierSpacing = 0.125;
            Assert.True(AssessmentSerialization.HasUnsavedChanges(edited));
            Assert.Equal(0.0625, Components(AssessmentSerialization.GetSharedAssessment("Left/Right: A")).CarrierSpacing);
            Assert.Equal(SaveDataResult.Overwritten, AssessmentSerialization.AddSharedAssessment(edited, overwrite: true));

            // Leave the folder and come back, so the assessment is read from its file.
            PlayerLoop.PersistentDataPath = folder + "-other";
            // Under the other folder the name is unknown, so lookups follow the current data path;
            // back in the first folder, the file yields the overwritten 0.125.
            Assert.Null(AssessmentSerialization.GetSharedAssessment("Left/Right: A"));
            PlayerLoop.PersistentDataPath = folder;
            Assert.Equal(0.125, Components(AssessmentSerialization.GetSharedAssessment("Left/Right: A")).CarrierSpacing);
            Assert.Null(AssessmentSerialization.GetSharedAssessment("Missing"));
        }
        finally
        {
            // Both folders are removed even when an assertion fails.
            Directory.Delete(folder, true);
            Directory.Delete(folder + "-other", true);
        }
    }

    [Fact]
    public void BoundFieldsAreBatteryVariables()
    {
        AssessmentInfo assessment = NewAssessment("Bound", new ChiSTMStimulus());
        LocalAssessmentStageInfo stage = new LocalAssessmentStageInfo(assessment);

        // Unbound keys (null) add nothing.
        InputRectificationContainer rectifier = new InputRectificationContainer();
        // With every key still null, passing the stage's bound fields to the rectifier adds
        // nothing.
        stage.UpdateStateVarRectifier(rectifier);
        Assert.Empty(rectifier.unsatisfiedVariables);

        Components(assessment).CarrierSpacingKey = "spacing";
        // Once the key is set, spacing is registered as unsatisfied with the field's value type,
        // double.
        stage.UpdateStateVarRectifier(rectifier);
        Assert.Equal(new[] { "spacing" }, rectifier.unsatisfiedVariables);
        Assert.Equal(typeof(double), rectifier.typeMapping["spacing"].valueType);

        InputRectificationContainer clash = new InputRectificationContainer();
        clash.typeMapping.Add("spacing", new KeyInfo("spacing", typeof(int)));
        // A rectifier that already maps spacing to int clashes with the double field and throws.
        Assert.Throws<KeyMismatchException>(() => stage.UpdateStateVarRectifier(clash));

        GlobalRuntimeContext context = new GlobalRuntimeContext();
        context.SetVariable("spacing", 0.25);
        // InitializeParameters reads bound values from the runtime context: spacing becomes 0.25,
        // while the unbound bandwidth keeps 5.0.
        assessment.InitializeParameters(context);
        Assert.Equal(0.25, Components(assessment).CarrierSpacing);
        Assert.Equal(5.0, Components(assessment).Bandwidth);

        Components(assessment).BandwidthKey = " ";
        // A key made only of whitespace counts as empty, and the exception's keyPath names the
        // field.
        KeyEmptyException empty = Assert.Throws<KeyEmptyException>(() => stage.UpdateStateVarRectifier(new InputRectificationContainer()));
        Assert.Contains("ComponentDistribution.Bandwidth", empty.keyPath);
    }
}
