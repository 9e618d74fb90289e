/*
 * Concrete setting groups for stimulus duration, intertrial interval, louder and softer ear
 * levels, carrier compositions and carrier distributions. Each class pairs a value-holding base
 * class (fixed, roving or controlled) with the one interface that stimulus code queries. Its class
 * attributes declare the display keys, defaults, ranges and units that PropertyTree uses to fill
 * and save it. Durations are entered in milliseconds and returned in seconds, and levels are in
 * dB. Carrier groups nest a waveform or spectral selection as child groups and build
 * ComplexCarrierTone lists from their frequency value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Synthesis;
using BGC.Mathematics;
using Stimuli.Synthesized;

// Settings shared by several stimuli and tasks.
namespace Stimuli
{
    /// <summary>
    /// Declares a Value and a StandardValue, each defaulting to 500 ms within the range 0 to 60000.
    /// </summary>
    [DoubleFieldDisplay("Value", "Stimulus Duration", 500, 0, 60000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Stimulus Duration", 500, 0, 60000, "ms")]
    public class FixedStimulusDuration : SimpleDoubleValueStore, ISimulusDuration
    {
        /// <summary>
        /// Milliseconds to seconds: 500 becomes 0.5. GetValue(target) comes from the base class.
        /// </summary>
        double ISimulusDuration.GetStimulusDuration(bool target) => 0.001 * GetValue(target);
    }

    /// <summary>
    /// Declares the roving parameters, with bounds of 400 to 600 ms around a central 500 and a
    /// radius of 100. The generation frequency defaults to Trial, and GetOptions looks up its
    /// choices by the name "GenFreq123".
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Stimulus Duration Lower Bound", 400, 0, 60000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Stimulus Duration Upper Bound", 600, 0, 60000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Stimulus Duration Central Value", 500, 0, 60000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Stimulus Duration Roving Radius", 100, 0, 60000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Stimulus Duration Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingStimulusDuration : RandomizingDoubleProperty, ISimulusDuration
    {
        /// <summary>
        /// Uses the base class's DoubleValue for both target and standard; target is not read.
        /// </summary>
        double ISimulusDuration.GetStimulusDuration(bool target) => 0.001 * DoubleValue;
    }

    /// <summary>
    /// Declares the controlled parameters: a base of 500 ms, clamped defaults of 10 and 2000 ms,
    /// and a base step of 50 ms.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Stimulus Duration", 500, 0, 60000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Stimulus Duration", 0, 0, 60000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Stimulus Duration", 10, 0, 60000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Stimulus Duration", 2000, 0, 60000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Stimulus Duration", 500, 0, 60000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 50, 0, 10000, "ms")]
    public class ControlledStimulusDuration : ControlledDoubleProperty, ISimulusDuration
    {
        double ISimulusDuration.GetStimulusDuration(bool target) => 0.001 * GetValue(target);
    }

    [DoubleFieldDisplay("Value", "Intertrial Interval", 500, 0, 60000, "ms")]
    public class FixedIntertrialInterval : SimpleValueStore<double>, IIntertrialInterval
    {
        /// <summary>
        /// Milliseconds to seconds: the default of 500 becomes 0.5.
        /// </summary>
        double IIntertrialInterval.GetDuration() => 0.001 * Value;
    }

    /// <summary>
    /// Unlike the roving duration, this one defaults to Instance and offers Instance in its list of
    /// choices.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Instance, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Intertrial Interval Lower Bound", 250, 0, 60000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Intertrial Interval Upper Bound", 750, 0, 60000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Intertrial Interval Central Value", 500, 0, 60000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Intertrial Interval Roving Radius", 250, 0, 60000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Intertrial Interval Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingIntertrialInterval : RandomizingDoubleProperty, IIntertrialInterval
    {
        double IIntertrialInterval.GetDuration() => 0.001 * DoubleValue;
    }

    [DoubleFieldDisplay("Value", "Louder Ear Level", 50, -100, 100, "dB")]
    public class FixedLouderEarLevel : SimpleValueStore<double>, ILouderEarLevel
    {
        /// <summary>
        /// Returned in dB without conversion.
        /// </summary>
        double ILouderEarLevel.GetLevel() => Value;
    }

    /// <summary>
    /// The default bounds of 47 and 53 dB are the central value of 50 minus and plus the radius of
    /// 3.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Louder Ear Level Lower Bound", 47, -100, 100, "dB")]
    [DoubleFieldDisplay("UpperBound", "Louder Ear Level Upper Bound", 53, -100, 100, "dB")]
    [DoubleFieldDisplay("CentralValue", "Louder Ear Level Central Value", 50, -100, 100, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Louder Ear Level Roving Radius", 3, 0, 100, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Louder Ear Level Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingLouderEarLevel : RandomizingDoubleProperty, ILouderEarLevel
    {
        double ILouderEarLevel.GetLevel() => DoubleValue;
    }

    /// <summary>
    /// Built on ControlledSimpleDoubleProperty and declares no StandardValue, so GetValue takes no
    /// target argument.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Louder Ear Level", 50, -100, 100, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Louder Ear Level", 0, -100, 100, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Louder Ear Level", -20, -100, 100, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Louder Ear Level", 90, -100, 100, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100, "dB")]
    public class ControlledLouderEarLevel : ControlledSimpleDoubleProperty, ILouderEarLevel
    {
        double ILouderEarLevel.GetLevel() => GetValue();
    }

    /// <summary>The softer ear sits a fixed number of dB below the louder one.</summary>
    [PropertyChoiceTitle("Ratio")]
    [DoubleFieldDisplay("Value", "Level Difference", 10, 0, 200, "dB")]
    public class RatioSofterEarLevel : SimpleValueStore<double>, ISofterEarLevel
    {
        /// <summary>
        /// Example: with a louder level of 50 dB and a Value of 10, the softer ear gets 40 dB.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => louderLevel - Value;
    }

    [DoubleFieldDisplay("Value", "Softer Ear Level", 40, -100, 100, "dB")]
    public class FixedSofterEarLevel : SimpleValueStore<double>, ISofterEarLevel
    {
        /// <summary>
        /// Ignores the louder level and returns the fixed value.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => Value;
    }

    /// <summary>Silences the softer ear.</summary>
    [PropertyChoiceTitle("Disabled")]
    public class DisabledSofterEarLevel : StimulusPropertyGroup, ISofterEarLevel
    {
        /// <summary>
        /// Returns negative infinity dB whatever the louder level is.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => double.NegativeInfinity;
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Softer Ear Level Lower Bound", 37, -100, 100, "dB")]
    [DoubleFieldDisplay("UpperBound", "Softer Ear Level Upper Bound", 43, -100, 100, "dB")]
    [DoubleFieldDisplay("CentralValue", "Softer Ear Level Central Value", 40, -100, 100, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Softer Ear Level Roving Radius", 3, 0, 100, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Softer Ear Level Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingSofterEarLevel : RandomizingDoubleProperty, ISofterEarLevel
    {
        /// <summary>
        /// Ignores the louder level; the softer level roves on its own.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => DoubleValue;
    }

    [DoubleFieldDisplay("BaseValue", "Base Softer Ear Level", 40, -100, 100, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Softer Ear Level", 0, -100, 100, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Softer Ear Level", -20, -100, 100, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Softer Ear Level", 90, -100, 100, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100, "dB")]
    public class ControlledSofterEarLevel : ControlledSimpleDoubleProperty, ISofterEarLevel
    {
        /// <summary>
        /// Ignores the louder level; the softer level comes from its own controlled value.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => GetValue();
    }

    // Carrier compositions (click and gap stimuli). The renderers use the scheme's own getter, and GetCarrierStream.

    internal static class Carriers
    {
        /// <summary>The fundamental and its harmonics up to the count, unit amplitude, sine phase.</summary>
        public static List<ComplexCarrierTone> Harmonics(double fundamental, int count) =>
            Enumerable.Range(1, count).Select(n => new ComplexCarrierTone(n * fundamental)).ToList();
    }

    [PropertyChoiceTitle("Fixed Tone")]
    [DoubleFieldDisplay("Value", "Carrier Frequency", 1000, 0, 20000, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Carrier Frequency", 1000, 0, 20000, "Hz")]
    public class FixedSingleToneCarrierComposition : SimpleDoubleValueStore, ICarrierComposition
    {
        /// <summary>
        /// Build creates the first choice, SingleSineWaveform, as the default child.
        /// </summary>
        [AppendSelection(typeof(SingleSineWaveform), typeof(SineWaveform))]
        public IWaveform Waveform { get; set; }

        /// <summary>
        /// All the tone getters use the same frequency, GetValue(target).
        /// </summary>
        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Tone;
        ComplexCarrierTone ICarrierComposition.GetCarrierTone(bool target) => new ComplexCarrierTone(GetValue(target));
        IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target) => new[] { new ComplexCarrierTone(GetValue(target)) };
        /// <summary>
        /// Streams the chosen waveform at the single frequency.
        /// </summary>
        IBGCStream ICarrierComposition.GetCarrierStream(bool target) => Waveform.GetStream(new ComplexCarrierTone(GetValue(target)));
        IWaveform ICarrierComposition.GetWaveform() => Waveform;
    }

    [PropertyChoiceTitle("Roving Tone")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Carrier Frequency Lower Bound", 900, 0, 20000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Carrier Frequency Upper Bound", 1111, 0, 20000, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Carrier Frequency Central Value", 1000, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Carrier Frequency Roving Radius", 100, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Carrier Frequency Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingSingleToneCarrierComposition : RandomizingDoubleProperty, ICarrierComposition
    {
        [AppendSelection(typeof(SingleSineWaveform), typeof(SineWaveform))]
        public IWaveform Waveform { get; set; }

        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Tone;
        /// <summary>
        /// Target is ignored, so target and standard get the same roving frequency.
        /// </summary>
        ComplexCarrierTone ICarrierComposition.GetCarrierTone(bool target) => new ComplexCarrierTone(DoubleValue);
        IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target) => new[] { new ComplexCarrierTone(DoubleValue) };
        IBGCStream ICarrierComposition.GetCarrierStream(bool target) => Waveform.GetStream(new ComplexCarrierTone(DoubleValue));
        IWaveform ICarrierComposition.GetWaveform() => Waveform;
    }

    /// <summary>A noise carrier; it has no waveform.</summary>
    [PropertyChoiceTitle("Noise")]
    public class NoiseCarrierComposition : StimulusPropertyGroup, ICarrierComposition
    {
        /// <summary>
        /// Stream scheme. The tone getters below throw, so callers have to check CarrierScheme
        /// before asking for tones.
        /// </summary>
        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Stream;
        ComplexCarrierTone ICarrierComposition.GetCarrierTone(bool target) => throw new NotSupportedException("A noise carrier has no tones.");
        IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target) => throw new NotSupportedException("A noise carrier has no tones.");
        /// <summary>
        /// Returns a new noise stream on each call.
        /// </summary>
        IBGCStream ICarrierComposition.GetCarrierStream(bool target) => new ContinuousWhiteNoiseStream();
        IWaveform ICarrierComposition.GetWaveform() => null;
    }

    [PropertyChoiceTitle("Fixed Harmonic Complex")]
    [DoubleFieldDisplay("Value", "Fundamental Frequency", 200, 0, 20000, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Fundamental Frequency", 200, 0, 20000, "Hz")]
    [IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, 1, 1000, "harmonics")]
    public class FixedHarmonicComplexCarrierComposition : SimpleDoubleValueStore, ICarrierComposition
    {
        /// <summary>
        /// Bound to the "HarmonicCount" key, so ApplyFieldDefaults sets it to 10 and WriteMembers
        /// saves it under that key.
        /// </summary>
        [DisplayInputField("HarmonicCount")]
        public int HarmonicCount { get; set; }

        [AppendSelection(typeof(SineWaveform))]
        public IWaveform Waveform { get; set; }

        /// <summary>
        /// GetCarrierTone returns only the fundamental, while the tone list and the stream carry
        /// all the harmonics.
        /// </summary>
        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.ToneCollection;
        ComplexCarrierTone ICarrierComposition.GetCarrierTone(bool target) => new ComplexCarrierTone(GetValue(target));
        /// <summary>
        /// Example: a fundamental of 200 Hz with a count of 3 gives 200, 400 and 600 Hz at unit
        /// amplitude.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target) => Carriers.Harmonics(GetValue(target), HarmonicCount);
        /// <summary>
        /// Only SineWaveform is offered here, so Build creates that type for the waveform.
        /// </summary>
        IBGCStream ICarrierComposition.GetCarrierStream(bool target) => Waveform.GetStream(Carriers.Harmonics(GetValue(target), HarmonicCount));
        IWaveform ICarrierComposition.GetWaveform() => Waveform;
    }

    [PropertyChoiceTitle("Roving Harmonic Complex")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Fundamental Frequency Lower Bound", 180, 0, 20000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Fundamental Frequency Upper Bound", 222, 0, 20000, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Fundamental Frequency Central Value", 200, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Fundamental Frequency Roving Radius", 20, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Fundamental Frequency Roving Radial Factor", 2, 1, 100000, "")]
    [IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, 1, 1000, "harmonics")]
    public class RovingHarmonicComplexCarrierComposition : RandomizingDoubleProperty, ICarrierComposition
    {
        [DisplayInputField("HarmonicCount")]
        public int HarmonicCount { get; set; }

        [AppendSelection(typeof(SineWaveform))]
        public IWaveform Waveform { get; set; }

        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.ToneCollection;
        /// <summary>
        /// DoubleValue is used for both target and standard.
        /// </summary>
        ComplexCarrierTone ICarrierComposition.GetCarrierTone(bool target) => new ComplexCarrierTone(DoubleValue);
        IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target) => Carriers.Harmonics(DoubleValue, HarmonicCount);
        /// <summary>
        /// The same roving fundamental and harmonic count feed the stream.
        /// </summary>
        IBGCStream ICarrierComposition.GetCarrierStream(bool target) => Waveform.GetStream(Carriers.Harmonics(DoubleValue, HarmonicCount));
        IWaveform ICarrierComposition.GetWaveform() => Waveform;
    }

    // Carrier distributions (frequency modulation stimulus).

    [PropertyChoiceTitle("Fixed Tone")]
    [DoubleFieldDisplay("Value", "Carrier Frequency", 1000, 0, 20000, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Carrier Frequency", 1000, 0, 20000, "Hz")]
    public class FixedSingleToneCarrierDistribution : SimpleDoubleValueStore, ICarrierDistribution
    {
        /// <summary>
        /// One tone at GetValue(target) with the default amplitude and phase of ComplexCarrierTone.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target) => new[] { new ComplexCarrierTone(GetValue(target)) };
    }

    [PropertyChoiceTitle("Roving Tone")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Carrier Frequency Lower Bound", 900, 0, 20000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Carrier Frequency Upper Bound", 1111, 0, 20000, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Carrier Frequency Central Value", 1000, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Carrier Frequency Roving Radius", 100, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Carrier Frequency Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingSingleToneCarrierDistribution : RandomizingDoubleProperty, ICarrierDistribution
    {
        /// <summary>
        /// Ignores target, as the roving composition does.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target) => new[] { new ComplexCarrierTone(DoubleValue) };
    }

    /// <summary>Tones at the frequencies of a spectral band or range.</summary>
    [PropertyChoiceTitle("Band")]
    public class BandCarrierDistribution : StimulusPropertyGroup, ICarrierDistribution
    {
        /// <summary>
        /// Build creates SpectralBandComposition here by default.
        /// </summary>
        [AppendSelection(typeof(SpectralBandComposition), typeof(SpectralRangeComposition))]
        public ISpectralComposition SpectralComposition { get; set; }

        /// <summary>
        /// The only phase choice is IndependentPhaseComponent, which Build therefore creates.
        /// </summary>
        [AppendSelection(typeof(IndependentPhaseComponent))]
        public IPhaseComponents PhaseComponents { get; set; }

        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target)
        {
            // The frequencies are collected once, so the phase source and Zip both see the same
            // sequence.
            List<double> frequencies = SpectralComposition.GetFrequencies().ToList();
            // Zip stops at the shorter sequence, so fewer phases than frequencies drops tones.
            // Each tone has magnitude 1 and the given phase as its angle.
            return frequencies.Zip(PhaseComponents.GetPhases(frequencies),
                (frequency, phase) => new ComplexCarrierTone(frequency, Complex64.FromPolarCoordinates(1.0, phase))).ToList();
        }
    }

    /// <summary>Many random-phase tones spread over a frequency range.</summary>
    [PropertyChoiceTitle("Noise")]
    [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 20, 0, 20000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 20000, 0, 20000, "Hz")]
    [IntFieldDisplay("ComponentCount", "Component Count", 1000, 1, 100000, "components")]
    public class NoiseCarrierDistribution : RandomizingStimulusPropertyGroup, ICarrierDistribution
    {
        /// <summary>
        /// Property names match their display keys, so defaults and JSON entries bind one to one.
        /// </summary>
        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }

        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; }

        [DisplayInputField("ComponentCount")]
        public int ComponentCount { get; set; }

        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target)
        {
            // Log-spaced components, random phases, summing to about the power of one unit tone.
            double ratio = ComponentCount > 1 ? Math.Pow(UpperBound / LowerBound, 1.0 / (ComponentCount - 1)) : 1.0;
            // N tones of amplitude 1/√N have a total power of N·(1/N) = 1, the power of one unit
            // tone; for 1000 components each amplitude is about 0.0316.
            double amplitude = 1.0 / Math.Sqrt(ComponentCount);
            // With the defaults of 20 to 20000 Hz and 1000 components, ratio = 1000^(1/999) ≈
            // 1.00694, so the tones run 20, ≈20.14, …, 20000 Hz. With a count of 1, ratio is 1 and
            // there is a single unit tone at LowerBound. Phases are drawn again on every call,
            // which needs InitializeRandomizers to have run.
            return Enumerable.Range(0, ComponentCount)
                .Select(i => new ComplexCarrierTone(LowerBound * Math.Pow(ratio, i),
                    Complex64.FromPolarCoordinates(amplitude, 2.0 * Math.PI * Randomizer.NextDouble())))
                .ToList();
        }
    }

    [PropertyChoiceTitle("Fixed Harmonic Complex")]
    [DoubleFieldDisplay("Value", "Fundamental Frequency", 200, 0, 20000, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Fundamental Frequency", 200, 0, 20000, "Hz")]
    [IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, 1, 1000, "harmonics")]
    public class FixedHarmonicComplexCarrierDistribution : SimpleDoubleValueStore, ICarrierDistribution
    {
        [DisplayInputField("HarmonicCount")]
        public int HarmonicCount { get; set; }

        /// <summary>
        /// Harmonics of the fundamental for target or standard, each at unit amplitude.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target) => Carriers.Harmonics(GetValue(target), HarmonicCount);
    }

    /// <summary>
    /// Same roving parameters and harmonic count as the roving harmonic composition.
    /// </summary>
    [PropertyChoiceTitle("Roving Harmonic Complex")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Fundamental Frequency Lower Bound", 180, 0, 20000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Fundamental Frequency Upper Bound", 222, 0, 20000, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Fundamental Frequency Central Value", 200, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Fundamental Frequency Roving Radius", 20, 0, 20000, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Fundamental Frequency Roving Radial Factor", 2, 1, 100000, "")]
    [IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, 1, 1000, "harmonics")]
    public class RovingHarmonicComplexCarrierDistribution : RandomizingDoubleProperty, ICarrierDistribution
    {
        [DisplayInputField("HarmonicCount")]
        public int HarmonicCount { get; set; }

        /// <summary>
        /// Target is ignored, so target and standard share the roving fundamental.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target) => Carriers.Harmonics(DoubleValue, HarmonicCount);
    }
}
