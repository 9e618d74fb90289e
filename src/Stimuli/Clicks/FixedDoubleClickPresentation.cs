/*
 * Fixed channel routing for a two-click stimulus: the leading click plays on LeadingChannel, and
 * FollowingChannel.ToChannel derives the following click's channel from it.
 */
using System.Collections.Generic;
using BGC.Audio;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Fixed Channels")]
    [EnumDropdownDisplay("LeadingChannel", "Leading Click Channel", (int)AudioChannel.Left, "AudioChannelLRBPresentationNames")]
    [EnumDropdownDisplay("FollowingChannel", "Following Click Channel", (int)FollowingChannelBehavior.Same, "GetFollowingChoices")]
    public class FixedDoubleClickPresentation : StimulusPropertyGroup, IDoubleClickPresentationOptions
    {
        [DisplayInputField("LeadingChannel")] public AudioChannel LeadingChannel { get; set; }
        [DisplayInputField("FollowingChannel")] public FollowingChannelBehavior FollowingChannel { get; set; }

        AudioChannel IDoubleClickPresentationOptions.GetPrimaryAudioChannel()
        {
            return LeadingChannel;
        }
        
        AudioChannel IDoubleClickPresentationOptions.GetSecondaryAudioChannel()
        {
            // For example, LeadingChannel Right with Opposite gives Left, and with Both gives
            // Both.
            return FollowingChannel.ToChannel(LeadingChannel);
        }

        /// <summary>
        /// Supplies the following-channel dropdown named in the class attribute, pairing each enum
        /// member's integer value with its display text.
        /// </summary>
        public static List<ValueNamePair> GetFollowingChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)FollowingChannelBehavior.Same, FollowingChannelBehavior.Same.ToDisplayName()),
                new ValueNamePair((int)FollowingChannelBehavior.Opposite, FollowingChannelBehavior.Opposite.ToDisplayName()),
                new ValueNamePair((int)FollowingChannelBehavior.Both, FollowingChannelBehavior.Both.ToDisplayName())
            };
        }
    }
}
