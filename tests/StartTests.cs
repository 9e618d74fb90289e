/*
 * Drives the example app through its menus from the base class's freshly built scene, on a new
 * data folder and with no server. Along the way it checks the battery store's save results and
 * that a separate launch of the app creates its data folder under HOME. Panels are reached by
 * clicking labels. Each click runs one frame, and the assertions then read the active panel or
 * texts found by name.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using BGC.Reports;
using Serialization;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class StartTests : SceneTests
{
    [Fact]
    public void StartsOnSettingsAndNavigatesTheMenus()
    {
        // The status overlay is polled in real time, stepping a frame every 10 ms for up to 5 s,
        // and it must be hidden before the settings panel is used.
        Assert.IsType<SettingsInnerPanel>(scene.ActivePanel);
        Stopwatch waited = Stopwatch.StartNew();
        while (scene.Status.gameObject.activeSelf && waited.ElapsedMilliseconds < 5000)
        {
            Thread.Sleep(10);
            scene.RunFrames(1);
        }
        Assert.False(scene.Status.gameObject.activeSelf);
        Assert.False(scene.Modal.gameObject.activeSelf);

        // An empty name is rejected with an "Invalid Name" modal. OK closes it, and the app stays
        // on settings.
        Type("UserName", "");
        Click("Continue");
        Assert.Equal("Invalid Name", Find<Text>("Title").text);
        Click("OK");
        Assert.False(scene.Modal.gameObject.activeSelf);
        Assert.IsType<SettingsInnerPanel>(scene.ActivePanel);

        // The name padded with spaces is accepted; reopening settings shows it trimmed to
        // "tester".
        Type("UserName", " tester ");
        Click("Continue");
        Assert.IsType<TitleScreenUI>(scene.ActivePanel);
        Click("Assessments");
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);
        Click("Back");
        Assert.IsType<TitleScreenUI>(scene.ActivePanel);
        Click("Settings");
        Assert.Equal("tester", Find<InputField>("UserName").text);
        Click("Continue");
        Assert.IsType<TitleScreenUI>(scene.ActivePanel);

        // A file written straight into the user's report directory is listed by its name without
        // ".json", and its content is shown unchanged.
        File.WriteAllText(Path.Combine(ReportElement.ReportDirectory("tester"), "Morning.json"), "{\"Score\":3}");
        Click("Reports");
        Assert.IsType<ViewReportsPanelUI>(scene.ActivePanel);
        Assert.Equal("Morning", Find<Dropdown>("Report").options[0].text);
        Assert.Equal("{\"Score\":3}", Find<Text>("ReportText").text);
        Click("Back");
        Assert.IsType<TitleScreenUI>(scene.ActivePanel);
        Assert.Empty(exceptions);
    }

    /// <summary>The editors' contents belong to later issues; here they must open, and the battery editor close again.</summary>
    [Fact]
    public void ManageOpensTheEditors()
    {
        // A battery saved before the menus open is listed first in the manage dropdown.
        BatteryInfo battery = new BatteryInfo("Morning", "Warm-up");
        battery.batteryStages.Add(new BreakStageInfo(5, "Rest", true, true));
        BatterySerialization.AddBattery(battery);

        Type("UserName", "tester");
        Click("Continue");
        Click("Assessments");
        Assert.Equal("Morning", Find<Dropdown>("Battery").options[0].text);

        Click("New Battery");
        Assert.IsType<BatteryCustomizationUI>(scene.ActivePanel);
        Click("Cancel");
        // Cancelling a new battery asks about unsaved changes. Answering No discards them and
        // returns to manage.
        Assert.Equal("Unsaved Changes", Find<Text>("Title").text);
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
        // A fresh battery counts as unsaved until AddBattery stores it. GetBattery then returns
        // one stored instance each time, which is not the object that was passed in.
        Assert.True(BatterySerialization.HasUnsavedChanges(battery));
        Assert.Equal(SaveDataResult.SavedNew, BatterySerialization.AddBattery(battery));
        Assert.False(BatterySerialization.HasUnsavedChanges(battery));
        Assert.Same(BatterySerialization.GetBattery("Morning"), BatterySerialization.GetBattery("Morning"));
        Assert.NotSame(battery, BatterySerialization.GetBattery("Morning"));

        battery.Description = "Changed";
        Assert.True(BatterySerialization.HasUnsavedChanges(battery));
        // A changed battery with an existing name gives OverwriteQuery unless overwrite is set,
        // and Overwritten when it is.
        Assert.Equal(SaveDataResult.OverwriteQuery, BatterySerialization.AddBattery(battery));
        Assert.Equal(SaveDataResult.Overwritten, BatterySerialization.AddBattery(battery, overwrite: true));

        BatterySerialization.GetBattery("Morning").Standard = true;
        // Once the stored copy is marked Standard, even an overwriting save is refused with
        // OverwriteLocked.
        Assert.Equal(SaveDataResult.OverwriteLocked, BatterySerialization.AddBattery(battery, overwrite: true));

        // Pointing the data path at a folder with no batteries lists none, so the store follows
        // the current path.
        PlayerLoop.PersistentDataPath = folder + "-other";
        Assert.Empty(BatterySerialization.GetBatteryNames());
        PlayerLoop.PersistentDataPath = folder;
        // Back on the first folder, the battery is read again. It has the overwritten description,
        // a single break stage and Standard false, because the locked save wrote nothing.
        BatteryInfo loaded = BatterySerialization.GetBattery("Morning");
        Assert.Equal("Changed", loaded.Description);
        Assert.False(loaded.Standard);
        Assert.IsType<BreakStageInfo>(Assert.Single(loaded.batteryStages));
        Assert.Equal(new[] { "Morning" }, BatterySerialization.GetBatteryNames());
        Directory.Delete(folder + "-other", true);
    }

    /// <summary>The example started by a new user, whose HOME has no data folder yet, from another folder.</summary>
    [Fact]
    public void DataFolderIsMadeUnderTheUsersHome()
    {
        // HOME points to a folder that does not exist yet. The working directory is an empty
        // folder, so anything written relative to it would show up.
        string home = Path.Combine(folder, "home"), work = Directory.CreateDirectory(Path.Combine(folder, "work")).FullName;
        ProcessStartInfo start = new ProcessStartInfo("dotnet", $"\"{typeof(Example.AppScene).Assembly.Location}\"")
        {
            WorkingDirectory = work,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["HOME"] = home;
        // With XDG_DATA_HOME removed, the data folder has to be derived from HOME.
        start.Environment.Remove("XDG_DATA_HOME");
        start.Environment["ASSESSMENT_SERVER"] = NoServer;
        using (Process process = Process.Start(start))
        {
            // "quit" on standard input ends the app. Draining standard output before WaitForExit
            // keeps a full pipe from blocking the child.
            process.StandardInput.WriteLine("quit");
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
        }

        // The Batteries folder appears under HOME/.local/share/UnityStandIn, and the working
        // directory stays empty.
        Assert.True(Directory.Exists(Path.Combine(home, ".local", "share", "UnityStandIn", "Batteries")));
        Assert.Empty(Directory.GetFileSystemEntries(work));
    }
}
