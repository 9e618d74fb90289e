using System;
using System.Collections.Generic;
using BGC.Audio;

// Stimulus-specific settings that the given files name but do not hold, modelled on their siblings.
namespace Stimuli.Synthesized
{
    /// <summary>Each tone rendered as a square wave of the given duty cycle.</summary>
    [PropertyChoiceTitle("Square Wave")]
    public class SquareWaveform : StimulusPropertyGroup, IWaveform
    {
        [AppendSelection(typeof(FixedDutyCycle), typeof(RovingDutyCycle), typeof(ControlledDutyCycle))]
        public IDutyCycle DutyCycle { get; set; }

        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) => throw new NotImplementedException("waits for: audio synthesis");
        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => throw new NotImplementedException("waits for: audio synthesis");
    }

    /// <summary>Each tone rendered as a triangle wave whose rise takes the given duty cycle.</summary>
    [PropertyChoiceTitle("Triangle Wave")]
    public class TriangleWaveform : StimulusPropertyGroup, IWaveform
    {
        [AppendSelection(typeof(FixedDutyCycle), typeof(RovingDutyCycle), typeof(ControlledDutyCycle))]
        public IDutyCycle DutyCycle { get; set; }

        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) => throw new NotImplementedException("waits for: audio synthesis");
        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => throw new NotImplementedException("waits for: audio synthesis");
    }
}

namespace Stimuli.STM
{
    [DoubleFieldDisplay("Value", "Modulation Rate", 4.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Modulation Rate", 4.0, 0.0, 10000.0, "Hz")]
    public class FixedTemporalModulationRate : SimpleDoubleValueStore, ITemporalModulationRate
    {
        double ITemporalModulationRate.GetTemporalModulationRate(bool target) => GetValue(target);
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Temporal Rate Lower Bound", 3.2, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Temporal Rate Upper Bound", 4.8, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Temporal Rate Central Value", 4.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Temporal Rate Roving Radius", 0.8, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Temporal Rate Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingTemporalModulationRate : RandomizingDoubleProperty, ITemporalModulationRate
    {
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

    /// <summary>Sidebands of a spectrally rippled carrier tone, for dB (exponential) and linear depths.</summary>
    public static class ModulationExtensions
    {
        public static IEnumerable<ComplexCarrierTone> ExpCarrierToneSideBands(this IExponentialModulator modulator,
            double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache,
            double modulationRate, double spectralPhase) =>
            throw new NotImplementedException("waits for: audio synthesis");

        public static IEnumerable<ComplexCarrierTone> LinCarrierToneSideBands(this IModulationEnvelope modulator,
            double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache,
            double modulationRate, double spectralPhase) =>
            throw new NotImplementedException("waits for: audio synthesis");
    }
}

namespace Stimuli.MultiBurst
{
    [IntFieldDisplay("Value", "Chord Count", 10, 1, 10000, "chords")]
    public class FixedChordCount : SimpleValueStore<int>, IChordCount
    {
        int IChordCount.GetChordCount(bool target) => Value;
    }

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
        double IInterChordInterval.GetInterChordInterval() => 0.001 * Value;
    }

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
