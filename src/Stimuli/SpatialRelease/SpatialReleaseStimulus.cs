/*
 * Defines the CRM spatial-release stimulus as one target track and two masking tracks, each of
 * which may be a MaskingTrack or a DisabledMaskingTrack. Rendering goes to a new
 * SpatialReleaseRenderer, and the required-modules check passes only when every talker's folder is
 * installed.
 */
namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("CRM Spatial Release", "CRMSpatialRelease")]
    public class SpatialReleaseStimulus : StimulusBase
    {
        [AppendSelection(typeof(TargetCRMTrack))]
        public ITargetTrack TargetProperties { get; set; }

        [AppendSelection(typeof(MaskingTrack), typeof(DisabledMaskingTrack))]
        [PropertyGroupTitle("Masking Track 1")]
        public IMaskingTrack MaskingTrackA { get; set; }

        [AppendSelection(typeof(MaskingTrack), typeof(DisabledMaskingTrack))]
        [PropertyGroupTitle("Masking Track 2")]
        public IMaskingTrack MaskingTrackB { get; set; }

        public override SoundBase ConstructSound()
        {
            return new SpatialReleaseRenderer(this);
        }

        public override bool GetHasRequiredModules()
        {
            return SpatialReleaseLibrary.GetCRMAvailable();
        }

        public override bool HasLevelRegulation()
        {
            // Level regulation holds if the base stimulus has it, or if the target and both
            // masking tracks all report it; a single track without it makes the second part false.
            return base.HasLevelRegulation() || (TargetProperties.HasLevelRegulation() && MaskingTrackA.HasLevelRegulation() && MaskingTrackB.HasLevelRegulation());
        }
    }
}
