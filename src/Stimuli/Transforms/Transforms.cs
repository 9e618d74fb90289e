using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Filters;

namespace Stimuli.Transforms
{
    /// <summary>An ordered list of transforms applied to a stream.</summary>
    [PropertyChoiceTitle("Transforms")]
    public class TransformCollection : StimulusPropertyGroup
    {
        [AppendSelection(typeof(LevelRegulatorTransform))]
        public List<TransformBase> Transforms { get; set; } = new List<TransformBase>();

        public bool HasLevelRegulation() => Transforms.Any(x => x.RegulatesLevel);

        public IBGCStream ApplyTransforms(IBGCStream stream, bool target)
        {
            foreach (TransformBase transform in Transforms)
            {
                stream = transform.Apply(stream, target);
            }

            return stream;
        }
    }

    public abstract class TransformBase : StimulusPropertyGroup
    {
        /// <summary>True if the transform sets the presentation level.</summary>
        public abstract bool RegulatesLevel { get; }

        public abstract IBGCStream Apply(IBGCStream stream, bool target);
    }

    /// <summary>Normalizes the stream to a presentation level (50 dB SPL unless set otherwise).</summary>
    [PropertyChoiceTitle("Level Regulation", "LevelRegulation")]
    public class LevelRegulatorTransform : TransformBase
    {
        [AppendSelection(typeof(FixedStimulusLevel), typeof(RovingStimulusLevel), typeof(ControlledStimulusLevel), typeof(DichoticStimulusLevel))]
        public IStimulusLevel StimulusLevel { get; set; } = new FixedStimulusLevel { Value = 50.0 };

        public override bool RegulatesLevel => true;

        /// <summary>Levels are dB SPL through the default calibration; a dichotic level sets each ear on its own.</summary>
        public override IBGCStream Apply(IBGCStream stream, bool target)
        {
            if (!StimulusLevel.IsDichotic())
            {
                return new NormalizerFilter(stream, StimulusLevel.GetStimulusLevel(), Calibration.Source.Default);
            }

            (double leftLevel, double rightLevel) = StimulusLevel.GetStimulusLevels();
            IBGCStream left = stream.SafeStereoUpChannel().Split(out IBGCStream right);
            return new StreamMergeFilter(new IBGCStream[]
            {
                new NormalizerFilter(left, leftLevel, Calibration.Source.Default),
                new NormalizerFilter(right, rightLevel, Calibration.Source.Default)
            });
        }
    }
}
