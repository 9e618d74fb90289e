/*
 * Picks a talker at random from every Talker value below MAX, with no subset flags. The talker is
 * drawn at the start of each task and, when GenerationFrequency is Trial, at each trial.
 * ExcludePrevious drops the currently held talker from a draw, so back-to-back draws differ.
 */
using System.Collections.Generic;
using BGC.Mathematics;
using BGC.Localization;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Talker", "", ChoiceRenderingModifier.Normal)]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomTalker : RandomizingStimulusPropertyGroup, ITalkerSelection
    {
        Talker _talker = Talker.MAX;
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }
        private List<Talker> GetTalkers()
        {
            var list = new List<Talker>();
            for (var talker = Talker._0; talker < Talker.MAX; talker++)
            {
                // All talkers are always included, so the draw pool depends on nothing but
                // ExcludePrevious.
                list.Add(talker);
            }

            return list;
        }
        private Talker GetRandomValue()
        {
            var talkers = GetTalkers();
            // On the first draw, _talker is MAX, which is absent from the list, so nothing is
            // removed.
            if (ExcludePrevious)
                talkers.Remove(_talker);

            return talkers.GetRandomElement(Randomizer);
        }
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    _talker = GetRandomValue();
                    break;
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                    {
                        _talker = GetRandomValue();
                    }
                    break;
                case GenerationPhase.Instance:
                case GenerationPhase.Interval:
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        List<Talker> ITalkerSelection.GetTalkers() => GetTalkers();
        /// <summary>
        /// Reads the stored talker. This stays MAX until a Task or Trial phase has drawn one.
        /// </summary>
        Talker ITalkerSelection.GetTalker() => _talker;
    }
}
