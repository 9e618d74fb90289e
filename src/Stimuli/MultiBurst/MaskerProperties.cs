/*
 * Groups the interval mirroring mode and the masker frequency distribution that MultiBurstRenderer
 * reads when it builds tone masks.
 */
using System.Collections.Generic;
using BGC.Localization;
using BGC.UI.Layout;

namespace Stimuli.MultiBurst
{

    [EnumDropdownDisplay("IntervalMirroring", "Interval Mirroring", (int)IntervalMirroring.None, "GetIntervalMirroringChoices")]
    public class MaskerProperties : StimulusPropertyGroup, IMaskerProperties
    {
        /// <summary>
        /// Stores any of the three mirroring modes, not only target exclusion, and is the value
        /// GetIntervalMirroring returns.
        /// </summary>
        [DisplayInputField("IntervalMirroring")]
        public IntervalMirroring MirrorTargetExclusion { get; set; }
        
        /// <summary>
        /// Unregulated yields one partition over all tones. EvenPartition splits the tones into
        /// equal bands, and each band gets its own share of the maskers.
        /// </summary>
        [AppendSelection(typeof(UnregulatedMaskerDistribution), typeof(EvenPartitionMaskerDistribution))]
        public IMaskerDistribution MaskerDistribution { get; set; }

        public static List<ValueNamePair> GetIntervalMirroringChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)IntervalMirroring.None, IntervalMirroring.None.ToDisplayName()),
                new ValueNamePair((int)IntervalMirroring.TargetExclusion, IntervalMirroring.TargetExclusion.ToDisplayName()),
                new ValueNamePair((int)IntervalMirroring.MaskerSelection, IntervalMirroring.MaskerSelection.ToDisplayName()),
            };
        }

        IntervalMirroring IMaskerProperties.GetIntervalMirroring() => MirrorTargetExclusion;

        IMaskerDistribution IMaskerProperties.GetMaskerDistribution() => this.MaskerDistribution;
    }
}
