/*
 * Configuration for the single dichotic click, made up of the leading-channel option, the click
 * duration, the interaural delay and the carrier composition. Each is picked from the types listed
 * in its AppendSelection attribute. ConstructSound returns a SingleClickRenderer that reads these
 * on every buffer.
 */
namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Single Dichotic Click", "SingleDichoticClick")]
    public class SingleClickStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedSingleClickPresentation), typeof(RandomizedSingleClickPresentation))]
        public ISingleClickPresentationOptions PresentationOptions { get; set; }

        [AppendSelection(typeof(FixedClickDuration), typeof(RovingClickDuration), typeof(ControlledClickDuration))]
        public IClickDuration ClickDuration { get; set; }

        /// <summary>
        /// Every listed delay type converts its millisecond setting to seconds with a factor of
        /// 0.001 before the renderer adds it to the first peak.
        /// </summary>
        [AppendSelection(typeof(FixedInterAuralDelay), typeof(RovingInterAuralDelay), typeof(ControlledInterAuralDelay))]
        public IInterAuralDelay InterAuralDelay { get; set; }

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
            return new SingleClickRenderer(this);
        }
    }
}
