/*
 * Tests the three downloadable audio modules against the server that ServerFixture starts once for
 * the class. It covers the manage screen's download buttons, first with no server and then with
 * it, the library download calls made together, and CRM, dichotic-sentence and visualized stimuli
 * rendered from the downloaded data. PointAtServer sets the module addresses through environment
 * variables, which are read when a download starts: the first test switches them after Build and
 * its next downloads succeed. Rendered stereo output is checked by tone detection. Heard keeps the
 * left channel and reports which indexed frequencies sound above a threshold, and Words applies it
 * to one word position of a CRM sentence.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BGC.Audio;
using Example;
using Server;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One server for the class, so that its archives are built once.</summary>
public sealed class ServerFixture : IDisposable
{
    /// <summary>
    /// xUnit creates the fixture once for all tests of ModuleTests and disposes it after the last
    /// one, so archives the server builds are reused.
    /// </summary>
    public readonly StandInServer Server = new StandInServer(0);

    public void Dispose() => Server.Dispose();
}

public class ModuleTests : SceneTests, IClassFixture<ServerFixture>
{
    private readonly StandInServer server;

    /// <summary>Some tests need no scene; the others build it once they have pointed the app at the server.</summary>
    public ModuleTests(ServerFixture fixture) : base(build: false)
    {
        server = fixture.Server;
    }

    /// <summary>Points the module addresses at the class's server, or at none.</summary>
    private void PointAtServer(bool running)
    {
        // Settings gives the environment variable names and values for the given address; passing
        // NoServer makes every download fail.
        foreach ((string name, string value) in StandInServer.Settings(running ? server.Address : NoServer))
        {
            Environment.SetEnvironmentVariable(name, value);
        }
    }

    /// <summary>
    /// Polls for up to 30 seconds of wall-clock time, sleeping 10 ms and running one frame per pass
    /// so that the scene can handle download completions; the final assert fails the test if the
    /// time ran out.
    /// </summary>
    private void RunUntil(Func<bool> condition)
    {
        Stopwatch waited = Stopwatch.StartNew();
        while (!condition() && waited.ElapsedMilliseconds < 30000)
        {
            Thread.Sleep(10);
            scene.RunFrames(1);
        }
        Assert.True(condition());
    }

    [Fact]
    public void ManageScreenDownloadsTheModulesAndSurvivesAFailedDownload()
    {
        PointAtServer(running: false);
        Build();
        Type("UserName", "tester");
        Click("Continue");
        Click("Assessments");
        Text modules = Find<Text>("Modules");
        Assert.Equal("CRM Corpus: absent\nDichotic Sentences: absent\nTEN Noise: absent", modules.text);

        string[] buttons = { "Download CRM Corpus", "Download Dichotic Sentences", "Download TEN Noise" };
        foreach (string button in buttons)
        {
            Click(button);
        }
        // With no server, every status line must end at "download failed", and the libraries must
        // report nothing available.
        RunUntil(() => modules.text == "CRM Corpus: download failed\nDichotic Sentences: download failed\nTEN Noise: download failed");
        Assert.False(SpatialReleaseLibrary.GetCRMAvailable() || DichoticSentencesLibrary.GetDichoticSentencesAvailable() || PreBuiltNoiseLibrary.GetTENAvailable());
        // Playing with no module present must leave the manage panel in place and record no
        // exception.
        ContinuousClipPlayer.Play(50.0);
        Assert.IsType<ManagePanelUI>(scene.ActivePanel);

        PointAtServer(running: true);
        foreach (string button in buttons)
        {
            // With frames set to 0, the status is read before any frame runs, so it must show all
            // three downloads as started and no talker finished.
            Click(button, frames: 0);
        }
        Assert.Equal("CRM Corpus: downloading (0 of 8 talkers)\nDichotic Sentences: downloading\nTEN Noise: downloading", modules.text);
        RunUntil(() => modules.text == "CRM Corpus: present\nDichotic Sentences: present\nTEN Noise: present");
        Assert.All(buttons, x => Assert.False(Find<Button>(x).interactable));
        // Besides the status text, one talker's folder must hold its 256 downloaded files.
        Assert.Equal(256, Directory.GetFiles(Path.Combine(folder, "Modules", "CRMCorpus", "Talker7")).Length);
        Assert.Empty(exceptions);
    }

    /// <summary>Downloads through the library calls, all at once, off the main thread's context.</summary>
    private void Download(params (Action<Action<object, AsyncCompletedEventArgs>> download, Action loaded)[] modules)
    {
        PointAtServer(running: true);
        // Both libraries are initialized before their download calls are made.
        SpatialReleaseLibrary.Initialize();
        DichoticSentencesLibrary.Initialize();
        Task<AsyncCompletedEventArgs>[] downloads = modules.Select(module =>
        {
            TaskCompletionSource<AsyncCompletedEventArgs> done = new TaskCompletionSource<AsyncCompletedEventArgs>();
            // Each download call is started on a thread-pool thread, so it runs without the main
            // thread's synchronization context. The Wait covers only the call itself; completion
            // arrives through the callback, which sets the task's result.
            Task.Run(() => module.download((_, e) => done.SetResult(e))).Wait();
            return done.Task;
        }).ToArray();
        // All downloads run at the same time, and each must complete without an error within 30
        // seconds.
        Assert.True(Task.WaitAll(downloads, 30000));
        Assert.All(downloads, x => Assert.Null(x.Result.Error));
        // The load actions run only after every download has completed, in the order the modules
        // were given.
        Array.ForEach(modules, x => x.loaded());
    }

    private static T Group<T>(Action<T> set = null) where T : IPropertyGroup, new()
    {
        T group = new T();
        // Fills the new group's default settings before the caller's overrides are applied, so the
        // caller only has to set what differs.
        PropertyGroupExtensions.BuildPartialPropertyGroup(group);
        set?.Invoke(group);
        return group;
    }

    private static StimulusCollectionRenderer Renderer(StimulusBase stimulus)
    {
        StimulusCollection collection = new StimulusCollection();
        collection.Stimuli.Add(stimulus);
        return new StimulusCollectionRenderer(collection, 1);
    }

    private static float[] Render(StimulusCollectionRenderer renderer)
    {
        // Every call builds a new set before the clip is read, which the loops below use as one
        // trial per call.
        renderer.BuildSet(new[] { true });
        return renderer.GetClip(0).Cache().Samples;
    }

    /// <summary>The indices whose tone sounds in the rendered (stereo) samples, for the frequencies given.</summary>
    private static int[] Heard(float[] samples, Func<int, double> frequency, int count, double threshold = 0.001)
    {
        // The samples are interleaved stereo, so the even indices form the left channel.
        float[] left = Enumerable.Range(0, samples.Length / 2).Select(i => samples[2 * i]).ToArray();
        return Enumerable.Range(0, count).Where(index => Amplitude(left, 0, left.Length, frequency(index)) > threshold).ToArray();
    }

    /// <summary>
    /// Word position 0 carries the talker and 3 the number; indices start at zero, so Talker._5 is
    /// heard at 5 and SelectionNumber._8 at 7.
    /// </summary>
    private static int[] Words(float[] samples, int word, int count) => Heard(samples, x => StandInServer.WordFrequency(word, x), count);

    [Fact]
    public void CRMStimuliRenderTheChosenClipsAndTheirMaskers()
    {
        Download(new[] { Talker._2, Talker._5, Talker._6 }.Select(talker =>
            ((Action<Action<object, AsyncCompletedEventArgs>>)(x => SpatialReleaseLibrary.DownloadCRMTalker(talker, x)),
            (Action)(() => SpatialReleaseLibrary.LoadDownloadedTalkerAsync(talker)))).ToArray());

        CRMSentenceStimulus sentence = Group<CRMSentenceStimulus>(x =>
        {
            x.TalkerSelection = Group<FixedTalker>(y => y.Talker = Talker._5);
            x.CallsignSelection = Group<FixedCallsign>(y => y.Callsign = Callsign.Baron);
            x.ColorSelection = Group<FixedColorSelection>(y => y.SelectionColor = SelectionColor.Red);
            x.NumberSelection = Group<FixedNumberSelection>(y => y.SelectionNumber = SelectionNumber._8);
        });
        float[] single = Render(Renderer(sentence));
        Assert.Equal(new[] { new[] { 5 }, new[] { 7 }, new[] { 1 }, new[] { 7 } }, Enumerable.Range(0, 4).Select(w => Words(single, w, 8)));

        // Target: talker 2 or 5, Laker, White, Three or Five. Masker A: talker 6, the target's callsign, Green, the
        // target set's other number. Masker B: the target set's other talker, Arrow, the target's colour, a random
        // third number.
        SpatialReleaseStimulus stimulus = Group<SpatialReleaseStimulus>(x =>
        {
            x.TargetProperties = Group<TargetCRMTrack>(y =>
            {
                y.TalkerSelection = Group<CustomRandomTalker>(z =>
                {
                    z.Talker0 = z.Talker1 = z.Talker3 = z.Talker4 = z.Talker6 = z.Talker7 = false;
                });
                y.CallsignSelection = Group<FixedCallsign>(z => z.Callsign = Callsign.Laker);
                y.ColorSelection = Group<FixedColorSelection>(z => z.SelectionColor = SelectionColor.White);
                y.NumberSelection = Group<CustomRandomNumberSelection>(z =>
                {
                    z.One = z.Two = z.Four = z.Six = z.Seven = z.Eight = false;
                });
            });
            x.MaskingTrackA = Group<MaskingTrack>(y =>
            {
                y.TalkerSelection = Group<FixedMaskerTalker>(z => z.Talker = Talker._6);
                y.CallsignSelection = Group<MatchTargetCallsign>();
                y.ColorSelection = Group<FixedMaskerColor>(z => z.Color = SelectionColor.Green);
                y.NumberSelection = Group<DrawFromTargetNumber>();
            });
            x.MaskingTrackB = Group<MaskingTrack>(y =>
            {
                y.TalkerSelection = Group<DrawFromTargetTalker>();
                y.CallsignSelection = Group<FixedMaskerCallsign>(z => z.Callsign = Callsign.Arrow);
                y.ColorSelection = Group<MatchTargetColor>();
                y.NumberSelection = Group<RandomMaskerNumber>();
            });
        });
        StimulusCollectionRenderer renderer = Renderer(stimulus);
        float[] mixed = Render(renderer);
        SpatialReleaseRenderer spatialRelease = renderer.GetSRRenderer();
        // Only Three and Five are left on in the target's custom number set.
        Assert.Contains(spatialRelease.GetTargetNumber(), new[] { SelectionNumber._3, SelectionNumber._5 });
        Assert.True(spatialRelease.VerifyTarget(SelectionColor.White, spatialRelease.GetTargetNumber()));

        // Talkers 2 and 5 come from the target and masker B, which take the target set's two
        // talkers between them, and masker A adds 6.
        Assert.Equal(new[] { 2, 5, 6 }, Words(mixed, 0, 8));
        // Two callsigns sound, because masker A repeats the target's callsign and masker B adds
        // Arrow.
        Assert.Equal(new[] { 2, 4 }, Words(mixed, 1, 8));
        // White, shared by the target and masker B, and masker A's Green give two colour indices
        // out of four.
        Assert.Equal(new[] { 2, 3 }, Words(mixed, 2, 4));
        int[] numbers = Words(mixed, 3, 8);
        // Three numbers sound: the target's and the other one from its set, which are indices 2
        // and 4 (Three and Five), and masker B's random third.
        Assert.Equal(3, numbers.Length);
        Assert.Contains(2, numbers);
        Assert.Contains(4, numbers);

        // One choice left in each custom random set, with Exclude Previous on: every trial keeps it.
        renderer = Renderer(Group<SpatialReleaseStimulus>(x =>
        {
            x.TargetProperties = Group<TargetCRMTrack>(y =>
            {
                y.TalkerSelection = Group<CustomRandomTalker>(z => z.Talker0 = z.Talker1 = z.Talker2 = z.Talker3 = z.Talker4 = z.Talker6 = z.Talker7 = false);
                y.CallsignSelection = Group<CustomRandomCallsign>(z => z.Charlie = z.Ringo = z.Laker = z.Hopper = z.Arrow = z.Eagle = z.Baron = false);
                y.ColorSelection = Group<CustomRandomColorSelection>(z => z.Blue = z.Red = z.White = false);
                y.NumberSelection = Group<CustomRandomNumberSelection>(z => z.One = z.Two = z.Three = z.Four = z.Five = z.Six = z.Seven = false);
            });
            x.MaskingTrackA = Group<DisabledMaskingTrack>();
            x.MaskingTrackB = Group<DisabledMaskingTrack>();
        }));
        for (int trial = 0; trial < 2; trial++)
        {
            float[] samples = Render(renderer);
            // Both trials give the same words, because each set has one choice left, even though
            // every Render builds a new set.
            Assert.Equal(new[] { new[] { 5 }, new[] { 5 }, new[] { 3 }, new[] { 7 } }, Enumerable.Range(0, 4).Select(w => Words(samples, w, 8)));
        }
    }

    [Fact]
    public void DichoticSentencesPlayTwoSentencesANewPairEachTrial()
    {
        Download((DichoticSentencesLibrary.DownloadDichoticSentences, DichoticSentencesLibrary.LoadDownloadedSentencesAsync));
        StimulusCollectionRenderer renderer = Renderer(Group<DichoticSentencesStimulus>());
        // Starting from -1 lets the first trial pass the checks against the previous pair.
        int[] last = { -1, -1 };
        for (int trial = 0; trial < 6; trial++)
        {
            float[] samples = Render(renderer);
            int[] pair = renderer.GetDSIRenderer().GetTargets().ToArray();
            // The two sentences differ, and each one changes from the previous trial.
            Assert.NotEqual(pair[0], pair[1]);
            Assert.NotEqual(last[0], pair[0]);
            Assert.NotEqual(last[1], pair[1]);
            // Sentence frequencies are keyed from one, so pair index x is looked up as x + 1;
            // Heard returns indices in ascending order, so the pair is sorted before comparing.
            Assert.Equal(pair.OrderBy(x => x), Heard(samples, x => StandInServer.SentenceFrequency(x + 1), 6));
            last = pair;
        }
    }

    [Fact]
    public void VisualizationFromTheEditorPlotsAndSavesTheStimuli()
    {
        // The module must be downloaded and loaded before the scene is built, so the editor can
        // offer Dichotic Sentences.
        Download((DichoticSentencesLibrary.DownloadDichoticSentences, DichoticSentencesLibrary.LoadDownloadedSentencesAsync));
        Build();
        Type("UserName", "tester");
        Click("Continue");
        Click("Assessments");
        Type("NewAssessmentName", "Pairs");
        Click("New Assessment");
        // Execute returns null when the command succeeds.
        Assert.Null(SceneConsole.Execute(scene, "select Stimuli Dichotic Sentences"));
        Click("Add Stimuli");
        Click("Visualize");
        Click("Continue");
        Assert.IsType<VisualizationPanelUI>(scene.ActivePanel);

        // A clip is two sentence durations plus 2048 sample frames long, and the label shows this
        // length in seconds at 44100 frames per second, to three decimals.
        int frames = (int)(2 * StandInServer.ClipDuration * StandInServer.SamplingRate) + 2048;
        foreach (string stimulus in new[] { "Standard", "Target" })
        {
            Assert.Equal($"{stimulus}: {frames / 44100.0:0.000} s, 2 channels", Find<Text>(stimulus).text);
            foreach (string plot in new[] { "Waveform", "Envelope", "Spectrogram" })
            {
                Texture2D texture = (Texture2D)Find<RawImage>($"{stimulus} {plot}").texture;
                Color[] pixels = Enumerable.Range(0, texture.width * texture.height).Select(i => texture.GetPixel(i % texture.width, i / texture.width)).ToArray();
                // A plot counts as drawn if it has at least one pixel that is neither white nor
                // black.
                Assert.Contains(pixels, x => !x.Equals(Color.white) && !x.Equals(Color.black));
            }
        }

        Assert.Null(SceneConsole.Execute(scene, "select Stimulus Target"));
        Click("Save");
        // Save writes the selected stimulus under the assessment's name, and the file must be
        // stereo with as many frames as the label reported.
        Assert.True(WaveEncoding.LoadFile(Path.Combine(folder, "Stimuli", "Pairs Target.wav"), out int channels, out float[] samples));
        Assert.Equal(2, channels);
        Assert.Equal(frames, samples.Length / 2);
        Click("Done");
        Assert.IsType<AssessmentSettingsUI>(scene.ActivePanel);
        Assert.Empty(exceptions);
    }
}
