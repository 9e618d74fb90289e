/*
 * Renders a stimulus collection into a fixed number of audio slots and tracks when each slot is
 * ready to play, save or draw. The constructor creates the slots and one sound base per stimulus,
 * and wires per-thread randomizers into the collection. BuildSet moves the collection into its
 * trial phase and rebuilds slots starting at 0. Each slot is built by summing every sound base's
 * stream for that slot, applying the collection's transforms and caching the result. Readiness
 * flags are updated under a lock so that builds queued on pool threads can set them, and GetClips,
 * GetClip and the plotting methods check them before reading a slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BGC.Audio;
using BGC.Audio.AnalyticStreams;
using BGC.Audio.Filters;
using BGC.Audio.Visualization;
using BGC.Mathematics;
using UnityEngine;

public partial class StimulusCollectionRenderer
{
    private readonly Stimuli.StimulusCollection stimulusCollection;

    /// <summary>
    /// One sound base per stimulus, in collection order; every slot is built from all of them.
    /// </summary>
    private readonly List<SoundBase> soundBases;

    /// <summary>
    /// One entry per slot, each list starting at null or false. stimReady[i] turns true only after
    /// stimuli[i] has been assigned by a build.
    /// </summary>
    private readonly List<IBGCStream> stimuli;
    private readonly List<bool> stimReady;
    private readonly List<bool> stimIsTarget;

    private System.Random Randomizer => _randomizer.Value;

    private readonly object _stimReadyLock = new object();
    /// <summary>
    /// True when every slot is marked ready; a renderer with zero slots also reports true.
    /// </summary>
    public bool AllSoundsReady => !stimReady.Contains(false);
    public bool SoundReady(int index) => stimReady[index];

    /// <summary>
    /// Each thread gets its own System.Random seeded from CustomRandom.Next, so a build on a pool
    /// thread never shares an instance with another thread.
    /// </summary>
    private readonly ThreadLocal<System.Random> _randomizer = new ThreadLocal<System.Random>(() => new System.Random(CustomRandom.Next()));

    /// <summary>
    /// Always false here, so RebuildSubset takes the serial path on the calling thread.
    /// </summary>
    private bool BuildParallel => false;

    /// <summary>
    /// Exceptions from pool-thread builds are queued here instead of being thrown.
    /// </summary>
    public Queue<Exception> cachedExceptions = new Queue<Exception>();

    /// <summary>
    /// maxStimuli fixes the number of slots; indices passed later must lie between 0 and maxStimuli
    /// - 1. The randomizers get a factory rather than an instance, so each call reads the current
    /// thread's Random. The collection is then put in its Task phase.
    /// </summary>
    public StimulusCollectionRenderer(Stimuli.StimulusCollection stimulusCollection, int maxStimuli)
    {
        this.stimulusCollection = stimulusCollection;

        stimReady = new List<bool>(maxStimuli);
        stimuli = new List<IBGCStream>(maxStimuli);
        stimIsTarget = new List<bool>(maxStimuli);
        for (int i = 0; i < maxStimuli; i++)
        {
            stimuli.Add(null);
            stimIsTarget.Add(false);
            stimReady.Add(false);
        }

        soundBases = stimulusCollection.Stimuli.Select(x => x.ConstructSound()).ToList();
        
        stimulusCollection.InitializeAllRandomizers(() => Randomizer);
        stimulusCollection.InitiatePhase(Stimuli.GenerationPhase.Task);
    }

    /// <summary>
    /// Returns the first sound base of this renderer type and throws if the collection holds none;
    /// GetDSIRenderer works the same way.
    /// </summary>
    public Stimuli.SpatialRelease.SpatialReleaseRenderer GetSRRenderer()
    {
        var spatialReleaseRenderer = soundBases.OfType<Stimuli.SpatialRelease.SpatialReleaseRenderer>().FirstOrDefault();
        if (spatialReleaseRenderer == null)
        {
            throw new Exception("SpatialReleaseRenderer not found!");
        }

        return spatialReleaseRenderer;
    }

    public Stimuli.DichoticSentences.DichoticSentencesRenderer GetDSIRenderer()
    {
        var dichoticSentencesRenderer = soundBases.OfType<Stimuli.DichoticSentences.DichoticSentencesRenderer>().FirstOrDefault();
        if (dichoticSentencesRenderer == null)
        {
            throw new Exception("DichoticSentencesRenderer not found!");
        }

        return dichoticSentencesRenderer;
    }

    /// <summary>
    /// Because this is an iterator, the readiness check runs when enumeration starts, not when
    /// GetClips is called.
    /// </summary>
    public virtual IEnumerable<IBGCStream> GetClips()
    {
        if (!AllSoundsReady)
        {
            throw new Exception("Sounds not ready!");
        }
        for (int i = 0; i < stimuli.Count; i++)
        {
            yield return stimuli[i];
        }
    }

    public virtual IBGCStream GetClip(int index)
    {
        if (!SoundReady(index))
        {
            throw new Exception($"Sound {index} not ready!");
        }

        return stimuli[index];
    }

    /// <summary>
    /// Packs the arguments for a thread-pool work item, which receives a single object.
    /// </summary>
    private readonly struct BuilderInfo
    {
        public readonly StimulusCollectionRenderer stimulusCollectionRenderer;
        public readonly bool target;
        public readonly int index;

        public BuilderInfo(StimulusCollectionRenderer stimulusCollectionRenderer, bool target, int index)
        {
            this.stimulusCollectionRenderer = stimulusCollectionRenderer;
            this.target = target;
            this.index = index;
        }
    }
    /// <summary>
    /// Marks the slots not ready before storing their target flags and building, so readers see
    /// false until each new stream is in place. For example, isTarget {true, false} with
    /// startingIndex 3 rebuilds slot 3 as a target and slot 4 as a non-target. isTarget is
    /// enumerated twice, once for the count and once for the flags.
    /// </summary>
    public void RebuildSubset(IEnumerable<bool> isTarget, int startingIndex)
    {
        int count = isTarget.Count();
        lock (_stimReadyLock)
        {
            for (int i = 0; i < count; i++)
            {
                stimReady[startingIndex + i] = false;
            }
        }

        int index = startingIndex;
        foreach (var target in isTarget)
        {
            stimIsTarget[index++] = target;
        }

        // The parallel path registers this renderer with SoundExceptionMonitor and queues one work
        // item per slot. The serial path builds the slots in order and returns only after every
        // one is ready.
        if (BuildParallel)
        {
            SoundExceptionMonitor.QueueSoundForMonitoring(this);
            for (int i = startingIndex; i < startingIndex + count; i++)
            {
                ThreadPool.QueueUserWorkItem(BuildStimulus, new BuilderInfo(this, stimIsTarget[i], i));
            }
        }
        else
        {
            for (int i = startingIndex; i < startingIndex + count; i++)
            {
                SeriesBuildMethod(stimIsTarget[i], i);
            }
        }
    }

    public void RebuildStimulus(bool target, int index)
    {
        RebuildSubset(new[] { target }, index);
    }

    /// <summary>
    /// Every sound base gets PrepareForBuilding, and the collection enters the Trial phase, before
    /// any slot of the new set is built.
    /// </summary>
    public void BuildSet(IEnumerable<bool> isTarget)
    {
        foreach (var soundBase in soundBases)
        {
            soundBase.PrepareForBuilding();
        }

        stimulusCollection.InitiatePhase(Stimuli.GenerationPhase.Trial);
        RebuildSubset(isTarget, 0);
    }

    private static void BuildStimulus(object stateInfo)
    {
        var info = (BuilderInfo)stateInfo;
        info.stimulusCollectionRenderer.ParallelBuildMethod(info.target, info.index);
    }

    /// <summary>
    /// An exception from BuildBuffer propagates from here and leaves the slot marked not ready.
    /// </summary>
    public void SeriesBuildMethod(bool target, int index)
    {
        BuildBuffer(target, index);
        lock (_stimReadyLock)
        {
            stimReady[index] = true;
        }
    }

    /// <summary>
    /// Marks the slot ready even when the build threw, so a waiting caller is not blocked; the slot
    /// then keeps whatever stream it held before.
    /// </summary>
    public void ParallelBuildMethod(bool target, int index)
    {
        try
        {
            BuildBuffer(target, index);
        }
        catch (Exception e)
        {
            cachedExceptions.Enqueue(e);
        }
        
        lock (_stimReadyLock)
        {
            stimReady[index] = true;
        }
    }

    /// <summary>
    /// Enters the Interval phase, then sums the streams each sound base returns for this target
    /// flag and slot, dropping any null stream. It applies the collection transforms with the same
    /// target flag, caches the result and passes it through SafeStereoUpChannel.
    /// </summary>
    private void BuildBuffer(bool target, int index)
    {
        stimulusCollection.InitiatePhase(Stimuli.GenerationPhase.Interval);
        stimuli[index] = stimulusCollection.TransformCollection
                                           .ApplyTransforms(new StreamAdder(soundBases.Select(x => x.BuildStream(target, index))
                                                                                      .Where(x => x != null)), target)
                                           .Cache()
                                           .SafeStereoUpChannel();
    }

    /// <summary>
    /// Resets the slot's stream before range fitting. Mono output is up-channelled to two channels
    /// before writing, and only IO exceptions are caught and logged.
    /// </summary>
    public void Save(int index, string filepath)
    {
        try
        {
            stimuli[index].Reset();
            var fittedClip = stimuli[index].SlowRangeFitter();
            if (fittedClip.Channels == 1)
            {
                fittedClip = fittedClip.UpChannel(2);
            }

            WaveEncoding.SaveStream(filepath, fittedClip, true);
        }
        catch (System.IO.IOException e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// A collection with no stimuli always gives a blank 10 by 10 white texture, whatever the plot
    /// type.
    /// </summary>
    public PlotData GenerateGraphic(int index, PlotType plotType)
    {
        if (stimulusCollection.Stimuli.Count == 0)
        {
            return GenerateEmptyGraphic();
        }

        switch (plotType)
        {
            case PlotType.Spectrogram:
                return GetSpectrogram(200, 8000, false, index);
            case PlotType.Waveform:
                return GetLinePlot(index);
            case PlotType.Envelope:
                return RenderEnvelope(index);
            default:
                Debug.LogError($"Unexpected PlotType: {plotType}");
                return GenerateEmptyGraphic();
        }
    }

    private EmptyPlotData GenerateEmptyGraphic()
    {
        var plotData = new EmptyPlotData
        {
            plot = new Texture2D(10, 10)
        };
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                plotData.plot.SetPixel(i,j, Color.white);
            }
        }
        plotData.plot.Apply();

        return plotData;
    }

    /// <summary>
    /// Draws the slot's two interleaved channels on an 800 by 800 texture around a black line at
    /// row 400, with channel 1 in red and channel 0 in blue.
    /// </summary>
    private PlotData GetLinePlot(int index = 0)
    {
        if (!SoundReady(index))
        {
            Debug.LogError("Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        var plot = new Texture2D(800, 800);
        float[] samples = stimuli[index].Cache().Samples;
        float duration = (float) stimuli[index].Duration();
        // maxAmp is the peak absolute sample over both channels, and scaleFactor maps it to 400
        // pixels. With maxAmp 0.5 the factor is 800, so a sample of 0.5 lands on row 800.
        float maxAmp = 0;
        for (int i = 0; i < samples.Length; i++)
        {
            if (samples[i] > maxAmp)
            {
                maxAmp = samples[i];
            }
            else if (-samples[i] > maxAmp)
            {
                maxAmp = -samples[i];
            }
        }
        float scaleFactor = 800f / (2f*maxAmp);

        for (int i = 0; i < 800; i++)
        {
            for (int j = 0; j < 800; j++)
            {
                plot.SetPixel(i,j, Color.white);
            }
        }

        // midline
        int midline = 400;
        for (int j = 0; j < 800; j++)
        {
            plot.SetPixel(j,midline, Color.black);
        }
        
        // waveform
        int channel = 1;
        // Samples are interleaved, so mid is the frame count and samples[2 * i + channel] is frame
        // i of that channel.
        int mid = samples.Length / 2;
        int x1Int = 0;
        int y1Int = 400 + (int) Math.Floor(scaleFactor * samples[channel]);
        for (int i = 1; i < mid; i++)
        {
            int x0Int = x1Int;
            // x is the frame's time as a fraction of the duration, spread across 800 pixels; at
            // 44100 Hz and 2 s, frame 44100 maps to x 400.
            x1Int = (int) Math.Floor(i * 800 / (stimuli[index].SamplingRate * duration));

            int y0Int = y1Int;
            y1Int = 400 + (int) Math.Floor(scaleFactor * samples[2 * i + channel]);
            
            PlotUtility.DrawLine(x0Int,y0Int,x1Int, y1Int, plot, Color.red);
        }
        channel = 0;
        x1Int = 0;
        y1Int = 400 + (int) Math.Floor(scaleFactor * samples[channel]);
        for (int i = 1; i < mid; i++)
        {
            int x0Int = x1Int;
            x1Int = (int) Math.Floor(i * 800 / (stimuli[index].SamplingRate * duration));
            
            int y0Int = y1Int;
            y1Int = 400 + (int) Math.Floor(scaleFactor * samples[2 * i + channel]);
            
            PlotUtility.DrawLine(x0Int,y0Int,x1Int, y1Int, plot, Color.blue);
        }

        plot.Apply();
        
        var plotData = new SimplePlotData();
            plotData.plot = plot;
            plotData.xBounds = new Vector2(0, duration);
            plotData.yBounds = new Vector2(-maxAmp, maxAmp);

        return plotData;
    }

    /// <summary>
    /// Splits the slot into left and right channels, turns each into an amplitude envelope through
    /// its analytic stream, and merges them back so that channel 0 is left and channel 1 is right.
    /// </summary>
    private PlotData RenderEnvelope(int index = 0)
    {
        if (!SoundReady(index))
        {
            Debug.LogError("Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        var plot = new Texture2D(800, 800);
        var leftEnvelopeStream = stimuli[index]
                              .StreamCache()
                              .Split(out var rightChannel)
                              .ToAnalyticStream()
                              .ToEnvelopeStream();
        var rightEnvelopeStream = rightChannel.ToAnalyticStream().ToEnvelopeStream();
        float[] samples = new StreamMergeFilter(new IBGCStream[] { leftEnvelopeStream, rightEnvelopeStream }).Cache().Samples;
        float duration = (float) stimuli[index].Duration();
        float maxAmp = 0;
        for (int i = 0; i < samples.Length; i++)
        {
            if (samples[i] > maxAmp)
            {
                maxAmp = samples[i];
            }
        }
        // Envelopes are non-negative, so maxAmp is simply the largest value; scaleFactor maps it
        // to 200 pixels, half of one band.
        float scaleFactor = 800f / (4f*maxAmp);

        for (int i = 0; i < 800; i++)
        {
            for (int j = 0; j < 800; j++)
            {
                plot.SetPixel(i, j, Color.white);
            }
        }

        // midline
        int midline = 400;
        for (int j = 0; j < 800; j++)
        {
            plot.SetPixel(j,midline, Color.black);
        }
        
        // Channel 1 is drawn mirrored about row 200 and channel 0 about row 600, each reaching up
        // to 200 pixels on either side.
        int topLine = 200;
        for (int j = 0; j < 800; j++)
        {
            plot.SetPixel(j,topLine, Color.black);
        }
        
        // waveform
        int channel = 1;
        int mid = samples.Length / 2;
        int x1Int = 0;
        int y1Int = (int) Math.Floor(scaleFactor * samples[channel]);
        for (int i = 1; i < mid; i++)
        {
            int x0Int = x1Int;
            x1Int = (int) Math.Floor(i * 800 / (stimuli[index].SamplingRate * duration));

            int y0Int = y1Int;
            y1Int = (int) Math.Floor(scaleFactor * samples[2 * i + channel]);
            
            PlotUtility.DrawLine(x0Int,topLine-y0Int,x1Int, topLine-y1Int, plot, Color.red);
            PlotUtility.DrawLine(x0Int,topLine+y0Int,x1Int, topLine+y1Int, plot, Color.red);
        }
        
        int bottomLine = 600;
        for (int j = 0; j < 800; j++)
        {
            plot.SetPixel(j,bottomLine, Color.black);
        }
        channel = 0;
        x1Int = 0;
        y1Int = (int) Math.Floor(scaleFactor * samples[channel]);
        for (int i = 1; i < mid; i++)
        {
            int x0Int = x1Int;
            x1Int = (int) Math.Floor(i * 800 / (stimuli[index].SamplingRate * duration));
            
            int y0Int = y1Int;
            y1Int = (int) Math.Floor(scaleFactor * samples[2 * i + channel]);
            
            PlotUtility.DrawLine(x0Int,bottomLine-y0Int,x1Int, bottomLine-y1Int, plot, Color.blue);
            PlotUtility.DrawLine(x0Int,bottomLine+y0Int,x1Int, bottomLine+y1Int, plot, Color.blue);
        }

        plot.Apply();
        
        var plotData = new SimplePlotData();
            plotData.plot = plot;
            plotData.xBounds = new Vector2(0, duration);
            // The y range spans 4 * maxAmp, matching the scale of 800 pixels per 4 * maxAmp.
            plotData.yBounds = new Vector2(-2*maxAmp,  2*maxAmp);

        return plotData;
    }
}
