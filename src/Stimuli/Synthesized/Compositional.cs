/*
 * Supplies the pieces that stimulus settings are assembled from: two frequency-domain techniques
 * that turn carrier tones into an audio stream, and fixed, roving and controlled sources of duty
 * cycle, frequency, harmonic count and phase. Each value source is a thin adapter that forwards a
 * value held or produced by its base class through a one-method interface, so consumers depend
 * only on IDutyCycle, IFrequency, IHarmonicCount or IPhaseValue. The attributes name the editable
 * fields and, through AppendSelection, the classes allowed to fill an interface-typed property. No
 * state is shared between classes; each instance carries only its own settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Renderers;
using BGC.Audio.Surrogates;
using BGC.Audio.Synthesis;
using UnityEngine;


namespace Stimuli.Synthesized
{
  /// <summary>
  /// Builds a continuous frequency-domain composer from two integer settings. Both interface
  /// overloads pass the same frame size and overlap, so one tone and many tones are composed
  /// identically.
  /// </summary>
  [PropertyChoiceTitle("Frequency Domain (Continuous)"), PropertyChoiceInfo("Progressive, overlapping Frequency Domain frames are calculated.  The duration is unlimited and should be controlled with a truncator.  The Frame Sample Order specifies the number of samples in each frame, as a power of two.  Thus a Frame Sample Order of 11 is 2^11, or 2048 samples per frame.  The Frame Overlap Factor determines how much each successive frame is advanced from the prior.  A factor of 8 means the 2nd frame is 1/8th the number of Frame Samples advanced from the 1st.  Overlap helps eliminate frame edge artifacts.")]
  [IntFieldDisplay("FrameOrder", "Frame Sample Order (2^N)", 11, 2, 30), IntFieldDisplay("OverlapFactor", "Frame Overlap Factor", 8, 1, 64)]
  public class FrequencyDomainContinuous : StimulusPropertyGroup, ICompositionalTechnique
  {
    /// <summary>
    /// Exponent of the frame length, not the length itself; GetStream turns it into a sample count
    /// by shifting.
    /// </summary>
    [DisplayInputField("FrameOrder")]
    public int FrameOrder { get; set; }

    /// <summary>
    /// Passed to the composer unchanged, so any meaning beyond being an int is left to
    /// ContinuousFrequencyDomainToneComposer.
    /// </summary>
    [DisplayInputField("OverlapFactor")]
    public int OverlapFactor { get; set; }

    IBGCStream ICompositionalTechnique.GetStream(IEnumerable<ComplexCarrierTone> components)
    {
      // 1 << FrameOrder turns the exponent into the frame length in samples. For example, 11 gives
      // 2048 and 12 gives 4096.
      return new ContinuousFrequencyDomainToneComposer(components, 1 << FrameOrder, OverlapFactor);
    }

    IBGCStream ICompositionalTechnique.GetStream(ComplexCarrierTone component)
    {
      // The lone tone is wrapped in a one-element sequence so it reaches the same composer
      // constructor as the multi-tone overload.
      return new ContinuousFrequencyDomainToneComposer(Enumerable.Repeat(component, 1), 1 << FrameOrder, OverlapFactor);
    }
  }

  /// <summary>
  /// Unlike the continuous technique, this one takes a length instead of frame settings and hands
  /// it to SingleFrequencyDomainToneComposer.
  /// </summary>
  [PropertyChoiceTitle("Frequency Domain (Single)"), PropertyChoiceInfo("A single Frequency Domain frame is used.  The maximum duration must be specified.  This is used to determine the required size of the Frequency Domain buffer.  Greater duration control can be achieved with a trucator.")]
  [DoubleFieldDisplay("Duration", "Duration", 1000.0, 0.0, 60000.0, "ms")]
  public class FrequencyDomainSingle : StimulusPropertyGroup, ICompositionalTechnique
  {
    /// <summary>
    /// Held in milliseconds; GetStream converts it to seconds before handing it on.
    /// </summary>
    [DisplayInputField("Duration")]
    public double Duration { get; set; }

    IBGCStream ICompositionalTechnique.GetStream(IEnumerable<ComplexCarrierTone> components)
    {
      // The factor 0.001 converts milliseconds to seconds. For example, the listed 1000 ms becomes
      // 1.0, and 60000 ms becomes 60.0.
      return new SingleFrequencyDomainToneComposer(components, 0.001 * Duration);
    }

    IBGCStream ICompositionalTechnique.GetStream(ComplexCarrierTone component)
    {
      // Same conversion as the multi-tone overload, applied to a one-element sequence.
      return new SingleFrequencyDomainToneComposer(Enumerable.Repeat(component, 1), 0.001 * Duration);
    }
  }

  /// <summary>
  /// Returns the stored Value on every call, so repeated queries always agree.
  /// </summary>
  [DoubleFieldDisplay("Value", "Duty Cycle", 0.5, 0.0, 1.0)]
  public class FixedDutyCycle : SimpleValueStore<double>, IDutyCycle
  {
    double IDutyCycle.GetDutyCycle()
    {
      return Value;
    }
  }

  /// <summary>
  /// Forwards DoubleValue from RandomizingLinearDoubleProperty. When and how that value changes is
  /// decided by the base class, using the bound, central value, radius and GenerationFrequency
  /// fields declared here.
  /// </summary>
  [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
  [DoubleFieldDisplay("LowerBound", "Duty Cycle Lower Bound", 0.0, 0.0, 1.0),
   DoubleFieldDisplay("UpperBound", "Duty Cycle Upper Bound", 1.0, 0.0, 1.0),
   DoubleFieldDisplay("CentralValue", "Duty Cycle Central Value", 0.5, 0.0, 1.0),
   DoubleFieldDisplay("RovingRadius", "Duty Cycle Roving Radius", 0.5, 0.0, 1.0)]
  public class RovingDutyCycle : RandomizingLinearDoubleProperty, IDutyCycle
  {
    double IDutyCycle.GetDutyCycle()
    {
      return DoubleValue;
    }
  }

  /// <summary>
  /// Forwards GetValue from ControlledSimpleDoubleProperty. The base, convergence, limit and step
  /// fields declared here are the settings that base class reads.
  /// </summary>
  [DoubleFieldDisplay("BaseValue", "Base Duty Cycle", 0.5, 0.0, 1.0),
   DoubleFieldDisplay("ConvergenceValue", "Convergence Duty Cycle", 0.0, 0.0, 1.0),
   DoubleFieldDisplay("Min", "Minimum Duty Cycle", 0.0, 0.0, 1.0),
   DoubleFieldDisplay("Max", "Maximum Duty Cycle", 1, 0.0, 1.0),
   DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0),
   DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1.0, 100.0),
   DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.125, 0.0, 1.0)]
  public class ControlledDutyCycle : ControlledSimpleDoubleProperty, IDutyCycle
  {
    double IDutyCycle.GetDutyCycle()
    {
      return GetValue();
    }
  }

  /// <summary>
  /// Returns the stored Value unchanged. It differs from FixedFrequency_Low only in the numbers
  /// given to its display attribute.
  /// </summary>
  [DoubleFieldDisplay("Value", "Frequency", 1000.0, 0.0, 10000.0, "Hz")]
  public class FixedFrequency : SimpleValueStore<double>, IFrequency
  {
    double IFrequency.GetFrequency()
    {
      return Value;
    }
  }

  /// <summary>
  /// The low variant is the one offered for SpectralRangeComposition's lower bound and
  /// HarmonicComplexComposition's base frequency.
  /// </summary>
  [DoubleFieldDisplay("Value", "Frequency", 200.0, 0.0, 10000.0, "Hz")]
  public class FixedFrequency_Low : SimpleValueStore<double>, IFrequency
  {
    double IFrequency.GetFrequency()
    {
      return Value;
    }
  }

  /// <summary>
  /// Forwards DoubleValue from RandomizingDoubleProperty, which, unlike the linear base used for
  /// duty cycle and phase, also receives a RovingRadialFactor field.
  /// </summary>
  [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
  [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 900.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 1111.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("CentralValue", "Frequency Central Value", 1000.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("RovingRadius", "Frequency Roving Radius", 100.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("RovingRadialFactor", "Frequency Roving Radial Factor", 2.0, 1.0, 100000.0)]
  public class Roving123Frequency : RandomizingDoubleProperty, IFrequency
  {
    double IFrequency.GetFrequency()
    {
      return DoubleValue;
    }
  }

  /// <summary>
  /// Same behaviour as Roving123Frequency, with field values listed around 200 Hz to suit the
  /// low-frequency selections.
  /// </summary>
  [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
  [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 180.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 222.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("CentralValue", "Frequency Central Value", 200.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("RovingRadius", "Frequency Roving Radius", 20.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("RovingRadialFactor", "Frequency Roving Radial Factor", 2.0, 1.0, 100000.0)]
  public class Roving123Frequency_Low : RandomizingDoubleProperty, IFrequency
  {
    double IFrequency.GetFrequency()
    {
      return DoubleValue;
    }
  }

  /// <summary>
  /// Identical code to Roving123Frequency. Only the choice-list key given to the
  /// GenerationFrequency dropdown differs.
  /// </summary>
  [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq0123")]
  [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 900.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 1111.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("CentralValue", "Frequency Central Value", 1000.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("RovingRadius", "Frequency Roving Radius", 100.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("RovingRadialFactor","Frequency Roving Radial Factor",2.0,1.0,100000.0)]
  public class Roving0123Frequency : RandomizingDoubleProperty, IFrequency
  {
    double IFrequency.GetFrequency()
    {
      return DoubleValue;
    }
  }

  /// <summary>
  /// Forwards GetValue from ControlledSimpleDoubleProperty, so the frequency is whatever that base
  /// class currently holds within the declared Min and Max fields.
  /// </summary>
  [DoubleFieldDisplay("BaseValue", "Base Frequency", 1000.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("ConvergenceValue", "Convergence Frequency", 0.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("Min", "Minimum Frequency", 200.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("Max", "Maximum Frequency", 8000.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 1000.0),
   DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 13, 1.0, 1000.0),
   DoubleFieldDisplay("BaseStepSize", "Base Step Size", 10.0, 0.0, 20000.0, "Hz")]
  public class ControlledFrequency : ControlledSimpleDoubleProperty, IFrequency
  {
    double IFrequency.GetFrequency()
    {
      return GetValue();
    }
  }

  /// <summary>
  /// Same as ControlledFrequency, with its fields listed between 10 and 400 Hz for low-frequency
  /// use.
  /// </summary>
  [DoubleFieldDisplay("BaseValue", "Base Frequency", 200.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("ConvergenceValue", "Convergence Frequency", 0.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("Min", "Minimum Frequency", 10.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("Max", "Maximum Frequency", 400.0, 0.0, 20000.0, "Hz"),
   DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 1000.0),
   DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 13, 1.0, 1000.0),
   DoubleFieldDisplay("BaseStepSize", "Base Step Size", 10.0, 0.0, 20000.0, "Hz")]
  public class ControlledFrequency_Low : ControlledSimpleDoubleProperty, IFrequency
  {
    double IFrequency.GetFrequency()
    {
      return GetValue();
    }
  }

  /// <summary>
  /// Integer count read by HarmonicComplexComposition to decide how many multiples of the base
  /// frequency to produce.
  /// </summary>
  [IntFieldDisplay("Value", "Harmonic Count", 15, 0, 10000, "harmonics")]
  public class FixedHarmonicCount : SimpleValueStore<int>, IHarmonicCount
  {
    int IHarmonicCount.GetCount()
    {
      return Value;
    }
  }

  /// <summary>
  /// Forwards IntValue from RandomizingIntProperty. The harmonic count used by a composition
  /// therefore comes from that base class's current value.
  /// </summary>
  [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
  [IntFieldDisplay("LowerBound", "Harmonic Count Lower Bound", 5, 1, 10000, "harmonics"),
   IntFieldDisplay("UpperBound", "Harmonic Count Upper Bound", 20, 1, 10000, "harmonics"),
   IntFieldDisplay("CentralValue", "Harmonic Count Central Value", 10, 1, 10000, "harmonics"),
   IntFieldDisplay("RovingRadius", "Harmonic Count Roving Radius", 5, 0, 10000, "harmonics")]
  public class RovingHarmonicCount : RandomizingIntProperty, IHarmonicCount
  {
    int IHarmonicCount.GetCount()
    {
      return IntValue;
    }
  }

  /// <summary>
  /// Forwards GetValue from ControlledSimpleIntProperty. Only the base, minimum and maximum fields
  /// are declared for it.
  /// </summary>
  [IntFieldDisplay("BaseValue", "Base Harmonic Count", 15, 1, 10000, "harmonics"),
   IntFieldDisplay("Min", "Minimum Harmonic Count", 2, 1, 10000, "harmonics"),
   IntFieldDisplay("Max", "Maximum Harmonic Count", 30, 1, 10000, "harmonics")]
  public class ControlledHarmonicCount : ControlledSimpleIntProperty, IHarmonicCount
  {
    int IHarmonicCount.GetCount()
    {
      return GetValue();
    }
  }

  /// <summary>
  /// Gives each frequency its own phase by querying the same IPhaseValue once per frequency,
  /// independently of the frequency's value.
  /// </summary>
  [PropertyChoiceTitle("Independent")]
  public class IndependentPhaseComponent : StimulusPropertyGroup, IPhaseComponents
  {
    /// <summary>
    /// Must be set before GetPhases is enumerated, because every element of the result calls it.
    /// </summary>
    [AppendSelection(typeof(RandomPhase0123Value), typeof(FixedPhaseValue), typeof(ControlledPhaseValue))]
    [PropertyGroupTitle("Initial Phase")]
    public IPhaseValue InitialPhase { get; set; }

    IEnumerable<double> IPhaseComponents.GetPhases(IEnumerable<double> frequencies)
    {
      // Only the number of frequencies matters. Select is lazy, so GetPhase runs once per element
      // each time the result is enumerated, and a second enumeration makes a fresh set of calls.
      return frequencies.Select(x => InitialPhase.GetPhase());
    }
  }

  /// <summary>
  /// Returns the stored Value. The display attribute allows values from -2π to 2π.
  /// </summary>
  [DoubleFieldDisplay("Value", "Phase", 0.0, -Math.PI * 2.0, Math.PI * 2.0, "radians")]
  public class FixedPhaseValue : SimpleValueStore<double>, IPhaseValue
  {
    double IPhaseValue.GetPhase()
    {
      return Value;
    }
  }

  /// <summary>
  /// Forwards DoubleValue from RandomizingLinearDoubleProperty. This is the phase source listed
  /// first for IndependentPhaseComponent's InitialPhase.
  /// </summary>
  [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
  [DoubleFieldDisplay("LowerBound", "Phase Lower Bound", 0.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("UpperBound", "Phase Upper Bound", Math.PI * 2.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("CentralValue", "Phase Central Value", 0.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("RovingRadius", "Phase Roving Radius", Math.PI, 0, Math.PI * 4.0, "radians")]
  public class RandomPhase0123Value : RandomizingLinearDoubleProperty, IPhaseValue
  {
    double IPhaseValue.GetPhase()
    {
      return DoubleValue;
    }
  }

  /// <summary>
  /// Same code as RandomPhase0123Value. Only the dropdown choice-list key and its initial entry
  /// differ.
  /// </summary>
  [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
  [DoubleFieldDisplay("LowerBound", "Phase Lower Bound", 0.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("UpperBound", "Phase Upper Bound", Math.PI * 2.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("CentralValue", "Phase Central Value", 0.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("RovingRadius", "Phase Roving Radius", Math.PI, 0, Math.PI * 4.0, "radians")]
  public class RandomPhase123Value : RandomizingLinearDoubleProperty, IPhaseValue
  {
    double IPhaseValue.GetPhase()
    {
      return DoubleValue;
    }
  }

  /// <summary>
  /// Forwards GetValue from ControlledSimpleDoubleProperty, with step settings expressed in
  /// radians.
  /// </summary>
  [DoubleFieldDisplay("BaseValue", "Base Phase", 0.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("ConvergenceValue", "Convergence Phase", Math.PI * 2.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("Min", "Minimum Phase", 0.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("Max", "Maximum Phase", Math.PI * 2.0, -Math.PI * 2.0, Math.PI * 2.0, "radians"),
   DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0),
   DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 2.0, 1.0, 100.0),
   DoubleFieldDisplay("BaseStepSize", "Base Step Size", Math.PI / 8.0, 0.0, Math.PI * 2.0, "radians")]
  public class ControlledPhaseValue : ControlledSimpleDoubleProperty, IPhaseValue
  {
    double IPhaseValue.GetPhase()
    {
      return GetValue();
    }
  }

}
