/*
 * Declares the small contracts through which stimulus generators and adaptive algorithms query
 * their settings objects, grouped by namespace for each stimulus family and for the algorithms.
 * Many getters take a target flag so the same setting can answer differently for target and
 * non-target presentations. IPropertyGroup and IRandomizer are the setup calls by which an object
 * receives its parent group and its source of Random. Some contracts depend on one another's
 * results: the softer ear's level is computed from the louder ear's, and masker selections receive
 * both the target and the masking track.
 */
using System;
using System.Collections.Generic;
using BGC.Audio;

// The one-method settings interfaces. Every Get*Duration/Delay/Interval/Offset answers in seconds.
namespace Stimuli
{
    public interface IPropertyGroup
    {
        void SetParent(IPropertyGroup parent);
    }

    public interface IRandomizer
    {
        /// <summary>
        /// Receives a delegate rather than a Random, so the implementer obtains its generator
        /// through the getter.
        /// </summary>
        void AssignRandomizer(Func<Random> randomizerGetter);
    }

    /// <summary>Marks a setting that an adaptive algorithm drives.</summary>
    public interface IControlled { }

    public interface IStandardBehavior<T>
    {
        T GetStandard(T value);
    }

    public interface ISimpleValueBehavior<T>
    {
        T GetValue();
    }

    /// <summary>(sic) The misspelling is used by the stimuli.</summary>
    public interface ISimulusDuration
    {
        double GetStimulusDuration(bool target);
    }

    public interface IIntertrialInterval
    {
        double GetDuration();
    }

    public interface IStimulusLevel
    {
        double GetStimulusLevel();
        /// <summary>
        /// The level can be a single value or a pair; IsDichotic tells which of GetStimulusLevel
        /// and GetStimulusLevels applies.
        /// </summary>
        bool IsDichotic();
        (double, double) GetStimulusLevels();
    }

    public interface ILeadingEar
    {
        AudioChannel Channel();
    }

    public interface ILouderEarLevel
    {
        double GetLevel();
    }

    public interface ISofterEarLevel
    {
        /// <summary>
        /// Requires the louder ear's level as input, so ILouderEarLevel.GetLevel has to be
        /// evaluated first and its result passed in.
        /// </summary>
        double GetLevel(double louderLevel);
    }

    public interface ICarrierComposition
    {
        /// <summary>
        /// The three getters below mirror the three CarrierScheme values: one tone, a collection of
        /// tones, or a stream.
        /// </summary>
        CarrierScheme CarrierScheme { get; }
        ComplexCarrierTone GetCarrierTone(bool target);
        IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target);
        IBGCStream GetCarrierStream(bool target);
        /// <summary>
        /// The returned waveform turns the chosen carrier tone or tones into an IBGCStream.
        /// </summary>
        Synthesized.IWaveform GetWaveform();
    }

    public interface ICarrierDistribution
    {
        IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target);
    }

    public interface ITestingFeatures
    {
        bool GetDisplayParameters();
        bool GetDisplayFeedback();
    }

    public interface ISwipeTargetDirection
    {
        SwipeTargetDirection GetTargetSwipeDirection();
    }

    public interface ITaskConfiguration
    {
        TaskType GetTaskType();
    }

    public interface IIntervalTaskParameters
    {
        bool AsCartoonVersion { get; }
        double InterStimulusInterval { get; }
        double MinimumStimulusInterval { get; }
        double FeedbackDuration { get; }
        double InterTrialInterval { get; }
    }

    public interface ICRMGridTask
    {
        bool Interruptable { get; }
        bool AutoAdvance { get; }
        double InterTrialInterval { get; }
    }

    public interface ISentenceTaskParameters
    {
        double FeedbackDuration { get; }
        double InterTrialInterval { get; }
    }
}

namespace Stimuli.Synthesized
{
    using System.Collections.Generic;
    using BGC.Audio;

    /// <summary>
    /// IWaveform and ICompositionalTechnique have the same two overloads, one for a sequence of
    /// components and one for a single component, and both return a stream.
    /// </summary>
    public interface IWaveform
    {
        IBGCStream GetStream(IEnumerable<ComplexCarrierTone> components);
        IBGCStream GetStream(ComplexCarrierTone component);
    }

    public interface ICompositionalTechnique
    {
        IBGCStream GetStream(IEnumerable<ComplexCarrierTone> components);
        IBGCStream GetStream(ComplexCarrierTone component);
    }

    public interface IDutyCycle
    {
        double GetDutyCycle();
    }

    public interface IFrequency
    {
        double GetFrequency();
    }

    public interface IHarmonicCount
    {
        int GetCount();
    }

    public interface IPhaseValue
    {
        double GetPhase();
    }

    public interface IPhaseComponents
    {
        IEnumerable<double> GetPhases(IEnumerable<double> frequencies);
    }

    public interface ISpectralComposition
    {
        IEnumerable<double> GetFrequencies();
    }

    public interface ISpectralConstraints
    {
        (double lower, double upper) GetLimits();
    }

    public interface IBandwidth
    {
        (double, double) GetRange(double centerFreq);
    }
}

namespace Stimuli.Clicks
{
    using BGC.Audio;

    public interface IClickDuration
    {
        double GetDuration(bool target);
        /// <summary>
        /// Takes no target flag, so it gives one bound covering both target and non-target
        /// durations.
        /// </summary>
        double GetMaxDuration();
    }

    public interface IInterAuralDelay
    {
        double GetDelay(bool target);
    }

    public interface IInterClickDelay
    {
        double GetDelay(bool target);
    }

    public interface IDoubleClickPresentationOptions
    {
        AudioChannel GetPrimaryAudioChannel();
        AudioChannel GetSecondaryAudioChannel();
    }

    public interface ISingleClickPresentationOptions
    {
        AudioChannel GetLeadingAudioChannel();
    }
}

namespace Stimuli.FM
{
    public interface IModulationPresentation
    {
        /// <summary>One behaviour per ear, [Left, Right].</summary>
        FMBehavior[] GetBehavior();
    }

    public interface IFrequencyModulationRate
    {
        double GetFrequencyModulationRate(bool target);
    }

    public interface IFrequencyModulationRange
    {
        double GetFrequencyModulationRange(bool target);
    }
}

namespace Stimuli.GapDetection
{
    public interface IGapDuration
    {
        double GetDuration(bool target);
        /// <summary>
        /// Takes no target flag, matching IClickDuration.GetMaxDuration.
        /// </summary>
        double GetMaxDuration();
    }

    public interface IGapPosition
    {
        /// <summary>Offset of the gap centre from the stimulus midpoint.</summary>
        double GetOffset(bool target);
    }

    public interface IGapStimulusFilter
    {
        /// <summary>Filters interleaved stereo samples in place.</summary>
        void ApplyFilter(float[] samples);
    }
}

namespace Stimuli.STM
{
    using System.Collections.Generic;
    using BGC.Audio;
    using BGC.Audio.Synthesis;
    using BGC.Mathematics.Bessel;

    public interface IRippleDirection
    {
        RippleDirection GetRippleDirection(bool target);
    }

    public interface ITemporalModulationRate
    {
        double GetTemporalModulationRate(bool target);
    }

    public interface ISpectralModulationRate
    {
        double GetSpectralModulationRate(bool target);
    }

    public interface ILowestFrequency
    {
        double GetLowestFrequency(bool target);
    }

    public interface IComponentDistribution
    {
        /// <summary>
        /// The spacing type comes from BGC.Audio.Synthesis; the spacing value and bandwidth are
        /// read as separate calls.
        /// </summary>
        ChiSTMAudioClip.ComponentSpacing GetComponentSpacing();
        double GetFrequencySpacing();
        double GetBandwidth();
    }

    public interface IModulationEnvelope
    {
        double GetModulationDepth(bool target);
        /// <summary>
        /// The sideband cache dictionary is supplied by the caller, so who owns it, shares it and
        /// clears it is decided outside the implementer.
        /// </summary>
        IEnumerable<ComplexCarrierTone> GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone,
            Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase);
    }

    public interface IExponentialModulator : IModulationEnvelope
    {
        /// <summary>
        /// Adds a Bessel cache to the modulation envelope contract; IModulationDepth declares the
        /// same two members as IModulationEnvelope without this property.
        /// </summary>
        DoubleBesselCache BesselCache { get; }
    }

    public interface IModulationDepth
    {
        double GetModulationDepth(bool target);
        IEnumerable<ComplexCarrierTone> GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone,
            Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase);
    }
}

namespace Stimuli.MultiBurst
{
    using System;
    using System.Collections.Generic;
    using BGC.Audio;

    public interface IChordCount
    {
        int GetChordCount(bool target);
    }

    public interface IInterChordInterval
    {
        double GetInterChordInterval();
    }

    public interface IChordDuration
    {
        double GetChordDuration(bool target);
    }

    public interface IChordToneCount
    {
        int GetChordToneCount(bool target);
    }

    public interface IToneComposition
    {
        /// <summary>
        /// Tones are addressed by index from 0 to GetDiscreteToneCount() - 1, and
        /// GetClosestToneIndex maps a frequency back to one of those indices.
        /// </summary>
        int GetDiscreteToneCount();
        double GetFrequencyLowerBound();
        double GetFrequencyUpperBound();
        ComplexCarrierTone GetTone(int index);
        int GetClosestToneIndex(double frequency);
    }

    public interface ITargetComposition
    {
        /// <summary>
        /// Builds the target tone list from the coherence and decoherence settings, the tone
        /// composer and a two-dimensional tone mask.
        /// </summary>
        List<ComplexCarrierTone> ComposeTargets(ITargetToneCoherence targetToneCoherence,
            ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask);
    }

    /// <summary>
    /// Combines the composition contract with IRandomizer and exposes the resulting Randomizer as a
    /// property.
    /// </summary>
    public interface IFixedTargetToneComposition : ITargetComposition, IRandomizer
    {
        double GetTargetFrequency(int index);
        int GetTargetToneCount();
        Random Randomizer { get; }
    }

    public interface IRandomTargetTonesComposition
    {
        Random Randomizer { get; }
        int GetTargetToneCount();
    }

    public interface ITargetToneCoherence
    {
        int GetTargetTemporalCoherence();
    }

    public interface ITargetProtectiveDecoherence
    {
        /// <summary>
        /// Target protective decoherence and masker decoherence declare identical members: a
        /// pattern plus temporal and spectral amounts.
        /// </summary>
        DecoherencePattern GetDecoherencePattern();
        int GetTemporalDecoherence();
        int GetSpectralDecoherence();
    }

    public interface IMaskerDecoherence
    {
        DecoherencePattern GetDecoherencePattern();
        int GetTemporalDecoherence();
        int GetSpectralDecoherence();
    }

    public interface IMaskerCoherence
    {
        int GetMaskerTemporalCoherence();
    }

    public interface IMaskerDistribution
    {
        bool GetUsesTargets();
        /// <summary>
        /// Splits a tone count into a sequence of ints; GetUsesTargets is read separately.
        /// </summary>
        IEnumerable<int> GetPartitions(int toneCount);
    }

    public interface IMaskerProperties
    {
        IntervalMirroring GetIntervalMirroring();
        IMaskerDistribution GetMaskerDistribution();
    }

    public interface ITimeDelay
    {
        double GetTimeDelay();
    }
}

namespace Stimuli.SpatialRelease
{
    using System.Collections.Generic;
    using BGC.Audio;

    /// <summary>
    /// Each selection contract pairs a single pick with a list form.
    /// </summary>
    public interface ITalkerSelection
    {
        Talker GetTalker();
        List<Talker> GetTalkers();
    }

    public interface ICallsignSelection
    {
        Callsign GetCallsign();
        List<Callsign> GetCallsigns();
    }

    public interface INumberSelection
    {
        SelectionNumber GetSelectionNumber();
        List<SelectionNumber> GetSelectionNumbers();
    }

    public interface IColorSelection
    {
        SelectionColor GetSelectionColor();
        List<SelectionColor> GetSelectionColors();
    }

    public interface IMaskerTalkerSelection
    {
        Talker GetTalker();
        /// <summary>
        /// Takes both tracks, so the masker's talker can be chosen relative to the target's choice;
        /// the callsign, number and colour contracts follow the same pattern.
        /// </summary>
        Talker GenerateTalker(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
    }

    public interface IMaskerCallsignSelection
    {
        Callsign GetCallsign();
        Callsign GenerateCallsign(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
    }

    public interface IMaskerNumberSelection
    {
        SelectionNumber GetNumber();
        SelectionNumber GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
    }

    public interface IMaskerColorSelection
    {
        SelectionColor GetColor();
        SelectionColor GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
    }

    /// <summary>
    /// Exposes the target's four selections in single and list form, plus stream transforms applied
    /// per target flag.
    /// </summary>
    public interface ITargetTrack
    {
        bool HasLevelRegulation();
        Talker GetTalker();
        Callsign GetCallsign();
        SelectionColor GetColor();
        SelectionNumber GetNumber();
        List<Talker> GetTalkers();
        List<Callsign> GetCallsigns();
        List<SelectionColor> GetColors();
        List<SelectionNumber> GetNumbers();
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }

    /// <summary>
    /// Gathers the four masker selection contracts into one, adds an enabled flag, and passes
    /// itself as the maskingTrack argument of its own Generate methods.
    /// </summary>
    public interface IMaskingTrack
    {
        bool GetEnabled();
        bool HasLevelRegulation();
        Talker GetTalker();
        Talker GenerateTalker(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
        Callsign GetCallsign();
        Callsign GenerateCallsign(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
        SelectionNumber GetNumber();
        SelectionNumber GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
        SelectionColor GetColor();
        SelectionColor GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }
}

namespace Stimuli.DichoticSentences
{
    using BGC.Audio;

    public interface IDichoticTrack
    {
        bool HasLevelRegulation();
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }
}

namespace Stimuli.Algorithms
{
    using BGC.Scripting;
    using Stimuli.Algorithms.ConstantStimulus;

    public interface IDoubleParameterTemplate
    {
        /// <summary>
        /// Maps an integer step to a parameter value; GetPartialValue accepts a fractional step
        /// value, and GetThresholdEstimate reports the estimate.
        /// </summary>
        double GetValue(int stepNumber);
        double GetPartialValue(double stepValue);
        double GetThresholdEstimate();
    }

    public interface IIntParameterTemplate
    {
        /// <summary>
        /// The value is an int, but partial values and the threshold estimate stay double.
        /// </summary>
        int GetValue(int stepNumber);
        double GetPartialValue(double stepValue);
        double GetThresholdEstimate();
    }

    public interface ISimpleDoubleStepTemplate
    {
        void Initialize(GlobalRuntimeContext context);
        /// <summary>
        /// CouldStepTo lets a caller test whether a step number is allowed before asking GetValue
        /// for it.
        /// </summary>
        bool CouldStepTo(int stepNumber);
        double GetValue(int stepNumber);
        double GetPartialValue(double stepValue);
    }

    public interface ISimpleIntStepTemplate
    {
        void Initialize(GlobalRuntimeContext context);
        bool CouldStepTo(int stepNumber);
        int GetValue(int stepNumber);
        double GetPartialValue(double stepValue);
    }

    public interface ITerminationRule
    {
        /// <summary>
        /// Each termination contract decides completion from a different count: trials and
        /// reversals here, total scans or errors below.
        /// </summary>
        bool IsDone(int trials, int reversals);
    }

    public interface IStoppingRule
    {
        bool IsDone(int totalScans);
    }

    public interface IScanTerminationRule
    {
        bool IsDone(int errorCount);
    }

    public interface IConstantStimulusDimensions
    {
        /// <summary>
        /// GetSteps gives the step count for one dimension, and GetParameterLimit returns a member
        /// of the same enum that bounds which dimensions are in use.
        /// </summary>
        int GetSteps(ConstantStimulusParameter parameter);
        ConstantStimulusParameter GetParameterLimit();
    }

    /// <summary>
    /// Builds the runtime handler from the context and the guess rate; for the grid case 1/32 works
    /// out to 0.03125.
    /// </summary>
    public interface IAlgorithm
    {
        /// <summary>guessRate is the chance of a correct guess (0.5 for two alternatives, 1/32 for the CRM grid).</summary>
        AlgorithmHandlerBase GetHandler(GlobalRuntimeContext context, double guessRate);
    }
}
