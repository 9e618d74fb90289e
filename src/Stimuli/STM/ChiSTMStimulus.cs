/*
 * Defines the settings for the ChiSTM stimulus and the interchangeable property types that fill
 * its slots; each slot offers the types listed in its AppendSelection attribute. The renderer
 * calls every getter with a target flag. Fixed types return Value for the target and a
 * StandardBehavior-derived value for the standard, controlled types leave that choice to GetValue,
 * and roving types return their current random value whatever the flag. Modulation depth has two
 * layers: a Fixed, Roving or Controlled wrapper forwards depth and sideband calls to an
 * exponential or linear envelope. RandomRippleDirection keeps its own random state, refreshed
 * through InitiatePhase.
 */
using BGC;
using BGC.Audio;
using BGC.Audio.Envelopes;
using BGC.Audio.Synthesis;
using BGC.Mathematics;
using BGC.Mathematics.Bessel;
using BGC.Reflection;
using BGC.Tasks;
using Stimuli;
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.STM
{
    /// <summary>
    /// Root settings object. ConstructSound returns a renderer that reads these properties only
    /// when BuildBuffer runs, so edits made after construction still reach the next built buffer.
    /// The renderer dereferences every property without a null check, so each slot must be filled
    /// before a buffer is built.
    /// </summary>
    [PropertyChoiceTitle("STM (Chi)", "ChiSTM", ChoiceRenderingModifier.Normal)][PropertyChoiceInfo("Spectrotemporal modulation implemented following the strategy of Chi et al. Information available at https://repo.example/NSLtools.")]public class ChiSTMStimulus : StimulusBase
    {
        /// <summary>
        /// Direction is either a fixed choice with its own standard behavior or a random draw whose
        /// refresh timing is set by GenerationFrequency.
        /// </summary>
        [AppendSelection(typeof(FixedRippleDirection), typeof(RandomRippleDirection))] public IRippleDirection RippleDirection { get; set; }
        
        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))] public ISimulusDuration StimulusDuration { get; set; }
        [AppendSelection(typeof(FixedModulation), typeof(RovingModulation), typeof(ControlledModulation))] public IModulationDepth ModulationDepth { get; set; }
        [AppendSelection(typeof(FixedTemporalModulationRate), typeof(RovingTemporalModulationRate), typeof(ControlledTemporalModulationRate))] public ITemporalModulationRate TemporalModulationRate { get; set; }
        [AppendSelection(typeof(FixedSpectralModulationRate), typeof(RovingSpectralModulationRate), typeof(ControlledSpectralModulationRate))] public ISpectralModulationRate SpectralModulationRate { get; set; }
        [AppendSelection(typeof(FixedLowestFrequency), typeof(RovingLowestFrequency))] public ILowestFrequency LowestFrequency { get; set; }
        /// <summary>
        /// Besides spacing and bandwidth, the chosen type reports through GetComponentSpacing
        /// whether the spacing is Log (octaves) or Harmonic (hertz), matching the units in its
        /// display attributes.
        /// </summary>
        [AppendSelection(typeof(LogComponentDistribution), typeof(HarmonicComponentDistribution))] public IComponentDistribution ComponentDistribution { get; set; }

        public override SoundBase ConstructSound()
        {
            return new ChiSTMRenderer(this);
        }
    }
    
    /// <summary>
    /// Spacing and bandwidth are both in octaves here. The default 0.0625-octave spacing is one
    /// sixteenth of an octave, so 80 of them span the default 5-octave bandwidth.
    /// </summary>
    [PropertyChoiceTitle("Log", "", ChoiceRenderingModifier.Normal)]
    [DoubleFieldDisplay("CarrierSpacing", "Carrier Spacing", 0.0625, 0.0, 100000.0, "octaves")]
    [DoubleFieldDisplay("Bandwidth", "Carrier Bandwidth", 5.0, 0.0, 100000.0, "octaves")]
    public class LogComponentDistribution: StimulusPropertyGroup, IComponentDistribution
    {
        /// <summary>
        /// The DisplayInputField name matches the DoubleFieldDisplay attribute on the class, which
        /// supplies this field's label, default, range and unit.
        /// </summary>
        [DisplayInputField("CarrierSpacing")]public double CarrierSpacing { get; set; }
        [DisplayInputFieldKey("CarrierSpacing")]public string CarrierSpacingKey { get; set; }
        [DisplayInputField("Bandwidth")]public double Bandwidth { get; set; }
        [DisplayInputFieldKey("Bandwidth")]public string BandwidthKey { get; set; }
        
        /// <summary>
        /// Explicit interface implementations: these getters are reachable only through an
        /// IComponentDistribution reference, which is how the renderer calls them.
        /// </summary>
        ChiSTMAudioClip.ComponentSpacing IComponentDistribution.GetComponentSpacing()
        {
            return ChiSTMAudioClip.ComponentSpacing.Log;
        }
        double IComponentDistribution.GetFrequencySpacing()
        {
            return this.CarrierSpacing;
        }
        double IComponentDistribution.GetBandwidth()
        {
            return this.Bandwidth;
        }
    }
    
    /// <summary>
    /// Same shape as LogComponentDistribution, so the renderer reads both alike, but CarrierSpacing
    /// here is in hertz (default 1.0) while Bandwidth stays in octaves. Returning Harmonic from
    /// GetComponentSpacing is how the renderer lets the clip tell the two apart.
    /// </summary>
    [PropertyChoiceTitle("Harmonic", "", ChoiceRenderingModifier.Normal)]
    [DoubleFieldDisplay("CarrierSpacing", "Carrier Spacing", 1.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Bandwidth", "Carrier Bandwidth", 5.0, 0.0, 100000.0, "octaves")]
    public class HarmonicComponentDistribution: StimulusPropertyGroup, IComponentDistribution
    {
        [DisplayInputField("CarrierSpacing")]public double CarrierSpacing { get; set; }
        [DisplayInputFieldKey("CarrierSpacing")]public string CarrierSpacingKey { get; set; }
        [DisplayInputField("Bandwidth")]public double Bandwidth { get; set; }
        [DisplayInputFieldKey("Bandwidth")]public string BandwidthKey { get; set; }

        ChiSTMAudioClip.ComponentSpacing IComponentDistribution.GetComponentSpacing()
        {
            return ChiSTMAudioClip.ComponentSpacing.Harmonic;
        }
        double IComponentDistribution.GetFrequencySpacing()
        {
            return this.CarrierSpacing;
        }
        double IComponentDistribution.GetBandwidth()
        {
            return this.Bandwidth;
        }
    }

    /// <summary>
    /// Leaves the choice between target and standard to the inherited GetValue of
    /// SimpleDoubleValueStore.
    /// </summary>
    [DoubleFieldDisplay("Value", "Lowest Frequency", 250.0, 0.0, 10000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Lowest Frequency", 250.0, 0.0, 10000.0, "Hz")]
    public class FixedLowestFrequency : SimpleDoubleValueStore, ILowestFrequency
    {
        double ILowestFrequency.GetLowestFrequency(bool target)
        {
            return this.GetValue(target);
        }
    }

    /// <summary>
    /// Ignores target, so target and standard both get whatever DoubleValue the randomizing base
    /// currently holds. Its refresh timing follows GenerationFrequency, which defaults to Instance.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Instance, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound",   "Lowest Frequency Lower Bound", 200.0, 1.0, 20000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound",   "Lowest Frequency Upper Bound", 300.0, 1.0, 20000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Lowest Frequency Central Value", 200.0, 1.0, 20000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Lowest Frequency Roving Radius", 50.0, 0.0, 20000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Lowest Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingLowestFrequency : RandomizingDoubleProperty, ILowestFrequency
    {
        double ILowestFrequency.GetLowestFrequency(bool target)
        {
            return this.DoubleValue;
        }
    }
    
    /// <summary>
    /// Depth in dB, managed by ControlledDoubleProperty. Implementing IExponentialModulator gives
    /// ExpCarrierToneSideBands access to a per-thread Bessel cache.
    /// </summary>
    [PropertyChoiceTitle("Exponential", "", ChoiceRenderingModifier.Normal)]
    [DoubleFieldDisplay("BaseValue", "Base Depth", 10.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Depth", 0.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Depth", 0.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Depth", 40.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("StandardValue", "Standard Depth", 0.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 100.0, "dB")]
    public class ControlledExponentialModulation : ControlledDoubleProperty, IExponentialModulator
    {
        /// <summary>
        /// ThreadLocal builds one DoubleBesselCache lazily per thread on first access. Buffers
        /// built concurrently on different threads never share a cache instance, while repeated
        /// builds on one thread reuse it.
        /// </summary>
        private System.Threading.ThreadLocal<DoubleBesselCache> _besselCache = new System.Threading.ThreadLocal<DoubleBesselCache>(() => new DoubleBesselCache());
        DoubleBesselCache IExponentialModulator.BesselCache { get => _besselCache.Value; }
        double IModulationEnvelope.GetModulationDepth(bool target) => GetValue(target);
        /// <summary>
        /// Forwards every argument unchanged to the exponential sideband extension; sideBandCache
        /// belongs to the caller and is passed through as is.
        /// </summary>
        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase)
            => this.ExpCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
    
    /// <summary>
    /// Controlled wrapper that sends both depth and sidebands to the selected envelope, so that
    /// choice decides whether depth is read as dB or as linear amplitude. A null envelope throws
    /// NullReferenceException on either call.
    /// </summary>
    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    public class ControlledModulation : StimulusPropertyGroup, IModulationDepth
    {
        [AppendSelection(typeof(ControlledExponentialModulation), typeof(ControlledLinearModulation))] public IModulationEnvelope ModulationEnvelope { get; set; }

        double IModulationDepth.GetModulationDepth(bool target)
            => this.ModulationEnvelope.GetModulationDepth(target);

        IEnumerable<ComplexCarrierTone> IModulationDepth.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase)
            => this.ModulationEnvelope.GetSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }

    /// <summary>
    /// Depth as linear amplitude from 0 to 1. Unlike the exponential variants, it does not
    /// implement IExponentialModulator and holds no Bessel cache.
    /// </summary>
    [PropertyChoiceTitle("Linear", "", ChoiceRenderingModifier.Normal)]
    [DoubleFieldDisplay("BaseValue", "Base Amplitude", 0.1, 0.0, 1.0)]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Amplitude", 0.0, 0.0, 1.0)]
    [DoubleFieldDisplay("Min", "Minimum Amplitude", 0.0, 0.0, 1.0)]
    [DoubleFieldDisplay("Max", "Maximum Amplitude", 0.5, 0.0, 1.0)]
    [DoubleFieldDisplay("StandardValue", "Standard Amplitude", 0.0, 0.0, 1.0)]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 100.0, "dB")]
    public class ControlledLinearModulation : ControlledDoubleProperty, IModulationEnvelope
    {
        double IModulationEnvelope.GetModulationDepth(bool target) => GetValue(target);
        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase)
            => this.LinCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
    
    [PropertyChoiceTitle("Exponential", "", ChoiceRenderingModifier.Normal)]
    [DoubleFieldDisplay("Value", "Modulation Depth", 10.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("StandardValue", "Standard Modulation Depth", 10.0, 0.0, 100.0, "dB")]
    public class FixedExponentialModulation : SimpleDoubleValueStore, IExponentialModulator
    {
        /// <summary>
        /// Same lazy per-thread cache as the controlled variant; each instance keeps its own set.
        /// </summary>
        private System.Threading.ThreadLocal<DoubleBesselCache> _besselCache = new System.Threading.ThreadLocal<DoubleBesselCache>(() => new DoubleBesselCache());
        DoubleBesselCache IExponentialModulator.BesselCache { get => _besselCache.Value; }
        /// <summary>
        /// For the standard interval, depth comes from StandardBehavior applied to the target
        /// Value, so the standard depends on both the chosen behavior and Value.
        /// </summary>
        double IModulationEnvelope.GetModulationDepth(bool target)
        {
            if (target)
            {
                return this.Value;
            }
            else
            {
                return this.StandardBehavior.GetStandard(this.Value);
            }
        }

        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase)
            => this.ExpCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }

    /// <summary>
    /// Linear counterpart of FixedExponentialModulation: amplitude from 0 to 1, the same
    /// target/standard rule, and sidebands from LinCarrierToneSideBands.
    /// </summary>
    [PropertyChoiceTitle("Linear", "", ChoiceRenderingModifier.Normal)]
    [DoubleFieldDisplay("Value", "Modulation Amplitude", 0.1, 0.0, 1.0)]
    [DoubleFieldDisplay("StandardValue", "Standard Modulation Amplitude", 0.1, 0.0, 1.0)]
    public class FixedLinearModulation : SimpleDoubleValueStore, IModulationEnvelope
    {
        double IModulationEnvelope.GetModulationDepth(bool target)
        {
            if (target)
            {
                return this.Value;
            }
            else
            {
                return this.StandardBehavior.GetStandard(this.Value);
            }
        }

        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase)
            => this.LinCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
    
    /// <summary>
    /// Fixed wrapper choosing between exponential (dB) and linear amplitude envelopes. It only
    /// forwards, so the unit of GetModulationDepth's result depends on that choice.
    /// </summary>
    [PropertyChoiceTitle("Fixed", "", ChoiceRenderingModifier.Normal)]
    public class FixedModulation : StimulusPropertyGroup, IModulationDepth
    {
        [AppendSelection(typeof(FixedExponentialModulation), typeof(FixedLinearModulation))] public IModulationEnvelope ModulationEnvelope { get; set; }
        
        double IModulationDepth.GetModulationDepth(bool target)
            => this.ModulationEnvelope.GetModulationDepth(target);

        IEnumerable<ComplexCarrierTone> IModulationDepth.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase)
            => this.ModulationEnvelope.GetSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
    
    /// <summary>
    /// Roving depth in dB, returned for target and standard alike. The defaults agree with each
    /// other: 10 ± 2 dB gives exactly the 8 to 12 dB bounds.
    /// </summary>
    [PropertyChoiceTitle("Exponential", "", ChoiceRenderingModifier.Normal)]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Instance, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Modulation Depth Lower Bound", 8.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("UpperBound", "Modulation Depth Upper Bound", 12.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("CentralValue", "Modulation Depth Central Value", 10.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Modulation Depth Roving Radius", 2.0, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Modulation Depth Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RandomizingExponentialModulation : RandomizingDoubleProperty, IExponentialModulator
    {
        private System.Threading.ThreadLocal<DoubleBesselCache> _besselCache = new System.Threading.ThreadLocal<DoubleBesselCache>(() => new DoubleBesselCache());
        DoubleBesselCache IExponentialModulator.BesselCache { get => this._besselCache.Value; }
        double IModulationEnvelope.GetModulationDepth(bool target)
        {
            return this.DoubleValue;
        }
        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase)
            => this.ExpCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
    
    /// <summary>
    /// Roving linear amplitude, also ignoring target. The default central value 0.1 with radius
    /// 0.05 spans the 0.05 to 0.15 bounds.
    /// </summary>
    [PropertyChoiceTitle("Linear", "", ChoiceRenderingModifier.Normal)]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Instance, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Modulation Depth Lower Bound", 0.05f, 0.0f, 1.0f, "")]
    [DoubleFieldDisplay("UpperBound", "Modulation Depth Upper Bound", 0.15f, 0.0f, 1.0f, "")]
    [DoubleFieldDisplay("CentralValue", "Modulation Depth Central Value", 0.1f, 0.0f, 1.0f, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Modulation Depth Roving Radius", 0.05f, 0.0f, 1.0f, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Modulation Depth Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RandomizingLinearModulation : RandomizingDoubleProperty, IModulationEnvelope
    {
        double IModulationEnvelope.GetModulationDepth(bool target)
        {
            return this.DoubleValue;
        }
        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase)
            => this.LinCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
    
    /// <summary>
    /// Roving wrapper that only forwards to the selected randomizing envelope, which returns its
    /// current value for target and standard alike.
    /// </summary>
    [PropertyChoiceTitle("Roving", "", ChoiceRenderingModifier.Normal)]
    public class RovingModulation : StimulusPropertyGroup, IModulationDepth
    {
        [AppendSelection(typeof(RandomizingExponentialModulation), typeof(RandomizingLinearModulation))] public IModulationEnvelope ModulationEnvelope { get; set; }
        
        double IModulationDepth.GetModulationDepth(bool target)
            => this.ModulationEnvelope.GetModulationDepth(target);

        IEnumerable<ComplexCarrierTone> IModulationDepth.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase)
            => this.ModulationEnvelope.GetSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
    
    /// <summary>
    /// Unlike the double-valued stores, this declares its own StandardBehavior, chosen between
    /// mirrored and split behaviors over RippleDirection.
    /// </summary>
    [EnumDropdownDisplay("Value", "Direction", (int)RippleDirection.Up, "GetRippleChoices")]
    [EnumDropdownDisplay("StandardValue", "Direction", (int)RippleDirection.Up, "GetRippleChoices")]
    public class FixedRippleDirection : SimpleValueStore<RippleDirection>, IRippleDirection
    {
        [AppendSelection(typeof(MirroredStandardBehavior<RippleDirection>), typeof(SplitStandardBehavior<RippleDirection>))] public IStandardBehavior<RippleDirection> StandardBehavior { get; set; }
        /// <summary>
        /// Target gets Value; the standard gets whatever the selected behavior derives from Value.
        /// </summary>
        RippleDirection IRippleDirection.GetRippleDirection(bool target)
        {
            if (target)
            {
                return this.Value;
            }
            else
            {
                return this.StandardBehavior.GetStandard(this.Value);
            }
        }
    }
    
    /// <summary>
    /// Ignores target and returns the private RippleDirection property, whose getter and setter
    /// route through one of three stores chosen by GenerationFrequency. Stored values change only
    /// when InitiatePhase runs; GetRippleDirection itself draws anew only in Instance mode.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Instance, "GenFreq123")]
    public class RandomRippleDirection : RandomizingStimulusPropertyGroup, IRippleDirection
    {
        /// <summary>
        /// Decides when a new direction is drawn and where it is kept. It is read on every get and
        /// set, so changing it switches which store later calls see.
        /// </summary>
        [DisplayInputField("GenerationFrequency")] public GenerationPhase GenerationFrequency { get; set; }
        RippleDirection IRippleDirection.GetRippleDirection(bool target)
            => RippleDirection;

        /// <summary>
        /// Per-thread value used in Interval mode. Each thread starts at RippleDirection.MAX until
        /// InitiatePhase(Interval) runs on it; reading MAX makes the renderer log an error and use
        /// Up.
        /// </summary>
        private System.Threading.ThreadLocal<RippleDirection> _threadLocalRippleDirection = new System.Threading.ThreadLocal<RippleDirection>(() => RippleDirection.MAX);
        /// <summary>
        /// Single store shared by all threads, used in Task and Trial modes.
        /// </summary>
        private RippleDirection _rippleDirection;

        private RippleDirection RippleDirection
        {
            get
            {
                // Instance draws fresh on every read, so two reads may differ. Interval reads the
                // calling thread's value and Trial reads the shared field. Any other mode, Task
                // included, logs an error and returns the shared field.
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Instance:
                        return GetRandomValue();
                    case GenerationPhase.Interval:
                        return _threadLocalRippleDirection.Value;
                    case GenerationPhase.Trial:
                        return _rippleDirection;
                    default:
                        UnityEngine.Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        return _rippleDirection;
                }
            }

            set
            {
                // Interval writes only the calling thread's slot, and Task and Trial write the
                // shared field. Instance discards the value, since every read draws anew.
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Interval:
                        _threadLocalRippleDirection.Value = value;
                        break;
                    case GenerationPhase.Task:
                    case GenerationPhase.Trial:
                        _rippleDirection = value;
                        break;
                    case GenerationPhase.Instance:
                        break;
                    default:
                        UnityEngine.Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        _rippleDirection = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Draws an integer from the inherited Randomizer with bounds 0 and 2 and casts it directly
        /// to RippleDirection.
        /// </summary>
        private RippleDirection GetRandomValue() => (RippleDirection) Randomizer.Next(0, 2);

        /// <summary>
        /// A Task start always redraws; Interval and Trial starts redraw only when they match
        /// GenerationFrequency. In Trial mode, the Task draw lands in the shared field and each
        /// Trial start replaces it, while Interval starts leave it alone. In Interval mode, the
        /// Task draw and each Interval draw land only on the calling thread.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    this.RippleDirection = GetRandomValue();
                    break;

                case GenerationPhase.Interval:
                case GenerationPhase.Trial:
                    if (phase == this.GenerationFrequency)
                    {
                        this.RippleDirection = GetRandomValue();
                    }
                    break;

                case GenerationPhase.Instance:
                    break;

                default:
                    UnityEngine.Debug.LogError($"Unexpected GenerationPhase value: { phase }");
                    break;
            }
        }
    }
    
    /// <summary>
    /// Spectral rate in cycles per octave, managed by ControlledDoubleProperty; GetValue(target)
    /// chooses between target and standard.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Rate", 2.0, 0.0, 10000.0, "cycles per octave")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Rate", 0.0, 0.0, 10000.0, "cycles per octave")]
    [DoubleFieldDisplay("Min", "Minimum Rate", 0.0, 0.0, 10000.0, "cycles per octave")]
    [DoubleFieldDisplay("Max", "Maximum Rate", 10000.0, 0.0, 10000.0, "cycles per octave")]
    [DoubleFieldDisplay("StandardValue", "Standard Rate", 0.0, 0.0, 10000.0, "cycles per octave")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 100.0, "cycles per octave")]
    public class ControlledSpectralModulationRate : ControlledDoubleProperty, ISpectralModulationRate
    {
        double ISpectralModulationRate.GetSpectralModulationRate(bool target)
        {
            return GetValue(target);
        }
    }
    
    /// <summary>
    /// Fixed spectral rate; as in FixedLowestFrequency, the target/standard choice is left to the
    /// inherited GetValue.
    /// </summary>
    [DoubleFieldDisplay("Value", "Modulation Rate", 2.0, 0.0, 10000.0, "cycles per octave")]
    [DoubleFieldDisplay("StandardValue", "Standard Modulation Rate", 2.0, 0.0, 10000.0, "cycles per octave")]
    public class FixedSpectralModulationRate : SimpleDoubleValueStore, ISpectralModulationRate
    {
        double ISpectralModulationRate.GetSpectralModulationRate(bool target)
        {
            return GetValue(target);
        }
    }
    
    /// <summary>
    /// Roving spectral rate, returned for target and standard alike. The defaults agree: 2.0 ± 0.4
    /// gives the 1.6 to 2.4 bounds.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Instance, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound",   "Spectral Rate Lower Bound", 1.6f, 0.0f, 10000.0f, "cycles per octave")]
    [DoubleFieldDisplay("UpperBound",   "Spectral Rate Upper Bound", 2.4f, 0.0f, 10000.0f, "cycles per octave")]
    [DoubleFieldDisplay("CentralValue", "Spectral Rate Central Value", 2.0f, 0.0f, 10000.0f, "cycles per octave")]
    [DoubleFieldDisplay("RovingRadius", "Spectral Rate Roving Radius", 0.4f, 0.0f, 10000.0f, "cycles per octave")]
    [DoubleFieldDisplay("RovingRadialFactor", "Spectral Rate Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingSpectralModulationRate : RandomizingDoubleProperty, ISpectralModulationRate
    {
        double ISpectralModulationRate.GetSpectralModulationRate(bool target)
        {
            return DoubleValue;
        }
    }
}
