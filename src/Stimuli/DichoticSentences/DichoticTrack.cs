/*
 * Defines one dichotic track as a collection of transforms and forwards level-regulation checks
 * and stream processing to that collection.
 */
using BGC.Audio;
using Stimuli.Transforms;

namespace Stimuli.DichoticSentences {
    public class DichoticTrack : StimulusPropertyGroup, IDichoticTrack {
        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TrackTransforms { get; set; }
        
        bool IDichoticTrack.HasLevelRegulation() {
            return TrackTransforms.HasLevelRegulation();
        }

        /// <summary>
        /// Passes the target flag along, so the transforms can treat target and reference intervals
        /// differently.
        /// </summary>
        IBGCStream IDichoticTrack.ApplyTransforms(IBGCStream inputStream, bool target) {
            return TrackTransforms.ApplyTransforms(inputStream, target);
        }
    }
}
