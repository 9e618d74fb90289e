/*
 * Produces the list of frequencies a stimulus should synthesize. Each composition reads its
 * frequency, bandwidth, count or constraint sources only when GetFrequencies is enumerated, and
 * yields values lazily, so every new enumeration queries those sources again. Band and range
 * compositions spread ComponentCount frequencies between two edges with either equal spacing or an
 * equal ratio. The harmonic composition yields integer multiples of a base frequency, clipped by
 * an ISpectralConstraints object whose four implementations supply the lower and upper limits.
 */
using System;
using System.Collections.Generic;
using BGC.Audio;
using BGC.Audio.Renderers;
using BGC.Audio.Surrogates;
using BGC.Audio.Synthesis;

namespace Stimuli.Synthesized
{
  /// <summary>
  /// Yields exactly one frequency, read from Frequency at enumeration time.
  /// </summary>
  [PropertyChoiceTitle("Single Waveform"), PropertyGroupInfo("A single frequency")]
  public class SingleFrequencyComposition : StimulusPropertyGroup, ISpectralComposition
  {
    [AppendSelection(typeof(FixedFrequency), typeof(Roving123Frequency), typeof(ControlledFrequency))]
    [PropertyGroupTitle("Frequency")]
    public IFrequency Frequency { get; set; }

    IEnumerable<double> ISpectralComposition.GetFrequencies()
    {
      yield return Frequency.GetFrequency();
    }
  }

  /// <summary>
  /// Derives both edges from a center frequency through the selected IBandwidth, then fills the
  /// band with ComponentCount frequencies.
  /// </summary>
  [PropertyChoiceTitle("Spectral Band"), PropertyGroupInfo("Frequencies distributed over a band defined by a central value and a range")]
  [EnumDropdownDisplay("FrequencyDistribution", "Frequency Distribution", (int)FrequencyDistribution.Exponential, "FrequencyDistributionChoices")]
  [IntFieldDisplay("ComponentCount", "Component Count", 1000, 0, 100000, "components")]
  public class SpectralBandComposition : StimulusPropertyGroup, ISpectralComposition
  {
    [AppendSelection(typeof(FixedFrequency), typeof(Roving123Frequency), typeof(ControlledFrequency))]
    [PropertyGroupTitle("Center Frequency")]
    public IFrequency CenterFrequency { get; set; }

    [AppendSelection(typeof(FixedExponentialBandwidth), typeof(FixedLinearBandwidth), typeof(RovingExponentialBandwidth), typeof(RovingLinearBandwidth), typeof(ControlledExponentialBandwidth), typeof(ControlledLinearBandwidth))]
    public IBandwidth Bandwidth { get; set; }

    /// <summary>
    /// With 0, both distributions yield nothing; with 1, they yield only the lower edge.
    /// </summary>
    [DisplayInputField("ComponentCount")]
    public int ComponentCount { get; set; }

    [DisplayInputField("FrequencyDistribution")]
    public FrequencyDistribution FrequencyDistribution { get; set; }

    IEnumerable<double> ISpectralComposition.GetFrequencies()
    {
      // Only Exponential and Linear are handled; any other enum value falls through to the
      // exception below.
      switch (FrequencyDistribution)
      {
        case FrequencyDistribution.Exponential:
          return ExponentialDistribution();
        case FrequencyDistribution.Linear:
          return LinearDistribution();
      }

      throw new Exception($"Unexpected FrequencyDistribution: {FrequencyDistribution}");
    }

    private IEnumerable<double> LinearDistribution()
    {
      (var a, var b) = Bandwidth.GetRange(CenterFrequency.GetFrequency());

      // a and b are the lower and upper edges returned by GetRange. The step divides the span into
      // ComponentCount-1 gaps. For example, 900 to 1100 Hz with 5 components gives 50 Hz: 900,
      // 950, 1000, 1050, 1100. With one component the step is infinite or NaN, but it is never
      // used, because only a is yielded.
      var freqDiff = (b - a) / (ComponentCount - 1);

      var freq = a;

      for (var component = 0; component < ComponentCount; component++)
      {
        yield return freq;
        // Frequencies are built by repeated addition, so the last value can differ from b by
        // floating-point rounding.
        freq += freqDiff;
      }
    }

    private IEnumerable<double> ExponentialDistribution()
    {
      (var a, var b) = Bandwidth.GetRange(CenterFrequency.GetFrequency());

      // The constant ratio is the (ComponentCount-1)th root of b/a. For example, 500 to 2000 Hz
      // with 3 components gives a ratio of 2: 500, 1000, 2000.
      var freqRatio = Math.Pow(b / a, 1.0 / (ComponentCount - 1));

      // A zero lower edge, or a single component with b above a, gives an infinite ratio, and a
      // negative b/a gives NaN. The ratio is reset to 1, so those cases yield repeated copies of a
      // instead of infinities.
      if (double.IsNaN(freqRatio) || double.IsInfinity(freqRatio))
      {
        freqRatio = 1.0;
      }

      var freq = a;

      for (var carrierTone = 0; carrierTone < ComponentCount; carrierTone++)
      {
        yield return freq;
        freq *= freqRatio;
      }
    }
  }

  /// <summary>
  /// Same two distributions as SpectralBandComposition, but the edges come straight from two
  /// independent frequency sources instead of a center and bandwidth.
  /// </summary>
  [PropertyChoiceTitle("Spectral Range"), PropertyGroupInfo("Frequencies distributed over a band defined by the lower and upper bound")]
  [EnumDropdownDisplay("FrequencyDistribution", "Frequency Distribution", (int)FrequencyDistribution.Exponential, "FrequencyDistributionChoices")]
  [IntFieldDisplay("ComponentCount", "Component Count", 1000, 0, 100000, "components")]
  public class SpectralRangeComposition : StimulusPropertyGroup, ISpectralComposition
  {
    /// <summary>
    /// Defaults to the low-frequency choices, while the upper bound below uses the standard ones.
    /// </summary>
    [AppendSelection(typeof(FixedFrequency_Low), typeof(Roving123Frequency_Low), typeof(ControlledFrequency_Low))]
    [PropertyGroupTitle("Lower Bound Frequency")]
    public IFrequency LowerBoundFrequency { get; set; }

    [AppendSelection(typeof(FixedFrequency), typeof(Roving123Frequency), typeof(ControlledFrequency))]
    [PropertyGroupTitle("Upper Bound Frequency")]
    public IFrequency UpperBoundFrequency { get; set; }

    [DisplayInputField("ComponentCount")]
    public int ComponentCount { get; set; }

    [DisplayInputField("FrequencyDistribution")]
    public FrequencyDistribution FrequencyDistribution { get; set; }
    
    IEnumerable<double> ISpectralComposition.GetFrequencies()
    {
      switch (FrequencyDistribution)
      {
        case FrequencyDistribution.Exponential:
          return ExponentialDistribution();
        case FrequencyDistribution.Linear:
          return LinearDistribution();
      }

      throw new Exception($"Unexpected FrequencyDistribution: {FrequencyDistribution}");
    }

    private IEnumerable<double> LinearDistribution()
    {
      // Each edge is read once per enumeration, so a roving or controlled source gives one
      // consistent pair for the whole list.
      var a = LowerBoundFrequency.GetFrequency();
      var b = UpperBoundFrequency.GetFrequency();

      // Same even spacing as the band version. Nothing orders the edges, so b below a yields a
      // descending series.
      var freqDiff = (b - a) / (ComponentCount - 1);

      var freq = a;

      for (var component = 0; component < ComponentCount; component++)
      {
        yield return freq;
        freq += freqDiff;
      }
    }

    private IEnumerable<double> ExponentialDistribution()
    {
      var a = LowerBoundFrequency.GetFrequency();
      var b = UpperBoundFrequency.GetFrequency();

      // Same ratio calculation and non-finite guard as the band version, applied to the two
      // independently chosen edges.
      var freqRatio = Math.Pow(b / a, 1.0 / (ComponentCount - 1));

      if (double.IsNaN(freqRatio) || double.IsInfinity(freqRatio))
      {
        freqRatio = 1.0;
      }

      var freq = a;

      for (var carrierTone = 0; carrierTone < ComponentCount; carrierTone++)
      {
        yield return freq;
        freq *= freqRatio;
      }
    }
  }

  /// <summary>
  /// Builds a harmonic series from a base frequency, a harmonic count and optional spectral limits,
  /// stopping at the first multiple above the upper limit.
  /// </summary>
  [PropertyChoiceTitle("Harmonic Complex"), PropertyGroupInfo("Frequencies selected as harmonics of a base frequency.")]
  public class HarmonicComplexComposition : StimulusPropertyGroup, ISpectralComposition
  {
    [AppendSelection(typeof(FixedFrequency_Low), typeof(Roving123Frequency_Low), typeof(ControlledFrequency_Low))]
    [PropertyGroupTitle("Base Frequency")]
    public IFrequency BaseFrequency { get; set; }

    [AppendSelection(typeof(FixedHarmonicCount), typeof(RovingHarmonicCount), typeof(ControlledHarmonicCount))]
    public IHarmonicCount HarmonicCount { get; set; }

    /// <summary>
    /// Must be set: GetFrequencies reads both limits from it before yielding anything.
    /// </summary>
    [AppendSelection(typeof(NoSpectralConstraints), typeof(SpectralConstraintLowerBound), typeof(SpectralConstraintUpperBound), typeof(SpectralConstraintRange))]
    public ISpectralConstraints SpectralConstraints { get; set; }

    IEnumerable<double> ISpectralComposition.GetFrequencies()
    {
      // Base frequency and count are read once, at the start of each enumeration.
      var fundamentalFreq = BaseFrequency.GetFrequency();
      var count = HarmonicCount.GetCount();

      (var lowerBound, var upperBound) = SpectralConstraints.GetLimits();

      // Multiplier of the first frequency yielded. It stays 1, the fundamental itself, unless the
      // lower limit is above the base frequency.
      var firstIndex = 1;

      // Loop limit. Without a lower cut, it yields count+1 frequencies. For example, 200 Hz with
      // count 15 gives 200 through 3200 Hz.
      var loopLimit = count + 1;

      if (fundamentalFreq < lowerBound)
      {
        // The first multiple at or above the lower limit. For example, 200 Hz with a 500 Hz limit
        // gives a ceiling of 2.5, which is 3, so the series starts at 600 Hz. A limit of exactly
        // 400 Hz keeps 400 Hz itself.
        firstIndex = (int)Math.Ceiling(lowerBound / fundamentalFreq);
        // When the lower cut applies, exactly count frequencies are produced. For example,
        // continuing the case above with count 15 gives 600 through 3400 Hz.
        loopLimit = count;
      }

      for (int i = 0; i < loopLimit; i++)
      {
        var freq = fundamentalFreq * (i + firstIndex);

        // Multiples only grow for a positive base frequency, so the first one above the limit ends
        // the series. A frequency exactly equal to the limit is still yielded.
        if (freq > upperBound)
        {
          yield break;
        }

        yield return freq;
      }
    }
  }

  /// <summary>
  /// Returns limits that never trigger either branch for a positive base frequency: zero is never
  /// above it, and double.MaxValue is never exceeded by a finite product.
  /// </summary>
  [PropertyChoiceTitle("None"), PropertyChoiceInfo("No spectral constraints are applied")]
  public class NoSpectralConstraints : StimulusPropertyGroup, ISpectralConstraints
  {
    (double lower, double upper) ISpectralConstraints.GetLimits()
    {
      return (0.0, double.MaxValue);
    }
  }

  /// <summary>
  /// Only the lower limit is set. HarmonicComplexComposition then starts from the first multiple at
  /// or above Value, and still produces the full count from there.
  /// </summary>
  [PropertyChoiceTitle("Lower Bound"), PropertyChoiceInfo("Harmonics are only created (and counted) above the lower bound.")]
  [DoubleFieldDisplay("Value", "Frequency Lower Bound", 500.0, 0.0, 20000.0, "Hz")]
  public class SpectralConstraintLowerBound : SimpleValueStore<double>, ISpectralConstraints
  {
    (double lower, double upper) ISpectralConstraints.GetLimits()
    {
      return (Value, double.MaxValue);
    }
  }

  /// <summary>
  /// Only the upper limit is set, so the series runs from the fundamental and stops early if a
  /// multiple passes Value.
  /// </summary>
  [PropertyChoiceTitle("Upper Bound"), PropertyChoiceInfo("The harmonic series will be truncated at the upper bound.")]
  [DoubleFieldDisplay("Value", "Frequency Upper Bound", 2000.0, 0.0, 20000.0, "Hz")]
  public class SpectralConstraintUpperBound : SimpleValueStore<double>, ISpectralConstraints
  {
    (double lower, double upper) ISpectralConstraints.GetLimits()
    {
      return (0.0, Value);
    }
  }

  /// <summary>
  /// Both limits come from separate fields. Nothing here checks that LowerBound is below
  /// UpperBound.
  /// </summary>
  [PropertyChoiceTitle("Range"), PropertyChoiceInfo("The harmonic series will begin at the lower bound and be truncated at the upper bound.")]
  [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 500.0, 0.0, 20000.0, "Hz")]
  [DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 2000.0, 0.0, 20000.0, "Hz")]
  public class SpectralConstraintRange : StimulusPropertyGroup, ISpectralConstraints
  {
    [DisplayInputField("LowerBound")]
    public double LowerBound { get; set; }

    [DisplayInputField("UpperBound")]
    public double UpperBound { get; set; }

    [DisplayInputFieldKey("LowerBound")]
    public string LowerBoundKey { get; set; }

    [DisplayInputFieldKey("UpperBound")]
    public string UpperBoundKey { get; set; }


    (double lower, double upper) ISpectralConstraints.GetLimits()
    {
      // Only the two numeric fields feed the limits; the key properties play no part in GetLimits.
      return (LowerBound, UpperBound);
    }
  }
}
