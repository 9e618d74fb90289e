using BGC.Audio;
using UnityEngine;

namespace Stimuli.PreBuiltNoise
{
    /// <summary>
    /// Designed to play a single sound continuously.
    /// </summary>
    public class ContinuousClipPlayer : MonoBehaviour
    {
        [SerializeField]
        BGCClipPlayer clipPlayer;
        double level;
        AudioChannel channel = AudioChannel.Both;
        private static ContinuousClipPlayer instance;

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Initialization will not reload the buffer if there's no need for it. This aims to optimize the performance for processes that won't change the level of the sound.
        /// </summary>
        /// <param name="level">Level of sound in dB-SPL.</param>
        /// <param name="channel">Channel to present the sound: Left, Right or Both.</param>
        public void Initialize(double level, AudioChannel channel)
        {
            if (this.level == level && this.channel == channel)
                return;

            this.level = level;
            this.channel = channel;

            Normalization.GetAmplitudeFactors(level, level, out double leftFactor, out double rightFactor);

            switch (channel)
            {
                case AudioChannel.Left:
                    rightFactor = 0.0;
                    break;
                case AudioChannel.Right:
                    leftFactor = 0.0;
                    break;
                case AudioChannel.Both:
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected AudioChannel: {0}", channel));
                    break;
            }

            clipPlayer.SetStream(PreBuiltNoiseLibrary.GetContinuousRefClip(leftFactor, rightFactor));
        }

        public static void Play(double level, AudioChannel channel = AudioChannel.Both) => instance._Play(level, channel);
        public static void Stop() => instance.clipPlayer.Stop(immediate: false);
        public static void Clear() => instance.clipPlayer.Clear();

        private void _Play(double level, AudioChannel channel)
        {
            Initialize(level, channel);
            clipPlayer.Play();
        }
    }
}
