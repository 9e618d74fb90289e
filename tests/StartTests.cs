using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BGC.Reports;
using Example;
using Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

[Collection("engine")]
public class StartTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> exceptions = new List<string>();
    private readonly AppScene scene;

    public StartTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.PersistentDataPath = folder;
        PlayerLoop.LogReceived += Collect;
        // Nothing listens on the discard port: the start-up server check must answer "no connection".
        Environment.SetEnvironmentVariable("ASSESSMENT_SERVER", "http://127.0.0.1:9");
        scene = AppScene.Build();
        scene.RunFrames(1);
    }

    public void Dispose()
    {
        PlayerLoop.LogReceived -= Collect;
        Environment.SetEnvironmentVariable("ASSESSMENT_SERVER", null);
        PlayerLoop.Reset();
        Directory.Delete(folder, true);
    }

    private void Collect(LogLevel level, string message)
    {
        if (level == LogLevel.Exception)
        {
            exceptions.Add(message);
        }
    }

    private void Click(string label)
    {
        IPointerClickHandler target = SceneConsole.Find<IPointerClickHandler>(scene, label);
        Assert.NotNull(target);
        Interaction.Click((Component)target);
        scene.RunFrames(1);
    }

    [Fact]
    public void StartsOnSettingsAndNavigatesTheMenus()
    {
        Assert.IsType<SettingsInnerPanel>(scene.ActivePanel);
        Stopwatch waited = Stopwatch.StartNew();
        while (scene.Status.gameObject.activeSelf && waited.ElapsedMilliseconds < 5000)
        {
            Thread.Sleep(10);
            scene.RunFrames(1);
        }
        Assert.False(scene.Status.gameObject.activeSelf);
        Assert.False(scene.Modal.gameObject.activeSelf);

        Interaction.Type(SceneConsole.Find<InputField>(scene, "UserName"), "");
        Click("Continue");
        Assert.Equal("Invalid Name", SceneConsole.Find<Text>(scene, "Title").text);
        Click("OK");
        Assert.False(scene.Modal.gameObject.activeSelf);
        Assert.IsType<SettingsInnerPanel>(scene.ActivePanel);

        Interaction.Type(SceneConsole.Find<InputField>(scene, "UserName"), " tester ");
        Click("Continue");
        Assert.IsType<TitleScreenUI>(scene.ActivePanel);
        Click("Assessments");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        Click("Back");
        Assert.IsType<TitleScreenUI>(scene.ActivePanel);
        Click("Settings");
        Assert.Equal("tester", SceneConsole.Find<InputField>(scene, "UserName").text);
        Click("Continue");
        Assert.IsType<TitleScreenUI>(scene.ActivePanel);

        File.WriteAllText(Path.Combine(ReportElement.ReportDirectory("tester"), "Morning.json"), "{\"Score\":3}");
        Click("Reports");
        Assert.IsType<ViewReportsPanelUI>(scene.ActivePanel);
        Assert.Equal("Morning", SceneConsole.Find<Dropdown>(scene, "Report").options[0].text);
        Assert.Equal("{\"Score\":3}", SceneConsole.Find<Text>(scene, "ReportText").text);
        Click("Back");
        Assert.IsType<TitleScreenUI>(scene.ActivePanel);
        Assert.Empty(exceptions);
    }

    /// <summary>The editors' contents belong to later issues; here they must open, and the battery editor close again.</summary>
    [Fact]
    public void ManageOpensTheEditors()
    {
        BatteryInfo battery = new BatteryInfo("Morning", "Warm-up");
        battery.batteryStages.Add(new BreakStageInfo(5, "Rest", true, true));
        BatterySerialization.AddBattery(battery);

        Interaction.Type(SceneConsole.Find<InputField>(scene, "UserName"), "tester");
        Click("Continue");
        Click("Assessments");
        Assert.Equal("Morning", SceneConsole.Find<Dropdown>(scene, "Battery").options[0].text);

        Click("New Battery");
        Assert.IsType<BatteryCustomizationUI>(scene.ActivePanel);
        Click("Cancel");
        Assert.Equal("Unsaved Changes", SceneConsole.Find<Text>(scene, "Title").text);
        Click("No");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        Click("New Assessment");
        Assert.IsType<AssessmentSettingsUI>(scene.ActivePanel);
    }

    [Fact]
    public void BatteryStoreKeepsOneInstancePerNameAndAsksBeforeOverwriting()
    {
        BatteryInfo battery = new BatteryInfo("Morning", "Warm-up");
        battery.batteryStages.Add(new BreakStageInfo(5, "Rest", true, true));
        Assert.True(BatterySerialization.HasUnsavedChanges(battery));
        Assert.Equal(SaveDataResult.SavedNew, BatterySerialization.AddBattery(battery));
        Assert.False(BatterySerialization.HasUnsavedChanges(battery));
        Assert.Same(BatterySerialization.GetBattery("Morning"), BatterySerialization.GetBattery("Morning"));
        Assert.NotSame(battery, BatterySerialization.GetBattery("Morning"));

        battery.Description = "Changed";
        Assert.True(BatterySerialization.HasUnsavedChanges(battery));
        Assert.Equal(SaveDataResult.OverwriteQuery, BatterySerialization.AddBattery(battery));
        Assert.Equal(SaveDataResult.Overwritten, BatterySerialization.AddBattery(battery, overwrite: true));

        BatterySerialization.GetBattery("Morning").Standard = true;
        Assert.Equal(SaveDataResult.OverwriteLocked, BatterySerialization.AddBattery(battery, overwrite: true));

        PlayerLoop.PersistentDataPath = folder + "-other";
        Assert.Empty(BatterySerialization.GetBatteryNames());
        PlayerLoop.PersistentDataPath = folder;
        BatteryInfo loaded = BatterySerialization.GetBattery("Morning");
        Assert.Equal("Changed", loaded.Description);
        Assert.False(loaded.Standard);
        Assert.IsType<BreakStageInfo>(Assert.Single(loaded.batteryStages));
        Assert.Equal(new[] { "Morning" }, BatterySerialization.GetBatteryNames());
        Directory.Delete(folder + "-other", true);
    }
}
