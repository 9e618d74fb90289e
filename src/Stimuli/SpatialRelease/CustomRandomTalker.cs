/*
 * Chooses one talker from a configurable subset. It is redrawn once per task and, when
 * GenerationFrequency is Trial, at every trial. Every draw rebuilds the enabled list from the
 * Talkers flags. With ExcludePrevious set, the draw drops the talker currently held, so
 * consecutive draws differ whenever at least two talkers are enabled. GetTalker only reads the
 * stored field; Instance and Interval phases never change it.
 */
using System.Collections.Generic;
using BGC.Mathematics;
using BGC.Localization;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Custom Random Talker", "", ChoiceRenderingModifier.Normal)]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("Talker0", "Talker 0 (Male)", true)]
    [BoolDisplay("Talker1", "Talker 1 (Male)", true)]
    [BoolDisplay("Talker2", "Talker 2 (Male)", true)]
    [BoolDisplay("Talker3", "Talker 3 (Male)", true)]
    [BoolDisplay("Talker4", "Talker 4 (Female)", true)]
    [BoolDisplay("Talker5", "Talker 5 (Female)", true)]
    [BoolDisplay("Talker6", "Talker 6 (Female)", true)]
    [BoolDisplay("Talker7", "Talker 7 (Female)", true)]
    public class CustomRandomTalker : RandomizingStimulusPropertyGroup, ITalkerSelection
    {
        /// <summary>
        /// One flag per Talker value below MAX, read and written through the TalkerN properties.
        /// </summary>
        bool[] Talkers = new bool[(int)Talker.MAX];
        /// <summary>
        /// Holds the current talker and is also the value excluded by the next draw. It starts as
        /// MAX, which matches no list entry.
        /// </summary>
        Talker _talker = Talker.MAX;
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }
        [DisplayInputField("Talker0")]
        public bool Talker0
        {
            get => Talkers[(int)Talker._0];
            set => Talkers[(int)Talker._0] = value;
        }
        [DisplayInputField("Talker1")]
        public bool Talker1
        {
            get => Talkers[(int)Talker._1];
            set => Talkers[(int)Talker._1] = value;
        }
        [DisplayInputField("Talker2")]
        public bool Talker2
        {
            get => Talkers[(int)Talker._2];
            set => Talkers[(int)Talker._2] = value;
        }
        [DisplayInputField("Talker3")]
        public bool Talker3
        {
            get => Talkers[(int)Talker._3];
            set => Talkers[(int)Talker._3] = value;
        }
        [DisplayInputField("Talker4")]
        public bool Talker4
        {
            get => Talkers[(int)Talker._4];
            set => Talkers[(int)Talker._4] = value;
        }
        [DisplayInputField("Talker5")]
        public bool Talker5
        {
            get => Talkers[(int)Talker._5];
            set => Talkers[(int)Talker._5] = value;
        }
        [DisplayInputField("Talker6")]
        public bool Talker6
        {
            get => Talkers[(int)Talker._6];
            set => Talkers[(int)Talker._6] = value;
        }
        [DisplayInputField("Talker7")]
        public bool Talker7
        {
            get => Talkers[(int)Talker._7];
            set => Talkers[(int)Talker._7] = value;
        }
        private List<Talker> GetTalkers()
        {
            var list = new List<Talker>();
            // Ascending enum walk. For example, Talker2 and Talker5 enabled gives [_2, _5].
            for (var talker = Talker._0; talker < Talker.MAX; talker++)
            {
                if (Talkers[(int)talker])
                {
                    list.Add(talker);
                }
            }
            return list;
        }
        private Talker GetRandomValue()
        {
            var talkers = GetTalkers();
            // The count guard keeps a lone enabled talker available. For example, [_2, _5] with
            // _talker = _2 leaves only _5 to draw, so trials alternate between the two. If _talker
            // is MAX or is not enabled, Remove finds nothing and the full list is used.
            if (ExcludePrevious && talkers.Count > 1)
                talkers.Remove(_talker);

            return talkers.GetRandomElement(Randomizer);
        }
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    // Task always draws, so a talker is set even when GenerationFrequency is
                    // Trial.
                    _talker = GetRandomValue();
                    break;
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                    {
                        _talker = GetRandomValue();
                    }
                    break;
                case GenerationPhase.Instance:
                // Ignored, so the talker stays fixed across instances and intervals within a
                // trial.
                case GenerationPhase.Interval:
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        List<Talker> ITalkerSelection.GetTalkers() => GetTalkers();
        /// <summary>
        /// Returns MAX if no Task or Trial phase has run yet.
        /// </summary>
        Talker ITalkerSelection.GetTalker() => _talker;
    }
}
