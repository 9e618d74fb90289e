using UnityEngine;
using BGC.Audio;
using BGC.Audio.Filters;

namespace Stimuli.SpatialRelease
{
    public class SpatialReleaseRenderer : SoundBase
    {
        // Basic track attributes.
        private SpatialReleaseTrackInfo targetTrack;
        private SpatialReleaseTrackInfo maskerATrack;
        private SpatialReleaseTrackInfo maskerBTrack;

        private SpatialReleaseStimulus Stimulus { get { return stimBase as SpatialReleaseStimulus; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SpatialReleaseRenderer(SpatialReleaseStimulus stimulus) : base(stimulus)
        {
            targetTrack = new SpatialReleaseTrackInfo
            {
                callsign = Callsign.Charlie,
                number = SelectionNumber.MAX,
                color = SelectionColor.MAX,
                talker = Talker.MAX,
                enabled = true
            };

            maskerATrack = new SpatialReleaseTrackInfo
            {
                callsign = Callsign.MAX,
                number = SelectionNumber.MAX,
                color = SelectionColor.MAX,
                talker = Talker.MAX,
                enabled = true
            };

            maskerBTrack = new SpatialReleaseTrackInfo
            {
                callsign = Callsign.MAX,
                number = SelectionNumber.MAX,
                color = SelectionColor.MAX,
                talker = Talker.MAX,
                enabled = true
            };
        }

        /// <summary>
        /// This function checks whether the given color and number match
        /// those of the target stream.
        /// </summary>
        /// <param name="color">The SelectionColor to compare.</param>
        /// <param name="number">The SelectionNumber to compare.</param>
        /// <returns>True if the values are correct for the target stream.</returns>
        public bool VerifyTarget(SelectionColor color, SelectionNumber number)
        {
            return targetTrack.color == color && targetTrack.number == number;
        }

        /// <summary>
        /// BuildBuffer builds the audio buffer for the trial.  In this case,
        /// it builds three audio data streams (for three talkers) and adds them.
        /// </summary>
        /// <param name="target">The target can identify target versus standard loudspeakers for training tasks.  
        /// Not used for this renderer.</param>
        /// <param name="index">The index is a unique identifier to determine which non-target source to use 
        /// for non-target loudspeakers on training tasks.  Not used for this renderer.</param>
        /// <returns>BuildBuffer returns the combined audio stream.</returns>
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            // Set up track variables.
            GenerateNewTrialInfo();

            // Get the target stream.
            var leveledTargetStream = Stimulus.TargetProperties.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(targetTrack), target);

            // Create a stream adder to hold the three talkers' data streams.
            StreamAdder adder = new StreamAdder(leveledTargetStream);

            // Get the masker streams.
            if (maskerATrack.enabled)
                adder.AddStream(Stimulus.MaskingTrackA.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(maskerATrack), target));
            if (maskerBTrack.enabled)
                adder.AddStream(Stimulus.MaskingTrackB.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(maskerBTrack),target));

            // Add the streams and return the result.
            return adder;
        }

        /// <summary>
        /// Returns the generated target color.
        /// </summary>
        /// <returns>The target color.</returns>
        public SelectionColor GetTargetColor() { return targetTrack.color; }

        /// <summary>
        /// Returns the generated target number.
        /// </summary>
        /// <returns>The target number.</returns>
        public SelectionNumber GetTargetNumber() { return targetTrack.number; }

        /// <summary>
        /// Generates a new callsign, talker, color, and number for all talkers.  Saves them to the track info arrays.
        /// </summary>
        public void GenerateNewTrialInfo()
        {
            // Target
            targetTrack.talker = Stimulus.TargetProperties.GetTalker();
            targetTrack.callsign = Stimulus.TargetProperties.GetCallsign();
            targetTrack.number = Stimulus.TargetProperties.GetNumber();
            targetTrack.color = Stimulus.TargetProperties.GetColor();

            // MaskingTrackA
            maskerATrack.enabled = Stimulus.MaskingTrackA.GetEnabled();
            maskerATrack.talker = Stimulus.MaskingTrackA.GenerateTalker(Stimulus.TargetProperties, Stimulus.MaskingTrackB);
            maskerATrack.callsign = Stimulus.MaskingTrackA.GenerateCallsign(Stimulus.TargetProperties, Stimulus.MaskingTrackB);
            maskerATrack.number = Stimulus.MaskingTrackA.GenerateNumber(Stimulus.TargetProperties, Stimulus.MaskingTrackB);
            maskerATrack.color = Stimulus.MaskingTrackA.GenerateColor(Stimulus.TargetProperties, Stimulus.MaskingTrackB);

            // MaskingTrackB
            maskerBTrack.enabled = Stimulus.MaskingTrackB.GetEnabled();
            maskerBTrack.talker = Stimulus.MaskingTrackB.GenerateTalker(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
            maskerBTrack.callsign = Stimulus.MaskingTrackB.GenerateCallsign(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
            maskerBTrack.number = Stimulus.MaskingTrackB.GenerateNumber(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
            maskerBTrack.color = Stimulus.MaskingTrackB.GenerateColor(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
        }
    }
}
