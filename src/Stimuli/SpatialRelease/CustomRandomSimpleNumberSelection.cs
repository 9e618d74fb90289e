/*
 * Chooses the target number for a trial from the subset of numbers switched on in its eight flags.
 * The flags live in one array indexed by SelectionNumber, and every draw rebuilds the list of
 * enabled numbers from it. InitiatePhase stores draws according to GenerationFrequency: one shared
 * value for Task or Trial, and a per-thread value for Interval. GetSelectionNumber then reads the
 * stored value matching GenerationFrequency, or draws a fresh number on every call for Instance.
 */
using System;
using System.Collections.Generic;
using BGC.Mathematics;
using BGC.Localization;
using UnityEngine;
using BGC.Users;
using System.Threading;
using Logger = BGC.Debugging.Logger;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Number", "CustomRandomSimpleNumber", ChoiceRenderingModifier.Normal)]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [BoolDisplay("One", "One", true)]
    [BoolDisplay("Two", "Two", true)]
    [BoolDisplay("Three", "Three", true)]
    [BoolDisplay("Four", "Four", true)]
    [BoolDisplay("Five", "Five", true)]
    [BoolDisplay("Six", "Six", true)]
    [BoolDisplay("Seven", "Seven", true)]
    [BoolDisplay("Eight", "Eight", true)]
    public class CustomRandomSimpleNumberSelection : RandomizingStimulusPropertyGroup, INumberSelection
    {
        /// <summary>
        /// Has one slot per SelectionNumber below MAX. The eight bool properties read and write
        /// these slots directly.
        /// </summary>
        bool[] _numbers = new bool[(int)SelectionNumber.MAX];
        /// <summary>
        /// Each thread starts with the MAX sentinel. A thread sees a real number only after it has
        /// itself called InitiatePhase with Interval while GenerationFrequency is Interval.
        /// </summary>
        private ThreadLocal<SelectionNumber> _threadLocalNumber = new ThreadLocal<SelectionNumber>(() => SelectionNumber.MAX);
        /// <summary>
        /// Holds the Task and Trial draw, shared across threads. It stays MAX until the first draw.
        /// </summary>
        SelectionNumber _number = SelectionNumber.MAX;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("One")]
        public bool One
        {
            get { return _numbers[(int)SelectionNumber._1]; }
            set { _numbers[(int)SelectionNumber._1] = value; }
        }
        [DisplayInputField("Two")]
        public bool Two
        {
            get { return _numbers[(int)SelectionNumber._2]; }
            set { _numbers[(int)SelectionNumber._2] = value; }
        }
        [DisplayInputField("Three")]
        public bool Three
        {
            get { return _numbers[(int)SelectionNumber._3]; }
            set { _numbers[(int)SelectionNumber._3] = value; }
        }
        [DisplayInputField("Four")]
        public bool Four
        {
            get { return _numbers[(int)SelectionNumber._4]; }
            set { _numbers[(int)SelectionNumber._4] = value; }
        }
        [DisplayInputField("Five")]
        public bool Five
        {
            get { return _numbers[(int)SelectionNumber._5]; }
            set { _numbers[(int)SelectionNumber._5] = value; }
        }
        [DisplayInputField("Six")]
        public bool Six
        {
            get { return _numbers[(int)SelectionNumber._6]; }
            set { _numbers[(int)SelectionNumber._6] = value; }
        }
        [DisplayInputField("Seven")]
        public bool Seven
        {
            get { return _numbers[(int)SelectionNumber._7]; }
            set { _numbers[(int)SelectionNumber._7] = value; }
        }
        [DisplayInputField("Eight")]
        public bool Eight
        {
            get { return _numbers[(int)SelectionNumber._8]; }
            set { _numbers[(int)SelectionNumber._8] = value; }
        }
        private List<SelectionNumber> GetSelectionNumbers()
        {
            var list = new List<SelectionNumber>();
            // Walks the enum in ascending order up to but excluding MAX, so the list comes out
            // sorted. For example, with only One and Three set, the list is [_1, _3].
            for (var number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                if (_numbers[(int)number])
                {
                    list.Add(number);
                }
            }
            return list;
        }
        private SelectionNumber GetRandomValue()
        {
            // The list is rebuilt on each call, so a flag change takes effect at the next draw.
            return GetSelectionNumbers().GetRandomElement(Randomizer);
        }
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                // Draws whatever GenerationFrequency is, so a value exists from the start of the
                // task. With Trial frequency, this value is replaced at each trial.
                case GenerationPhase.Task:
                    _number = GetRandomValue();
                    break;
                case GenerationPhase.Interval:
                    if (phase == GenerationFrequency)
                    {
                        // Only the calling thread's copy changes. Other threads keep their earlier
                        // value or the MAX sentinel.
                        _threadLocalNumber.Value = GetRandomValue();
                    }
                    break;
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                    {
                        _number = GetRandomValue();
                    }
                    break;
                // Nothing is stored for Instance, because GetSelectionNumber draws afresh for that
                // frequency.
                case GenerationPhase.Instance:
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }
        List<SelectionNumber> INumberSelection.GetSelectionNumbers() =>
            GetSelectionNumbers();
        /// <summary>
        /// With Instance frequency, two calls in the same trial can return different numbers. For
        /// example, with [_1, _3] enabled, each call independently picks one of the two.
        /// </summary>
        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            switch (GenerationFrequency)
            {
                case GenerationPhase.Instance:
                    return GetRandomValue();
                case GenerationPhase.Interval:
                    return _threadLocalNumber.Value;
                case GenerationPhase.Trial:
                case GenerationPhase.Task:
                    return _number;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationFrequency value: {0}", GenerationFrequency));
                    // Falls back to the shared value after logging the unexpected frequency.
                    return _number;
            }
        }
    }
}
