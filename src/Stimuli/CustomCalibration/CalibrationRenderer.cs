/*
 * Produces the calibration signal: a sine at the selected calibration frequency, or white noise.
 * The signal is routed to the presentation channel and normalized to the stimulus level for the
 * chosen calibration source. It is then shaped by a 0.010 Hamming window chained with a constant
 * envelope of 1.0.
 */
using BGC.Audio;
using BGC.Audio.Envelopes;
using BGC.Audio.Extensions;
using BGC.Audio.Filters;
using BGC.Audio.Synthesis;
using UnityEngine;
using static BGC.Audio.Calibration;

namespace Stimuli.CustomCalibration
{
    public class CalibrationRenderer : SoundBase
    {
        private CalibrationStimulus Stimulus => stimBase as CalibrationStimulus;

        /// <summary>
        /// The lambda reads this renderer's Randomizer each time it is called, rather than
        /// capturing a value at construction.
        /// </summary>
        public CalibrationRenderer(CalibrationStimulus stimulus) : base(stimulus) { stimulus.InitializeRandomizers(() => Randomizer); }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            IBGCStream stream;
            // Set the type of sound to switch based on what is sent in the interface
            switch (Stimulus.CalibrationSound)
            {
                case Tone.Tone2kHz:
                case Tone.Tone1kHz:
                case Tone.Tone800Hz:
                case Tone.Tone400Hz:
                case Tone.Tone250Hz:
                case Tone.Tone125Hz:
                    // All six tone cases share one path; Calibration.GetFrequency maps the enum
                    // value to the sine's frequency.
                    stream = new SineWave(new ComplexCarrierTone(Calibration.GetFrequency(Stimulus.CalibrationSound)));
                    break;
                case Tone.ContinuousWhiteNoise:
                    stream = new ContinuousWhiteNoiseStream();
                    break;
                // An unknown sound logs an error and returns a null stream instead of throwing.
                default:
                    Debug.LogError($"Unexpected Calibration.Tone: {Stimulus.CalibrationSound}");
                    return null;
            }

            stream = stream.SelectiveUpChannel(Stimulus.PresentationChannel);
            // Normalization runs on the already channel-routed stream, and EnvelopeConcatenator
            // chains the 0.010 Hamming window with the constant 1.0 envelope.
            stream = new NormalizerFilter(stream, Stimulus.StimulusLevel, Stimulus.CalibrationSource)
                    .ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(0.010), new ConstantEnvelope(1.0)));

            return stream;
        }
    }
}
