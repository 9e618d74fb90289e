/*
 * Defines the base classes for nodes of a settings tree and the option lists that enum dropdowns
 * show. StimulusPropertyGroup keeps a parent link, which is set only through the IPropertyGroup
 * interface. It enumerates its own subtree through PropertyTree, and InitializeRandomizers pushes
 * one Random getter into every IRandomizer node found there. RandomizingStimulusPropertyGroup
 * stores that getter and calls it on every read of Randomizer, so the getter must be handed down
 * before any random value is drawn. GetOptions finds an option list by method name at run time and
 * falls back to the lists defined in this file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Stimuli.STM;
using Stimuli.Synthesized;

namespace Stimuli
{
    /// <summary>One option of an enum dropdown.</summary>
    public sealed class ValueNamePair
    {
        public int Value { get; }
        public string Name { get; }

        public ValueNamePair(int value, string name)
        {
            Value = value;
            Name = name;
        }
    }

    /// <summary>
    /// A node of the settings tree. Its children are the values of its [AppendSelection] properties
    /// (single groups or lists of them).
    /// </summary>
    public abstract class StimulusPropertyGroup : IPropertyGroup
    {
        /// <summary>
        /// Null for a root group. PropertyTree.Create sets it before defaults are applied, so that
        /// display keys can be resolved on ancestors.
        /// </summary>
        private IPropertyGroup parent;

        public string ItemTitle { get; set; }

        /// <summary>The group holding this one; display keys not declared here are looked up there.</summary>
        internal IPropertyGroup Parent => parent;

        /// <summary>
        /// Implemented explicitly, so the parent can only be set through an IPropertyGroup
        /// reference and not through the class's public members.
        /// </summary>
        void IPropertyGroup.SetParent(IPropertyGroup parent) => this.parent = parent;

        /// <summary>
        /// Does nothing by default; derived groups can override it to react to a generation phase.
        /// </summary>
        public virtual void InitiatePhase(GenerationPhase phase) { }

        /// <summary>Hands the getter to every IRandomizer of this subtree, this group included.</summary>
        public void InitializeRandomizers(Func<Random> randomizerGetter)
        {
            // GetSubtree yields this group first and then its descendants depth first, so a
            // randomizing root also gets the getter. Only StimulusPropertyGroup nodes pass the
            // filter, but the walk still descends through other IPropertyGroup nodes.
            foreach (IRandomizer randomizer in GetSubtree().OfType<IRandomizer>())
            {
                randomizer.AssignRandomizer(randomizerGetter);
            }
        }

        protected IEnumerable<StimulusPropertyGroup> GetSubtree() =>
            PropertyTree.GetSubtree(this).OfType<StimulusPropertyGroup>();
    }

    /// <summary>
    /// GetChoiceTitle reads this attribute with inheritance, so every subclass shows "Random"
    /// unless it declares its own. GetChoiceKey reads without inheritance, so each subclass keeps
    /// its own key.
    /// </summary>
    [PropertyChoiceTitle("Random")]
    public abstract class RandomizingStimulusPropertyGroup : StimulusPropertyGroup, IRandomizer
    {
        /// <summary>
        /// Null until AssignRandomizer runs; reading Randomizer before that throws a
        /// NullReferenceException.
        /// </summary>
        private Func<Random> randomizerGetter;

        /// <summary>
        /// Invokes the getter on every read, so the getter alone decides whether one Random
        /// instance is shared or a new one is returned.
        /// </summary>
        protected Random Randomizer => randomizerGetter.Invoke();

        void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter) => this.randomizerGetter = randomizerGetter;
    }

    /// <summary>Option lists named by the EnumDropdownDisplay attributes, and display names.</summary>
    public static class StimulusPropertyGroupExtensions
    {
        /// <summary>
        /// Builds the list in argument order, which becomes the order of the dropdown entries. Each
        /// call returns a new list.
        /// </summary>
        private static List<ValueNamePair> Options(params (int value, string name)[] options) =>
            options.Select(x => new ValueNamePair(x.value, x.name)).ToList();

        public static List<ValueNamePair> GenFreq0123() => Options(
            ((int)GenerationPhase.Instance, "Instance"),
            ((int)GenerationPhase.Interval, "Interval"),
            ((int)GenerationPhase.Trial, "Trial"),
            ((int)GenerationPhase.Task, "Task"));

        public static List<ValueNamePair> GenFreq123() => Options(
            ((int)GenerationPhase.Interval, "Interval"),
            ((int)GenerationPhase.Trial, "Trial"),
            ((int)GenerationPhase.Task, "Task"));

        public static List<ValueNamePair> GenFreq23() => Options(
            ((int)GenerationPhase.Trial, "Trial"),
            ((int)GenerationPhase.Task, "Task"));

        public static List<ValueNamePair> GenFreq023() => Options(
            ((int)GenerationPhase.Instance, "Instance"),
            ((int)GenerationPhase.Trial, "Trial"),
            ((int)GenerationPhase.Task, "Task"));

        /// <summary>
        /// Shows the Task phase under the label "Block"; the stored value is still the Task value.
        /// </summary>
        public static List<ValueNamePair> GenFreqBlock123() => Options(
            ((int)GenerationPhase.Interval, "Interval"),
            ((int)GenerationPhase.Trial, "Trial"),
            ((int)GenerationPhase.Task, "Block"));

        public static List<ValueNamePair> AudioChannelLRPresentationNames() => Options(
            ((int)BGC.Audio.AudioChannel.Left, "Left"),
            ((int)BGC.Audio.AudioChannel.Right, "Right"));

        public static List<ValueNamePair> AudioChannelLRBPresentationNames() => Options(
            ((int)BGC.Audio.AudioChannel.Left, "Left"),
            ((int)BGC.Audio.AudioChannel.Right, "Right"),
            ((int)BGC.Audio.AudioChannel.Both, "Both"));

        public static List<ValueNamePair> FrequencyDistributionChoices() => Options(
            ((int)FrequencyDistribution.Exponential, "Exponential"),
            ((int)FrequencyDistribution.Linear, "Linear"));

        public static List<ValueNamePair> GetRippleChoices() => Options(
            ((int)RippleDirection.Up, "Up"),
            ((int)RippleDirection.Down, "Down"));

        /// <summary>The list named by an EnumDropdownDisplay: a static method of the declaring class (or its bases), else of this class.</summary>
        public static List<ValueNamePair> GetOptions(Type declaringType, string optionsGetter)
        {
            // Looks first for a public static parameterless method on the declaring type,
            // including methods inherited from its base classes through FlattenHierarchy. If none
            // is found, it looks on this class.
            MethodInfo getter =
                declaringType.GetMethod(optionsGetter, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null, Type.EmptyTypes, null) ??
                typeof(StimulusPropertyGroupExtensions).GetMethod(optionsGetter, BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
            // An unknown name, or a method that returns some other type, gives an empty list
            // instead of an exception.
            return getter?.Invoke(null, null) as List<ValueNamePair> ?? new List<ValueNamePair>();
        }

        public static string ToDisplayName(this SwipeTargetDirection direction) => direction.ToString();

        /// <summary>
        /// Every value other than LeftRight is shown as "Up/Down".
        /// </summary>
        public static string ToDisplayName(this SwipeOrientation orientation) =>
            orientation == SwipeOrientation.LeftRight ? "Left/Right" : "Up/Down";
    }
}
