/*
 * Settings for the calibration sound: the level, the output channel, the tone or noise, and the
 * calibration source. CalibrationRenderer reads these when it builds the stream.
 */
using BGC.Audio;
using static BGC.Audio.Calibration;

namespace Stimuli.CustomCalibration
{
    [PropertyChoiceTitle("Calibration Stimulus", "Calibration")]
        public class CalibrationStimulus : StimulusBase
    {
        public double StimulusLevel { get; set; }
        /// <summary>
        /// This is a plain public field rather than a property, and it defaults to 5.
        /// </summary>
        public double StimulusDuration = 5;
        public AudioChannel PresentationChannel { get; set; }
        public Tone CalibrationSound { get; set; }
        public Source CalibrationSource { get; set; }

        public override SoundBase ConstructSound()
        {
            return new CalibrationRenderer(this);
        }

        /// <summary>
        /// Returning true reports that this stimulus regulates its own level.
        /// </summary>
        public override bool HasLevelRegulation()
        {
            return true;
        }
    }
}
