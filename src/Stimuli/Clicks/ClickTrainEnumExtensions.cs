/*
 * Maps FollowingChannelBehavior to dropdown text, and to the channel of a following click given
 * the leading one; unknown values are logged through Unity and receive a fallback.
 */
using UnityEngine;

namespace Stimuli.Clicks
{
    public static class ClickTrainEnumExtensions
    {
        public static string ToDisplayName(this FollowingChannelBehavior behavior)
        {
            switch (behavior)
            {
                case FollowingChannelBehavior.Same:
                    return "Same";
                case FollowingChannelBehavior.Opposite:
                    return "Opposite";
                case FollowingChannelBehavior.Both:
                    return "Both";
                // Unknown behaviors yield an empty display string after the error is logged.
                default:
                    Debug.LogError($"Unexpected FollowingChannelBehavior: {behavior}");
                    return "";
            }
        }

        /// <summary>
        /// Same keeps the primary channel, Opposite swaps Left and Right but keeps Both, and Both
        /// always gives Both; for example, Opposite with Left returns Right.
        /// </summary>
        public static BGC.Audio.AudioChannel ToChannel(this FollowingChannelBehavior behavior, BGC.Audio.AudioChannel primaryChannel)
        {
            switch (behavior)
            {
                case FollowingChannelBehavior.Same:
                    return primaryChannel;
                case FollowingChannelBehavior.Opposite:
                    switch (primaryChannel)
                    {
                        case BGC.Audio.AudioChannel.Left:
                            return BGC.Audio.AudioChannel.Right;
                        case BGC.Audio.AudioChannel.Right:
                            return BGC.Audio.AudioChannel.Left;
                        case BGC.Audio.AudioChannel.Both:
                            return BGC.Audio.AudioChannel.Both;
                        // An unexpected primary channel under Opposite falls back to Both.
                        default:
                            Debug.LogError($"Unexpected AudioChannel: {primaryChannel}");
                            return BGC.Audio.AudioChannel.Both;
                    }
                case FollowingChannelBehavior.Both:
                    return BGC.Audio.AudioChannel.Both;
                // An unexpected behavior falls back to the primary channel unchanged.
                default:
                    Debug.LogError($"Unexpected FollowingChannelBehavior: {behavior}");
                    return primaryChannel;
            }
        }
    }
}
