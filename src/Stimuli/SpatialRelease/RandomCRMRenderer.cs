/*
 * Renders a single CRM sentence. BuildBuffer copies the stimulus's current talker, color, callsign
 * and number selections into a SpatialReleaseTrackInfo. It then returns the leveled, windowed clip
 * that SpatialReleaseLibrary prepares for that track.
 */
namespace Stimuli.SpatialRelease
{


    public class RandomCRMRenderer : SoundBase
    {
        private CRMSentenceStimulus Stimulus { get { return stimBase as CRMSentenceStimulus; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RandomCRMRenderer(CRMSentenceStimulus stimulus) : base(stimulus) {}
        
        protected override BGC.Audio.IBGCStream BuildBuffer(bool target, int index)
        {
            var trackInfo = new SpatialReleaseTrackInfo
            {
                enabled = true,
                talker = Stimulus.TalkerSelection.GetTalker(),
                color = Stimulus.ColorSelection.GetSelectionColor(),
                callsign = Stimulus.CallsignSelection.GetCallsign(),
                number = Stimulus.NumberSelection.GetSelectionNumber()
            };
            
            return SpatialReleaseLibrary.GetSRClip(trackInfo);
        }
    }


}
