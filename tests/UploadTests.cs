using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BGC.Users;
using Example;
using Server;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class UploadTests : SceneTests
{
    /// <summary>
    /// The first status line a start shows when the server answers. The expected sequences below
    /// begin with it.
    /// </summary>
    private const string Checking = "Server | Checking the app version";

    private readonly StandInServer server = new StandInServer(0);

    /// <summary>The app's data is in the folder's "app", the server's uploads in its "server"; the scene is built by Start.</summary>
    public UploadTests() : base(build: false)
    {
        server.UploadFolder = Path.Combine(folder, "server");
        PlayerLoop.PersistentDataPath = Path.Combine(folder, "app");
        Environment.SetEnvironmentVariable("ASSESSMENT_SERVER", server.Address);
        // Alice gets two logs and bob one, which gives the expected "Remaining Files" counts of 2,
        // 1 and 1.
        WriteLog("alice", "a1.log");
        WriteLog("alice", "a2.log");
        WriteLog("bob", "b1.log");
    }

    public override void Dispose()
    {
        server.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// The log's text is "user name", such as "alice a2.log", so a received file's content shows
    /// which log it came from.
    /// </summary>
    private static void WriteLog(string user, string name) =>
        File.WriteAllText(Path.Combine(PlayerData.UserDirectory(user, "Logs"), name), user + " " + name);

    /// <summary>Starts the app and runs frames until the status panel hides; returns what it showed in between.</summary>
    private static (AppScene scene, List<string> shown) Start()
    {
        AppScene scene = AppScene.Build();
        List<string> shown = new List<string>();
        Stopwatch waited = Stopwatch.StartNew();
        do
        {
            scene.RunFrames(1);
            // Joins the text of each child of the status panel, so "ReUploading alice" and
            // "Remaining Files: 2" become "ReUploading alice | Remaining Files: 2".
            string state = string.Join(" | ", scene.Status.transform.Cast<Transform>().Select(t => t.GetComponent<Text>().text));
            // Records a state only while the panel is visible and only when it differs from the
            // last recorded one, so a state lasting many frames appears once.
            if (scene.Status.gameObject.activeSelf && shown.LastOrDefault() != state)
            {
                shown.Add(state);
            }
            Thread.Sleep(5);
        }
        while (scene.Status.gameObject.activeSelf && waited.ElapsedMilliseconds < 10000);
        // The loop also stops after 10 seconds, and this assertion then fails the test if the
        // panel is still up.
        Assert.False(scene.Status.gameObject.activeSelf);
        return (scene, shown);
    }

    /// <summary>Quits, then starts again as a new process would (PlayerPrefs read back from the disk).</summary>
    private (AppScene scene, List<string> shown) Restart()
    {
        PlayerLoop.Quit();
        PlayerLoop.Reset();
        // Set again after Reset so the new start reads and writes the same app folder.
        PlayerLoop.PersistentDataPath = Path.Combine(folder, "app");
        return Start();
    }

    /// <summary>
    /// Gives paths relative to the upload folder with forward slashes, in ordinal order. It is
    /// empty if the folder does not exist yet, for example after it is deleted.
    /// </summary>
    private string[] Received() => Directory.Exists(server.UploadFolder)
        ? Directory.GetFiles(server.UploadFolder, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(server.UploadFolder, f).Replace('\\', '/')).Order(StringComparer.Ordinal).ToArray()
        : new string[0];

    [Fact]
    public void StartSendsTheLogsOnceAndTheNextStartOnlyNewOnes()
    {
        // The first start labels both users' passes "ReUploading". Each file lands under
        // PART/Default/Default/<user>/.
        Assert.Equal(new[]
        {
            Checking, "ReUploading alice | Remaining Files: 2", "ReUploading alice | Remaining Files: 1", "ReUploading bob | Remaining Files: 1"
        }, Start().shown);
        Assert.Equal(new[] { "PART/Default/Default/alice/a1.log", "PART/Default/Default/alice/a2.log", "PART/Default/Default/bob/b1.log" }, Received());
        Assert.Equal("alice a2.log", File.ReadAllText(Path.Combine(server.UploadFolder, "PART/Default/Default/alice/a2.log")));

        // Clearing the server's folder lets the next check see only what the second start sends:
        // just b2.log, labelled "Uploading".
        Directory.Delete(server.UploadFolder, true);
        WriteLog("bob", "b2.log");
        Assert.Equal(new[] { Checking, "Uploading bob | Remaining Files: 1" }, Restart().shown);
        Assert.Equal(new[] { "PART/Default/Default/bob/b2.log" }, Received());
        Assert.Empty(exceptions);
    }

    [Fact]
    public void UsersDataDecidesWhetherAndWhereTheirLogsGo()
    {
        // A PushLogs value of 0 keeps alice's log from being sent. Bob's Organization and Study
        // replace Default/Default in his path.
        File.WriteAllText(Path.Combine(PlayerData.UserDirectory("alice"), "PlayerData.json"), "{\"UserName\": \"alice\", \"PushLogs\": 0}");
        File.WriteAllText(Path.Combine(PlayerData.UserDirectory("bob"), "PlayerData.json"), "{\"UserName\": \"bob\", \"Organization\": \"Lab\", \"Study\": \"S 1\"}");
        Start();
        Assert.Equal(new[] { "PART/Lab/S 1/bob/b1.log" }, Received());
    }

    [Fact]
    public void RefusedVersionAsksForAnUpdateAndSendsNothing()
    {
        server.AcceptsVersion = false;
        AppScene scene = Start().scene;
        Assert.True(scene.Modal.gameObject.activeSelf);
        Assert.Equal("Please Update", SceneConsole.Find<Text>(scene, "Title").text);
        Assert.Empty(Received());
        // A refused version leaves no ReUploadedData key, so the next start would redo the
        // re-upload.
        Assert.False(PlayerPrefs.HasKey("ReUploadedData"));
    }

    [Fact]
    public void WithoutServerTheStartGoesOnToTheSettings()
    {
        Environment.SetEnvironmentVariable("ASSESSMENT_SERVER", NoServer);
        AppScene scene = Start().scene;
        Assert.IsType<SettingsInnerPanel>(scene.ActivePanel);
        Assert.False(scene.Modal.gameObject.activeSelf);
        Assert.False(PlayerPrefs.HasKey("ReUploadedData"));
        Assert.False(File.Exists(Path.Combine(PlayerData.UserDirectory("alice"), "SentLogs.txt")));
    }

    /// <summary>The server fails to store (its folder is a file): nothing counts as sent, and the next start sends it all.</summary>
    [Fact]
    public void FailedUploadLeavesTheLogsForTheNextStart()
    {
        string uploads = server.UploadFolder;
        server.UploadFolder = Path.Combine(folder, "a file");
        // Writing a file at the upload path turns the server's folder into a file, so storing
        // fails. Only alice's two attempts appear, and bob is never reached.
        File.WriteAllText(server.UploadFolder, "");
        Assert.Equal(new[] { Checking, "ReUploading alice | Remaining Files: 2", "Uploading alice | Remaining Files: 2" }, Start().shown);

        server.UploadFolder = uploads;
        // After the restart all three logs are sent, labelled "Uploading" rather than
        // "ReUploading".
        Assert.Equal(new[]
        {
            Checking, "Uploading alice | Remaining Files: 2", "Uploading alice | Remaining Files: 1", "Uploading bob | Remaining Files: 1"
        }, Restart().shown);
        Assert.Equal(3, Received().Length);
    }
}
