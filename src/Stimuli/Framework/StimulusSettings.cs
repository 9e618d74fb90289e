/*
 * Builds each tone's waveform from a duty cycle, the sideband tones of an amplitude-modulated
 * carrier, and the fixed or roving settings that modulated and multi-burst stimuli read.
 * SquareWaveform and TriangleWaveform turn the current duty cycle into a shape over one period.
 * PeriodicWave evaluates that shape sample by sample for one ComplexCarrierTone, and StreamAdder
 * sums one wave per tone. ModulationExtensions expands a carrier, a depth, a rate and a phase into
 * the list of tones whose sum carries the envelope. The remaining classes adapt value stores to
 * per-setting interfaces, converting milliseconds to seconds where a duration is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Mathematics;

// Stimulus-specific settings.
namespace Stimuli.Synthesized
{
    /// <summary>Each tone rendered as a square wave of the given duty cycle.</summary>
    [PropertyChoiceTitle("Square Wave")]
    public class SquareWaveform : StimulusPropertyGroup, IWaveform
    {
        [AppendSelection(typeof(FixedDutyCycle), typeof(RovingDutyCycle), typeof(ControlledDutyCycle))]
        public IDutyCycle DutyCycle { get; set; }

        /// <summary>
        /// Shape() is built once here and handed to every wave of the sum, so all components of one
        /// stream share a single duty cycle.
        /// </summary>
        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) => PeriodicWave.Sum(components, Shape());
        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => new PeriodicWave(component, Shape());

        /// <summary>High for the duty cycle of each period, low for the rest, without DC.</summary>
        private Func<double, double> Shape()
        {
            // The duty cycle is read when the shape is built, not per sample: with a roving duty
            // cycle, each stream keeps the value drawn here for its whole length.
            double duty = DutyCycle.GetDutyCycle();
            // Adding 1 - 2·duty cancels the mean of the ±1 square, which is 2·duty - 1. Example:
            // duty 0.25 gives 1.5 for the first quarter and -0.5 after it, averaging 0.25·1.5 +
            // 0.75·(-0.5) = 0.
            return x => (x < duty ? 1.0 : -1.0) + 1.0 - 2.0 * duty;
        }
    }

    /// <summary>Each tone rendered as a triangle wave whose rise takes the given duty cycle.</summary>
    [PropertyChoiceTitle("Triangle Wave")]
    public class TriangleWaveform : StimulusPropertyGroup, IWaveform
    {
        [AppendSelection(typeof(FixedDutyCycle), typeof(RovingDutyCycle), typeof(ControlledDutyCycle))]
        public IDutyCycle DutyCycle { get; set; }

        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) => PeriodicWave.Sum(components, Shape());
        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => new PeriodicWave(component, Shape());

        /// <summary>Rises from -1 to 1 over the duty cycle of each period, falls over the rest.</summary>
        private Func<double, double> Shape()
        {
            // As for the square wave, the duty cycle is fixed for the life of the returned shape.
            double duty = DutyCycle.GetDutyCycle();
            // The rising branch runs from -1 at x = 0 to 1 at x = duty, and the falling one from
            // there to -1 at x = 1, so the wave joins up across periods. Example: duty 0.5 gives 0
            // at x = 0.25, 1 at 0.5 and 0 at 0.75. At duty 0 only the falling branch is taken, at
            // duty 1 only the rising one.
            return x => x < duty ? 2.0 * x / duty - 1.0 : 1.0 - 2.0 * (x - duty) / (1.0 - duty);
        }
    }

    /// <summary>Endless |A|·shape(f·t + arg A / 2π) for one tone; the shape spans one period over [0, 1).</summary>
    internal sealed class PeriodicWave : BGCStream
    {
        private readonly ComplexCarrierTone tone;
        private readonly Func<double, double> shape;
        /// <summary>
        /// Sample index since the last Reset; the phase is recomputed from it for every sample
        /// rather than accumulated.
        /// </summary>
        private long position;

        public PeriodicWave(ComplexCarrierTone tone, Func<double, double> shape)
        {
            this.tone = tone;
            this.shape = shape;
        }

        /// <summary>The sum of one wave per tone (endless silence for none).</summary>
        public static IBGCStream Sum(IEnumerable<ComplexCarrierTone> tones, Func<double, double> shape) =>
            new StreamAdder(tones.Select(x => new PeriodicWave(x, shape)).ToList());

        public override int Channels => 1;
        /// <summary>
        /// Reported as int.MaxValue samples long, since Read never runs short and always returns
        /// the full count.
        /// </summary>
        public override int ChannelSamples => int.MaxValue;

        public override int Read(float[] data, int offset, int count)
        {
            // Magnitude and starting phase are taken from the complex amplitude once per call;
            // dividing by 2π turns the phase into a fraction of a period.
            double magnitude = tone.amplitude.Magnitude;
            double start = tone.amplitude.Phase / (2.0 * Math.PI);
            for (int i = 0; i < count; i++)
            {
                // Deriving the cycle from the absolute sample count keeps rounding error from
                // building up across calls. Example: 441 Hz at a 44100 Hz rate with start 0 gives
                // cycle 1.5 at position 150, so the shape is read at 0.5.
                double cycle = tone.frequency * position++ / SamplingRate + start;
                // Math.Floor, unlike a cast, keeps the fraction in [0, 1) even when a negative
                // phase makes the cycle negative.
                data[offset + i] = (float)(magnitude * shape(cycle - Math.Floor(cycle)));
            }

            return count;
        }

        /// <summary>
        /// Rewinding restarts at the tone's own phase, so a replayed stream repeats its samples.
        /// </summary>
        public override void Reset() => position = 0;
    }
}

namespace Stimuli.STM
{
    /// <summary>
    /// The first argument of each display attribute is the key carried by a DisplayInputField
    /// property of the base classes, here Value and StandardValue.
    /// </summary>
    [DoubleFieldDisplay("Value", "Modulation Rate", 4.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Modulation Rate", 4.0, 0.0, 10000.0, "Hz")]
    public class FixedTemporalModulationRate : SimpleDoubleValueStore, ITemporalModulationRate
    {
        /// <summary>
        /// The standard interval gets Value or a separate StandardValue, as the chosen standard
        /// behavior decides.
        /// </summary>
        double ITemporalModulationRate.GetTemporalModulationRate(bool target) => GetValue(target);
    }

    /// <summary>
    /// Defaults to one draw per Interval phase.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Temporal Rate Lower Bound", 3.2, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Temporal Rate Upper Bound", 4.8, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Temporal Rate Central Value", 4.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Temporal Rate Roving Radius", 0.8, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Temporal Rate Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingTemporalModulationRate : RandomizingDoubleProperty, ITemporalModulationRate
    {
        /// <summary>
        /// The target flag is ignored: target and standard differ only through separate draws, as
        /// the generation phase allows.
        /// </summary>
        double ITemporalModulationRate.GetTemporalModulationRate(bool target) => DoubleValue;
    }

    [DoubleFieldDisplay("BaseValue", "Base Rate", 4.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Rate", 0.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Rate", 0.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Rate", 10000.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Rate", 0.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.5, 0.0, 100.0, "Hz")]
    public class ControlledTemporalModulationRate : ControlledDoubleProperty, ITemporalModulationRate
    {
        double ITemporalModulationRate.GetTemporalModulationRate(bool target) => GetValue(target);
    }

    /// <summary>Sidebands of a carrier tone whose amplitude is modulated at a rate, for dB (exponential) and linear depths.</summary>
    public static class ModulationExtensions
    {
        /// <summary>
        /// Upper limit on the sideband order, reached only while the weights stay above the 1e-4
        /// cutoff.
        /// </summary>
        private const int MaxOrder = 64;

        /// <summary>
        /// Envelope exp(a·cos θ), θ = 2π·rate·t + phase, a = depth·ln10/40 (dB peak to trough, as the ripple clips
        /// take it): sideband n has weight I|n|(a) (cached by order) and phase n·phase. Orders stop once their weight
        /// falls below 1e-4 of the carrier's.
        /// </summary>
        public static IEnumerable<ComplexCarrierTone> ExpCarrierToneSideBands(this IExponentialModulator modulator,
            double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache,
            double modulationRate, double spectralPhase)
        {
            // Example: a 20 dB depth gives a ≈ 1.151, so the envelope spans exp(±1.151), a
            // peak-to-trough amplitude ratio of exp(2a) = 10, which is 20 dB.
            double argument = modulationDepth * Math.Log(10.0) / 40.0;
            // The cache is keyed by order alone, so a caller's dictionary must serve one depth and
            // one BesselCache only; weights stored for another depth would be reused as they are.
            double Weight(int order)
            {
                if (!sideBandCache.TryGetValue(order, out double weight))
                {
                    sideBandCache[order] = weight = modulator.BesselCache.GetBesselI(order, argument);
                }

                return weight;
            }

            List<ComplexCarrierTone> tones = new List<ComplexCarrierTone>();
            // The carrier keeps its own phase and is scaled by I0(a).
            AddSideBand(tones, carrierTone, 0, Weight(0), 0.0);
            // Weight(0) and Weight(n) are read again on every check and in the body, but after the
            // first call they come from the cache.
            for (int n = 1; n <= MaxOrder && Weight(n) > 1e-4 * Weight(0); n++)
            {
                // Lower bands take the negated phase, as in the expansion of exp(a·cos θ). Each
                // order adds its lower band and then its upper band, so the list is not sorted by
                // frequency.
                AddSideBand(tones, carrierTone, -n * modulationRate, Weight(n), -n * spectralPhase);
                AddSideBand(tones, carrierTone, n * modulationRate, Weight(n), n * spectralPhase);
            }

            return tones;
        }

        /// <summary>Envelope 1 + depth·cos θ: the carrier and two sidebands of depth/2.</summary>
        public static IEnumerable<ComplexCarrierTone> LinCarrierToneSideBands(this IModulationEnvelope modulator,
            double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache,
            double modulationRate, double spectralPhase)
        {
            List<ComplexCarrierTone> tones = new List<ComplexCarrierTone>();
            // Example: depth 1 gives bands of 0.5 on either side of the carrier and an envelope
            // running from 0 to 2. This list comes out in rising frequency.
            AddSideBand(tones, carrierTone, -modulationRate, 0.5 * modulationDepth, -spectralPhase);
            AddSideBand(tones, carrierTone, 0.0, 1.0, 0.0);
            AddSideBand(tones, carrierTone, modulationRate, 0.5 * modulationDepth, spectralPhase);
            return tones;
        }

        private static void AddSideBand(List<ComplexCarrierTone> tones, ComplexCarrierTone carrierTone, double offset, double weight, double phase)
        {
            // Bands at or below 0 Hz are dropped rather than folded back, so a carrier below
            // n·rate loses those lower bands.
            if (carrierTone.frequency + offset > 0.0)
            {
                // Multiplying by the polar weight scales the carrier's magnitude by weight and
                // adds phase to its argument.
                tones.Add(new ComplexCarrierTone(carrierTone.frequency + offset,
                    carrierTone.amplitude * Complex64.FromPolarCoordinates(weight, phase)));
            }
        }
    }
}

namespace Stimuli.MultiBurst
{
    [IntFieldDisplay("Value", "Chord Count", 10, 1, 10000, "chords")]
    public class FixedChordCount : SimpleValueStore<int>, IChordCount
    {
        /// <summary>
        /// Target and standard get the same count.
        /// </summary>
        int IChordCount.GetChordCount(bool target) => Value;
    }

    /// <summary>
    /// Defaults to one count per Interval phase, unlike the chord timing settings below, which draw
    /// on every read.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [IntFieldDisplay("LowerBound", "Chord Count Lower Bound", 8, 1, 10000, "chords")]
    [IntFieldDisplay("UpperBound", "Chord Count Upper Bound", 12, 1, 10000, "chords")]
    [IntFieldDisplay("CentralValue", "Chord Count Central Value", 10, 1, 10000, "chords")]
    [IntFieldDisplay("RovingRadius", "Chord Count Roving Radius", 2, 0, 10000, "chords")]
    public class RovingChordCount : RandomizingIntProperty, IChordCount
    {
        int IChordCount.GetChordCount(bool target) => IntValue;
    }

    [DoubleFieldDisplay("Value", "Inter-Chord Interval", 40, 0, 10000, "ms")]
    public class FixedInterChordInterval : SimpleValueStore<double>, IInterChordInterval
    {
        /// <summary>
        /// Milliseconds to seconds: 40 ms returns 0.04.
        /// </summary>
        double IInterChordInterval.GetInterChordInterval() => 0.001 * Value;
    }

    /// <summary>
    /// Defaults to Instance, so each read draws a new interval.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Instance, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Inter-Chord Interval Lower Bound", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Inter-Chord Interval Upper Bound", 60, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Inter-Chord Interval Central Value", 40, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Inter-Chord Interval Roving Radius", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Inter-Chord Interval Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingInterChordInterval : RandomizingDoubleProperty, IInterChordInterval
    {
        double IInterChordInterval.GetInterChordInterval() => 0.001 * DoubleValue;
    }

    [DoubleFieldDisplay("Value", "Chord Duration", 60, 0, 10000, "ms")]
    public class FixedChordDuration : SimpleValueStore<double>, IChordDuration
    {
        /// <summary>
        /// Converted to seconds like the interval; the target flag is ignored.
        /// </summary>
        double IChordDuration.GetChordDuration(bool target) => 0.001 * Value;
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Instance, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Chord Duration Lower Bound", 40, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Chord Duration Upper Bound", 80, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Chord Duration Central Value", 60, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Chord Duration Roving Radius", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Chord Duration Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingChordDuration : RandomizingDoubleProperty, IChordDuration
    {
        double IChordDuration.GetChordDuration(bool target) => 0.001 * DoubleValue;
    }

    [IntFieldDisplay("Value", "Tones Per Chord", 12, 1, 10000, "tones")]
    public class FixedChordToneCount : SimpleValueStore<int>, IChordToneCount
    {
        int IChordToneCount.GetChordToneCount(bool target) => Value;
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Instance, "GenFreq0123")]
    [IntFieldDisplay("LowerBound", "Tones Per Chord Lower Bound", 8, 1, 10000, "tones")]
    [IntFieldDisplay("UpperBound", "Tones Per Chord Upper Bound", 16, 1, 10000, "tones")]
    [IntFieldDisplay("CentralValue", "Tones Per Chord Central Value", 12, 1, 10000, "tones")]
    [IntFieldDisplay("RovingRadius", "Tones Per Chord Roving Radius", 4, 0, 10000, "tones")]
    public class RovingChordToneCount : RandomizingIntProperty, IChordToneCount
    {
        int IChordToneCount.GetChordToneCount(bool target) => IntValue;
    }
}
