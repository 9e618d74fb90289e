/*
 * Randomly picks the leading channel of a two-click stimulus and derives the following channel
 * from it. GenerationFrequency decides where the drawn channel lives. Instance draws anew on every
 * read, Interval keeps one value per thread, and Trial and Task keep one shared field. Apart from
 * Instance reads, values are drawn only in InitiatePhase. Reads made before the matching phase
 * call return the stores' initial values.
 */
using System.Collections.Generic;
using System.Threading;
using BGC.Audio;
using UnityEngine;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Randomized Leading Channel")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [EnumDropdownDisplay("FollowingChannel", "Following Click Channel", (int)FollowingChannelBehavior.Same, "GetFollowingChoices")]
    public class RandomizedDoubleClickPresentation : RandomizingStimulusPropertyGroup, IDoubleClickPresentationOptions
    {
        [DisplayInputField("GenerationFrequency")] public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("FollowingChannel")] public FollowingChannelBehavior FollowingChannel { get; set; }

        private AudioChannel _audioChannel;
        /// <summary>
        /// Each thread reads Both until an Interval draw on that same thread stores a channel.
        /// </summary>
        private readonly ThreadLocal<AudioChannel> _threadLocalAudioChannel = new ThreadLocal<AudioChannel>(() => AudioChannel.Both);

        /// <summary>
        /// Both reads and writes are routed by GenerationFrequency, so changing GenerationFrequency
        /// after a draw changes which store is read.
        /// </summary>
        private AudioChannel AudioChannel
        {
            get
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Instance:
                        // Each read makes its own draw, so the primary and secondary getters each
                        // get an independent channel.
                        return GetRandomValue();
                    case GenerationPhase.Interval:
                        return _threadLocalAudioChannel.Value;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        return _audioChannel;
                    default:
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        // When the frequency is unknown, the error is logged and the shared field
                        // is used.
                        return _audioChannel;
                }
            }
            set
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Interval:
                        _threadLocalAudioChannel.Value = value;
                        break;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        _audioChannel = value;
                        break;
                    case GenerationPhase.Instance:
                        // ignore setting
                        break;
                    default:
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        // When the frequency is unknown, the error is logged and the value goes to
                        // the shared field.
                        _audioChannel = value;
                        break;
                }
            }
        }

        AudioChannel IDoubleClickPresentationOptions.GetPrimaryAudioChannel()
        {
            return AudioChannel;
        }

        AudioChannel IDoubleClickPresentationOptions.GetSecondaryAudioChannel()
        {
            // The following channel is computed from the current leading value, for example
            // Opposite turns Left into Right.
            return FollowingChannel.ToChannel(AudioChannel);
        }

        /// <summary>
        /// The integer from Randomizer.Next(0, 2) is cast straight to AudioChannel, so the channel
        /// drawn depends on the enum's numeric values.
        /// </summary>
        private AudioChannel GetRandomValue()
        {
            return (AudioChannel) Randomizer.Next(0, 2);
        }

        /// <summary>
        /// Task always draws, though the setter discards the value under Instance and writes only
        /// the calling thread's slot under Interval. Interval and Trial draw only when they equal
        /// GenerationFrequency. For example, with Trial frequency, the Task start and every Trial
        /// start each store a fresh field value, while Interval calls change nothing.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    AudioChannel = GetRandomValue();
                    break;
                case GenerationPhase.Interval:
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                        AudioChannel = GetRandomValue();
                    break;
                case GenerationPhase.Instance:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        /// <summary>
        /// Returns the same dropdown list as the fixed variant, with each enum value paired with
        /// its display name.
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
