using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BGC.Audio;
using BGC.Mathematics;
using Stimuli.Clicks;
using Stimuli.DichoticSentences;
using Stimuli.FM;
using Stimuli.GapDetection;
using Stimuli.MultiBurst;
using Stimuli.SpatialRelease;
using Stimuli.STM;
using Stimuli.Transforms;

namespace Stimuli
{
    public abstract class StimulusBase : StimulusPropertyGroup
    {
        public double SamplingRate => 44100.0;

        /// <summary>Every stimulus renders interleaved stereo.</summary>
        public int Channels => 2;

        public abstract SoundBase ConstructSound();

        public virtual bool HasLevelRegulation() => false;

        /// <summary>False while downloadable content the stimulus needs is missing.</summary>
        public virtual bool GetHasRequiredModules() => true;
    }

    /// <summary>The stimuli of an assessment, and the transforms applied to their sum.</summary>
    public class StimulusCollection : StimulusPropertyGroup
    {
        [AppendSelection(
            typeof(SequentialClicksStimulus),
            typeof(SingleClickStimulus),
            typeof(FrequencyModulationStimulus),
            typeof(GapDetectionStimulus),
            typeof(ChiSTMStimulus),
            typeof(MultiBurstStim),
            typeof(SpatialReleaseStimulus),
            typeof(CRMSentenceStimulus),
            typeof(DichoticSentencesStimulus))]
        public List<StimulusBase> Stimuli { get; set; } = new List<StimulusBase>();

        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TransformCollection { get; set; } = new TransformCollection();

        /// <summary>The task settings of the assessment holding the collection: their roving choices draw with the stimuli.</summary>
        private StimulusPropertyGroup TaskSettings => (Parent as AssessmentInfo)?.TaskConfiguration as StimulusPropertyGroup;

        public void InitializeAllRandomizers(Func<Random> randomizerGetter)
        {
            InitializeRandomizers(randomizerGetter);
            TaskSettings?.InitializeRandomizers(randomizerGetter);
        }

        /// <summary>Passes the phase to every group of the tree and of the task settings.</summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            IEnumerable<IPropertyGroup> taskSettings = TaskSettings == null ? new IPropertyGroup[0] : PropertyTree.GetSubtree(TaskSettings);
            foreach (StimulusPropertyGroup group in GetSubtree().Concat(taskSettings.OfType<StimulusPropertyGroup>()))
            {
                if (group != this)
                {
                    group.InitiatePhase(phase);
                }
            }
        }

        public StimulusCollectionRenderer ConstructSound(int maxStimuli = 4) => new StimulusCollectionRenderer(this, maxStimuli);
    }
}

/// <summary>Renders one stimulus; a new one is made for every StimulusCollectionRenderer.</summary>
public abstract class SoundBase
{
    protected readonly Stimuli.StimulusBase stimBase;

    private readonly ThreadLocal<Random> randomizer = new ThreadLocal<Random>(() => new Random(CustomRandom.Next()));

    /// <summary>One generator per building thread; usable from the constructor on.</summary>
    protected Random Randomizer => randomizer.Value;

    protected SoundBase(Stimuli.StimulusBase stimulus)
    {
        stimBase = stimulus;
    }

    protected abstract IBGCStream BuildBuffer(bool target, int index);

    /// <summary>May return null for a stimulus that adds nothing to this interval.</summary>
    public IBGCStream BuildStream(bool target, int index) => BuildBuffer(target, index);

    /// <summary>Called once per trial, before its intervals are built.</summary>
    public virtual void PrepareForBuilding() { }
}
