/*
 * Gives the renderer a single masker partition covering all tones, so each chord's maskers go to
 * any free tone, with no balancing across frequency bands.
 */
using System.Collections.Generic;
using BGC.Localization;
using BGC.UI.Layout;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Unregulated", "", ChoiceRenderingModifier.Normal)]
    public class UnregulatedMaskerDistribution : StimulusPropertyGroup, IMaskerDistribution
    {
        bool IMaskerDistribution.GetUsesTargets()
        {
            return false;
        }

        IEnumerable<int> IMaskerDistribution.GetPartitions(int toneCount)
        {
            // Just one partition with all the tones available
            return new[] { toneCount };
        }
    }
}
