/*
 * Renders stimuli as the task engines do and measures their samples: silence runs, zero-crossing
 * frequencies, energy centroids, RMS levels, envelope modulation and tone amplitudes. Renderer
 * builds an assessment holding one stimulus with its defaults and lets the test edit the stimulus.
 * It then passes the assessment through prepare, which is Clone unless another function is given,
 * and constructs the collection's renderer. Trial builds one set of intervals and caches each clip
 * as interleaved stereo samples. Channel picks out one ear, and the other helpers turn samples
 * into seconds or levels at the fixed 44100 Hz rate, with Expected giving the RMS a calibrated
 * level should produce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BGC.Audio;
using Stimuli;
using Stimuli.Clicks;
using Stimuli.CustomCalibration;
using Stimuli.FM;
using Stimuli.GapDetection;
using Stimuli.MultiBurst;
using Stimuli.STM;
using Stimuli.Transforms;
using Xunit;

/// <summary>Stimuli rendered as the task engines render them, checked on their samples.</summary>
[Collection("engine")]
public class AudioTests
{
    /// <summary>
    /// Every sample count and time in these tests is derived from this rate.
    /// </summary>
    private const double Fs = 44100.0;

    /// <summary>A new assessment holding one stimulus with its defaults, edited, copied as the engine copies it.</summary>
    private static StimulusCollectionRenderer Renderer<T>(Action<T> setup, Func<AssessmentInfo, AssessmentInfo> prepare = null)
        where T : StimulusBase, new()
    {
        AssessmentInfo assessment = new AssessmentInfo();
        PropertyGroupExtensions.BuildPartialPropertyGroup(assessment);
        T stimulus = new T();
        PropertyGroupExtensions.BuildPartialPropertyGroup(stimulus);
        setup(stimulus);
        assessment.StimulusCollection.Stimuli.Add(stimulus);
        // The sound is built from what prepare returns, which by default is the assessment's
        // Clone.
        return (prepare ?? (x => x.Clone()))(assessment).StimulusCollection.ConstructSound();
    }

    /// <summary>One trial: the interleaved stereo samples of each interval.</summary>
    private static float[][] Trial(StimulusCollectionRenderer renderer, params bool[] targets)
    {
        // BuildSet must run before GetClip; there is one flag per interval, and clip i follows
        // flag i.
        renderer.BuildSet(targets);
        return targets.Select((_, i) => renderer.GetClip(i).Cache().Samples).ToArray();
    }

    private static float[][] Trial<T>(Action<T> setup, params bool[] targets) where T : StimulusBase, new() =>
        Trial(Renderer(setup), targets);

    private static float[] Channel(float[] stereo, int channel) =>
        Enumerable.Range(0, stereo.Length / 2).Select(i => stereo[2 * i + channel]).ToArray();

    private static double Rms(IEnumerable<float> samples) => Math.Sqrt(samples.Average(x => (double)x * x));

    private static double Db(double ratio) => 20.0 * Math.Log10(ratio);

    /// <summary>Energy-weighted mean time (s).</summary>
    private static double Centroid(float[] x) =>
        x.Select((v, i) => (double)v * v * i).Sum() / x.Sum(v => (double)v * v) / Fs;

    /// <summary>Upward zero crossings (s), linearly interpolated.</summary>
    private static List<double> Crossings(float[] x)
    {
        List<double> times = new List<double>();
        for (int i = 1; i < x.Length; i++)
        {
            // An upward crossing is a negative sample followed by a non-negative one.
            if (x[i - 1] < 0f && x[i] >= 0f)
            {
                // Linear interpolation: for -0.2 then 0.6 the fraction is 0.2 / 0.8 = 0.25, so the
                // crossing lies a quarter sample after i - 1.
                times.Add((i - 1 + x[i - 1] / (double)(x[i - 1] - x[i])) / Fs);
            }
        }

        return times;
    }

    /// <summary>
    /// Each 20 dB above the reference level multiplies StandardRMS by ten, and 10 dB multiplies it
    /// by about 3.162.
    /// </summary>
    private static double Expected(double levelDB) =>
        Normalization.StandardRMS * Math.Pow(10.0, (levelDB - Calibration.DefaultReferenceLevel) / 20.0);

    [Fact]
    public void GapInNoiseSitsAtItsOffsetInTheTargetOnly()
    {
        float[][] clips = Trial<GapDetectionStimulus>(s =>
        {
            FixedGapDuration gap = (FixedGapDuration)s.GapDuration;
            gap.Value = 20.0;
            // The split standard behaviour sets the standard's gap to 0, so only the target
            // interval has one.
            gap.StandardBehavior = new SplitStandardBehavior<double> { StandardValue = 0.0 };
            ((FixedGapPosition)s.GapPosition).Value = 50.0;
        }, true, false);

        // Longest run of silence in each interval: (start, length).
        (int start, int length) Silence(float[] x)
        {
            (int start, int length) best = (0, 0);
            for (int i = 0, run = 0; i < x.Length; i++)
            {
                run = x[i] == 0f ? run + 1 : 0;
                if (run > best.length)
                {
                    best = (i - run + 1, run);
                }
            }

            return best;
        }

        float[] target = Channel(clips[0], 0);
        // The 500 ms default duration gives floor(44100 × 0.5 + 1) = 22051 samples.
        Assert.Equal(22051, target.Length);
        (int start, int length) = Silence(target);
        Assert.Equal(882, length, 1.0);
        // The 20 ms gap is 882 samples, and its centre sits 50 ms (2205 samples) after the
        // midpoint 11025, so the gap starts 441 samples before that centre.
        Assert.Equal(22051 / 2 + 2205 - 441, start, 1.0);
        Assert.True(Silence(Channel(clips[1], 0)).length < 4);

        // An offset reaching past the end keeps the gap, and the stimulus its duration, inside the stimulus.
        float[] late = Channel(Trial<GapDetectionStimulus>(s =>
        {
            ((FixedGapDuration)s.GapDuration).Value = 20.0;
            ((FixedGapPosition)s.GapPosition).Value = 300.0;
        }, true)[0], 0);
        Assert.Equal(22051, late.Length);
        (start, length) = Silence(late);
        Assert.Equal(882, length, 1.0);
        // A gap pushed past the end is placed to finish on the last sample: 22051 - 882.
        Assert.Equal(22051 - 882, start, 1.0);
    }

    [Fact]
    public void FrequencyModulationSwingsTheModulatedEarOnly()
    {
        float[][] clips = Trial<FrequencyModulationStimulus>(s =>
        {
            ((FixedFrequencyModulationRate)s.FrequencyModulationRate).Value = 5.0;
            FixedFrequencyModulationRange range = (FixedFrequencyModulationRange)s.FrequencyModulationRange;
            range.Value = 30.0;
            // The target's right ear swings 5 Hz at ±30 Hz, while the split behaviour gives the
            // standard a range of 0.
            range.StandardBehavior = new SplitStandardBehavior<double> { StandardValue = 0.0 };
            ((OneEarFixedModulation)s.ModulationPresentation).TargetChannel = AudioChannel.Right;
        }, true, false);

        // Instantaneous frequency over each carrier period, at its midpoint.
        IEnumerable<(double time, double frequency)> Frequencies(float[] x)
        {
            List<double> crossings = Crossings(x);
            // Consecutive crossings bound one period, and its inverse is the frequency, placed at
            // the pair's midpoint.
            return crossings.Zip(crossings.Skip(1), (a, b) => (0.5 * (a + b), 1.0 / (b - a)));
        }

        Assert.All(Frequencies(Channel(clips[0], 1)),
            x => Assert.Equal(1000.0 + 30.0 * Math.Sin(2.0 * Math.PI * 5.0 * x.time), x.frequency, 1.0));
        Assert.All(Frequencies(Channel(clips[0], 0)), x => Assert.Equal(1000.0, x.frequency, 0.5));
        Assert.All(Frequencies(Channel(clips[1], 1)), x => Assert.Equal(1000.0, x.frequency, 0.5));
    }

    [Fact]
    public void ClicksReachTheirEarsAfterTheSetDelays()
    {
        float[] dichotic = Trial<SingleClickStimulus>(s => ((FixedInterAuralDelay)s.InterAuralDelay).Value = 0.5, true)[0];
        // A 0.5 ms interaural delay shows as the right channel's energy centroid lying 0.0005 s
        // after the left's, within 10 µs.
        Assert.Equal(0.0005, Centroid(Channel(dichotic, 1)) - Centroid(Channel(dichotic, 0)), 0.00001);

        float[] sequential = Trial<SequentialClicksStimulus>(s =>
        {
            FixedDoubleClickPresentation presentation = (FixedDoubleClickPresentation)s.PresentationOptions;
            presentation.LeadingChannel = AudioChannel.Right;
            // With the lead on the right and the follower on the opposite ear, the second click
            // lands on the left.
            presentation.FollowingChannel = FollowingChannelBehavior.Opposite;
            ((FixedInterClickDelay)s.InterClickDelay).Value = 10.0;
        }, true)[0];
        // The second click starts the delay after the first (4 ms) ends.
        Assert.Equal(0.014, Centroid(Channel(sequential, 0)) - Centroid(Channel(sequential, 1)), 0.00001);
    }

    [Fact]
    public void CalibrationPlaysTheChosenSoundAtItsLevel()
    {
        // The calibration sound is endless (played until stopped), so it is read from its own renderer.
        float[] Play(Calibration.Tone sound, double level)
        {
            CalibrationStimulus stimulus = new CalibrationStimulus
            {
                StimulusLevel = level,
                PresentationChannel = AudioChannel.Right,
                CalibrationSound = sound
            };
            // Truncate(44100) cuts one second from the endless stream so it can be cached.
            return stimulus.ConstructSound().BuildStream(true, 0).Truncate(44100).Cache().Samples;
        }

        float[] tone = Play(Calibration.Tone.Tone400Hz, 60.0);
        // Measurements skip the first 4410 samples (100 ms), and the left channel must be all
        // zeros.
        float[] right = Channel(tone, 1).Skip(4410).ToArray();
        Assert.All(Channel(tone, 0), x => Assert.Equal(0f, x));
        Assert.Equal(Expected(60.0), Rms(right), Expected(60.0) * 0.001);
        List<double> crossings = Crossings(right);
        // The mean period between the first and last crossings must be 1/400 s, within 1e-7 s.
        Assert.Equal(1.0 / 400.0, (crossings.Last() - crossings.First()) / (crossings.Count - 1), 1e-7);
        // Raising the level from 60 to 70 must raise the RMS by 10 dB, within 0.01 dB.
        Assert.Equal(10.0, Db(Rms(Channel(Play(Calibration.Tone.Tone400Hz, 70.0), 1).Skip(4410)) / Rms(right)), 0.01);

        float[] noise = Channel(Play(Calibration.Tone.ContinuousWhiteNoise, 60.0), 1).Skip(4410).ToArray();
        // Noise is held only to within 2% of the expected RMS, against 0.1% for the tone.
        Assert.Equal(Expected(60.0), Rms(noise), Expected(60.0) * 0.02);
    }

    [Fact]
    public void RippleRateShowsInTheTargetEnvelopeOnly()
    {
        float[][] clips = Trial<ChiSTMStimulus>(s =>
        {
            ((FixedTemporalModulationRate)s.TemporalModulationRate).Value = 8.0;
            ((FixedSpectralModulationRate)s.SpectralModulationRate).Value = 0.0;
            FixedExponentialModulation depth = (FixedExponentialModulation)((FixedModulation)s.ModulationDepth).ModulationEnvelope;
            depth.Value = 20.0;
            // The spectral rate is 0, so only the 8 Hz temporal ripple remains; the split
            // behaviour gives the standard a depth of 0.
            depth.StandardBehavior = new SplitStandardBehavior<double> { StandardValue = 0.0 };
        }, true, false);

        // Depth of the envelope (RMS over 10 ms frames) at a rate, relative to its mean.
        double Modulation(float[] stereo, double rate)
        {
            float[] x = Channel(stereo, 0);
            // Frames of 441 samples last 10 ms, and frame i is centred at (i + 0.5) × 0.01 s.
            double[] envelope = Enumerable.Range(0, x.Length / 441).Select(i => Rms(x.Skip(441 * i).Take(441))).ToArray();
            double re = envelope.Select((e, i) => e * Math.Cos(2.0 * Math.PI * rate * (i + 0.5) * 0.01)).Sum();
            double im = envelope.Select((e, i) => e * Math.Sin(2.0 * Math.PI * rate * (i + 0.5) * 0.01)).Sum();
            // Twice the magnitude of the envelope's Fourier component at the rate, over the
            // envelope's sum, gives its relative depth: an envelope 1 + m·cos(2π·rate·t) over
            // whole cycles yields m.
            return 2.0 * Math.Sqrt(re * re + im * im) / envelope.Sum();
        }

        Assert.True(Modulation(clips[0], 8.0) > 0.5);
        // The target must be strongly modulated at 8 Hz but not at 12 Hz, and the standard not at
        // 8 Hz.
        Assert.True(Modulation(clips[0], 12.0) < 0.1);
        Assert.True(Modulation(clips[1], 8.0) < 0.1);
    }

    [Fact]
    public void MultiBurstChordsCarryTheTargetInTheTargetIntervalOnly()
    {
        float[][] clips = Trial<MultiBurstStim>(s =>
        {
            ((FixedChordCount)s.ChordCount).Value = 4;
            ((FixedChordDuration)s.ChordDuration).Value = 50.0;
            ((FixedInterChordInterval)s.InterChordInterval).Value = 30.0;
            // A 20 Hz grid puts the 1 kHz target on a tone whose neighbours vanish over a 50 ms chord.
            ToneComposition tones = (ToneComposition)s.ToneComposition;
            tones.ToneDistribution = ToneDistribution.Linear;
            // With 200 discrete tones the upper bound becomes lower + 3980, so the tones sit 20 Hz
            // apart.
            tones.UpperBound = tones.LowerBound + 20.0 * (tones.DiscreteToneCount - 1);
        }, true, false, false, false);

        // At 44100 Hz a 50 ms chord is 2205 samples and a 30 ms gap 1323, so four chords and three
        // gaps make up the clip.
        int chord = 2205, gap = 1323;
        foreach (float[] clip in clips)
        {
            float[] x = Channel(clip, 0);
            Assert.Equal(4 * chord + 3 * gap, x.Length);
            for (int i = 0; i < 3; i++)
            {
                // Every gap between chords must be exact silence.
                Assert.All(x.Skip(i * (chord + gap) + chord).Take(gap), v => Assert.Equal(0f, v));
            }
        }

        int[] ChordsWithTarget(float[] clip) => Enumerable.Range(0, 4)
            .Where(i => SceneTests.Amplitude(Channel(clip, 0), i * (chord + gap), chord, 1000.0) > 0.5).ToArray();
        Assert.Equal(new[] { 0, 1, 2, 3 }, ChordsWithTarget(clips[0]));
        // Standard intervals may carry the target frequency in some chords, but never in all four.
        Assert.All(clips.Skip(1), x => Assert.True(ChordsWithTarget(x).Length < 4));

        // A masker tone cohering over the next chords leaves a target tone that sits there in place.
        int[,] mask = new int[3, 4];
        mask[1, 2] = MultiBurstRenderer.TONE_RENDER_TARGET;
        MultiBurstRenderer.MarkTone(mask, 0, 2, 3, DecoherencePattern.Rectangular, 0, 0, MultiBurstRenderer.TONE_RENDER_MASKER);
        // Marking from row 0 across three rows of column 2 sets rows 0 and 2, while row 1 keeps
        // the target value it already held.
        Assert.Equal(new[] { 2, 1, 2 }, new[] { mask[0, 2], mask[1, 2], mask[2, 2] });
    }

    [Fact]
    public void RovingValuesAreDrawnAtTheirPhaseWithinBounds()
    {
        // The stimulus duration shows as the interval length: floor(fs·d + 1) frames.
        double[][] Durations(StimulusCollectionRenderer renderer) =>
            Enumerable.Range(0, 2).Select(_ => Trial(renderer, true, false, false, false)
                .Select(x => (x.Length / 2 - 1) / Fs).ToArray()).ToArray();

        // A null phase keeps the default fixed duration, and each phase replaces it with a roving
        // one bounded to 100–900 ms.
        foreach (GenerationPhase? phase in new GenerationPhase?[] { null, GenerationPhase.Interval, GenerationPhase.Trial, GenerationPhase.Task })
        {
            StimulusCollectionRenderer Make() => Renderer<GapDetectionStimulus>(s =>
            {
                if (phase.HasValue)
                {
                    RovingStimulusDuration roving = (RovingStimulusDuration)(s.StimulusDuration = new RovingStimulusDuration());
                    PropertyGroupExtensions.BuildPartialPropertyGroup(roving);
                    roving.GenerationPhase = phase.Value;
                    ((BoundedRovingRange)roving.RovingRange).LowerBound = 100.0;
                    ((BoundedRovingRange)roving.RovingRange).UpperBound = 900.0;
                }
            });

            // task holds two trials from one renderer; other is the first interval from a fresh
            // renderer, which shows whether values are redrawn per task.
            double[][] task = Durations(Make());
            double other = Durations(Make())[0][0];
            // Lengths are floored to whole samples, so the lower bound allows one sample below 0.1
            // s, while the fixed duration stays at 0.5 s.
            Assert.All(task.SelectMany(x => x), x => Assert.InRange(x, phase.HasValue ? 0.1 - 1.0 / Fs : 0.5, phase.HasValue ? 0.9 : 0.5));
            int perTrial = phase == GenerationPhase.Interval ? 4 : 1;
            // Interval draws four different values per trial and the other phases one; Interval
            // and Trial redraw between trials, and every roving phase differs from a fresh
            // renderer, while the fixed duration never does.
            Assert.All(task, x => Assert.Equal(perTrial, x.Distinct().Count()));
            Assert.Equal(phase == GenerationPhase.Interval || phase == GenerationPhase.Trial, task[0][0] != task[1][0]);
            Assert.Equal(phase.HasValue, other != task[0][0]);
        }
    }

    [Fact]
    public void RunnersLevelRegulationSetsTheLevelThroughTheCalibration()
    {
        // The menu's non-public static helper is reached by reflection, so the test applies the
        // same level regulation the runner adds.
        MethodInfo addRegulation = typeof(MenuManager).GetMethod("CloneAndAddLevelRegulation", BindingFlags.NonPublic | BindingFlags.Static);

        float[] Render(Action<LevelRegulatorTransform> edit) => Trial(Renderer<SingleClickStimulus>(s =>
            ((FixedSingleClickPresentation)s.PresentationOptions).Value = AudioChannel.Right, a =>
        {
            // This replaces the default Clone as prepare, and the result must carry level
            // regulation.
            AssessmentInfo regulated = (AssessmentInfo)addRegulation.Invoke(null, new object[] { a });
            Assert.True(regulated.HasLevelRegulation());
            edit(regulated.StimulusCollection.TransformCollection.Transforms.OfType<LevelRegulatorTransform>().Single());
            return regulated;
        }), true)[0];

        float[] plain = Render(x => { });
        // The unedited regulator plays the right-ear click at 50 dB, within 0.1%.
        Assert.Equal(Expected(50.0), Rms(Channel(plain, 1)), Expected(50.0) * 0.001);

        // A dichotic level sets each ear: the louder (left) at 50 dB, the softer 10 dB below.
        float[] dichotic = Render(x =>
        {
            x.StimulusLevel = new DichoticStimulusLevel();
            // Like every replaced part, the new dichotic level is filled with its defaults before
            // use.
            PropertyGroupExtensions.BuildPartialPropertyGroup(x.StimulusLevel as IPropertyGroup);
        });
        Assert.Equal(Expected(50.0), Rms(Channel(dichotic, 0)), Expected(50.0) * 0.001);
        Assert.Equal(Expected(40.0), Rms(Channel(dichotic, 1)), Expected(40.0) * 0.001);
    }
}
