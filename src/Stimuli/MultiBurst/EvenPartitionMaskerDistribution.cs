using System.Collections.Generic;
using BGC.Localization;
using BGC.UI.Layout;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Even Partitions", "", ChoiceRenderingModifier.Normal)]
    [IntFieldDisplay("Value", "Frequency Partitions", 1, 0, 100, "partitions")]
    public class EvenPartitionMaskerDistribution : SimpleValueStore<int>, IMaskerDistribution
    {
        bool IMaskerDistribution.GetUsesTargets()
        {
            return false;
        }

        // If Value == 2, then the range gets broken into thirds.
        // If Value == 3, then the range gets broken into quarters
        // and so on..
        IEnumerable<int> IMaskerDistribution.GetPartitions(int toneCount)
        {
            var partitions = new int[Value + 1];
            for (int i = 0; i <= Value; i++)
            {
                partitions[i] = (i + 1) * toneCount / (Value + 1);
            }

            return partitions;
        }
    }
}
