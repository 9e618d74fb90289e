/*
 * Builds an audio stream by adding one sine wave per carrier component. A separate overload turns
 * a single component straight into its own sine wave without an adder.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Scripting;
using BGC.UI;

namespace Stimuli.Synthesized
{
	[PropertyChoiceTitle("Additive Synthesis")]
	[PropertyChoiceInfo("Every sine component is calculated and added.  The duration is unlimited and should be controlled with a truncator.  This method is the most accurate, but doesn't scale well with large numbers of components.")]
	public class AdditiveSynthesisTechnique : StimulusPropertyGroup, ICompositionalTechnique
	{
		#region ICompositionalTechnique Implementation

		IBGCStream ICompositionalTechnique.GetStream(IEnumerable<ComplexCarrierTone> components) 
		{
			// Each ComplexCarrierTone becomes a SineWave, and StreamAdder sums them into one
			// stream.
			return new StreamAdder(components.Select(x => new BGC.Audio.Synthesis.SineWave(x)));
		}

		IBGCStream ICompositionalTechnique.GetStream(ComplexCarrierTone component) 
		{
			return new BGC.Audio.Synthesis.SineWave(component);
		}

		#endregion
	}
}
