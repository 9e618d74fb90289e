using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Example;
using Server;
using Stimuli.DichoticSentences;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The example's app on a fresh data folder, with no server (nothing listens on the discard port); the exceptions
/// logged meanwhile, and errors too if asked, are collected.
/// </summary>
[Collection("engine")]
public abstract class SceneTests : IDisposable
{
    protected const string NoServer = "http://127.0.0.1:9";

    protected readonly string folder;
    protected readonly List<string> exceptions = new List<string>();
    protected AppScene scene;
    private readonly bool errors;

    /// <param name="errors">Errors count as exceptions.</param>
    /// <param name="build">Builds the scene now; otherwise the test calls Build, e.g. after saving data.</param>
    protected SceneTests(bool errors = false, bool build = true)
    {
        this.errors = errors;
        folder = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
        PlayerLoop.Reset();
        PlayerLoop.PersistentDataPath = folder;
        PlayerLoop.LogReceived += Collect;
        Environment.SetEnvironmentVariable("ASSESSMENT_SERVER", NoServer);
        // The module libraries take their folder once per process; each test has its own.
        foreach (Type library in new[] { typeof(SpatialReleaseLibrary), typeof(DichoticSentencesLibrary), typeof(PreBuiltNoiseLibrary) })
        {
            library.GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }
        if (build)
        {
            Build();
        }
    }

    public virtual void Dispose()
    {
        PlayerLoop.LogReceived -= Collect;
        Environment.SetEnvironmentVariable("ASSESSMENT_SERVER", null);
        Environment.SetEnvironmentVariable("DEVICE_VOLUME", null);
        foreach ((string name, string _) in StandInServer.Settings(""))
        {
            Environment.SetEnvironmentVariable(name, null);
        }
        PlayerLoop.Reset();
        Directory.Delete(folder, true);
    }

    private void Collect(LogLevel level, string message)
    {
        if (level == LogLevel.Exception || (errors && level == LogLevel.Error))
        {
            exceptions.Add(message);
        }
    }

    protected void Build()
    {
        scene = AppScene.Build();
        scene.RunFrames(1);
    }

    /// <summary>Amplitude of the frequency in the frames [start, start + count) of a 44.1 kHz channel.</summary>
    internal static double Amplitude(float[] x, int start, int count, double frequency)
    {
        double re = 0.0, im = 0.0;
        for (int i = start; i < start + count; i++)
        {
            re += x[i] * Math.Cos(2.0 * Math.PI * frequency * i / 44100.0);
            im += x[i] * Math.Sin(2.0 * Math.PI * frequency * i / 44100.0);
        }

        return 2.0 * Math.Sqrt(re * re + im * im) / count;
    }

    protected T Find<T>(string name) where T : class => SceneConsole.Find<T>(scene, name);

    protected void Click(string label, int frames = 1)
    {
        IPointerClickHandler target = Find<IPointerClickHandler>(label);
        Assert.NotNull(target);
        Interaction.Click((Component)target);
        scene.RunFrames(frames);
    }

    protected void Type(string field, string text) => Interaction.Type(Find<InputField>(field), text);

    /// <summary>Console commands, a frame each; each must be accepted.</summary>
    protected void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.Null(SceneConsole.Execute(scene, command));
            scene.RunFrames(1);
        }
    }
}
