/*
 * Configuration for the two-click stimulus. Each AppendSelection attribute lists the
 * implementations offered for that option. ConstructSound hands the object to
 * SequentialClicksRenderer, which reads these properties each time it builds a buffer.
 */
namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Sequential Clicks", "SequentialClicks")]
    public class SequentialClicksStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedDoubleClickPresentation), typeof(RandomizedDoubleClickPresentation))]
        public IDoubleClickPresentationOptions PresentationOptions { get; set; }

        [AppendSelection(typeof(FixedClickDuration), typeof(RovingClickDuration), typeof(ControlledClickDuration))]
        public IClickDuration ClickDuration { get; set; }

        [AppendSelection(typeof(FixedInterClickDelay), typeof(RovingInterClickDelay), typeof(ControlledInterClickDelay))]
        public IInterClickDelay InterClickDelay { get; set; }

        /// <summary>
        /// Each composition reports a CarrierScheme, and the renderer handles only Tone,
        /// ToneCollection and Stream; any other scheme throws.
        /// </summary>
        [AppendSelection(
            typeof(FixedSingleToneCarrierComposition),
            typeof(RovingSingleToneCarrierComposition),
            typeof(NoiseCarrierComposition),
            typeof(FixedHarmonicComplexCarrierComposition),
            typeof(RovingHarmonicComplexCarrierComposition)
        )]
        public ICarrierComposition CarrierComposition { get; set; }

        public override SoundBase ConstructSound()
        {
            return new SequentialClicksRenderer(this);
        }
    }
}
