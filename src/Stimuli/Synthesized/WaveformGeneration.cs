/*
 * Turns carrier tones into an audio stream. SineWaveform hands them to whichever compositional
 * technique was selected, while SingleSineWaveform renders a tone directly with no technique.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Renderers;
using BGC.Audio.Surrogates;
using BGC.Audio.Synthesis;

namespace Stimuli.Synthesized
{
  [PropertyChoiceTitle("Sine Wave")]
  public class SineWaveform : StimulusPropertyGroup, IWaveform
  {
    [AppendSelection(typeof(FrequencyDomainSingle), typeof(AdditiveSynthesisTechnique), typeof(FrequencyDomainContinuous))]
    public ICompositionalTechnique CompositionalTechnique { get; set; }

    IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components)
    {
      // Both overloads forward unchanged, so CompositionalTechnique must be set before either is
      // called.
      return CompositionalTechnique.GetStream(components);
    }

    IBGCStream IWaveform.GetStream(ComplexCarrierTone component)
    {
      return CompositionalTechnique.GetStream(component);
    }
  }

  [PropertyChoiceTitle("Sine Wave", "SingleSineWave")]
  public class SingleSineWaveform : StimulusPropertyGroup, IWaveform
  {
    IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components)
    {
      // Renders only the first tone and ignores the rest; First throws InvalidOperationException
      // on an empty sequence.
      return components.First().ToWaveStream();
    }

    IBGCStream IWaveform.GetStream(ComplexCarrierTone component)
    {
      return component.ToWaveStream();
    }
  }
}
