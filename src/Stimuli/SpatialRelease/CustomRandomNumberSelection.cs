/*
 * Draws one number at random from the numbers the user has enabled and serves it through
 * INumberSelection. The One through Eight properties each read or write one slot of _numbers,
 * indexed by a SelectionNumber value, so toggling a box edits the pool directly. InitiatePhase
 * fills _number at each Task phase and refreshes it at Trial phases only when GenerationFrequency
 * is Trial. GetSelectionNumber returns that stored value, so a phase must have run before it is
 * read. With ExcludePrevious on, a new draw avoids the previous number as long as another enabled
 * number remains.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Custom Random Number", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("One", "One", true)]
    [BoolDisplay("Two", "Two", true)]
    [BoolDisplay("Three", "Three", true)]
    [BoolDisplay("Four", "Four", true)]
    [BoolDisplay("Five", "Five", true)]
    [BoolDisplay("Six", "Six", true)]
    [BoolDisplay("Seven", "Seven", true)]
    [BoolDisplay("Eight", "Eight", true)]
    public class CustomRandomNumberSelection : RandomizingStimulusPropertyGroup, INumberSelection
    {
        // User specified variables

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        /// <summary>
        /// Number flags share _numbers as their only storage, in the slot matching each
        /// SelectionNumber value.
        /// </summary>
        [DisplayInputField("One")]
        public bool One
        {
            get{ return _numbers[(int)SelectionNumber._1]; }
            set{ _numbers[(int)SelectionNumber._1] = value; }
        }
        
        [DisplayInputField("Two")]
        public bool Two
        {
            get{ return _numbers[(int)SelectionNumber._2]; }
            set{ _numbers[(int)SelectionNumber._2] = value; }
        }
        
        [DisplayInputField("Three")]
        public bool Three
        {
            get{ return _numbers[(int)SelectionNumber._3]; }
            set{ _numbers[(int)SelectionNumber._3] = value; }
        }
        
        [DisplayInputField("Four")]
        public bool Four
        {
            get{ return _numbers[(int)SelectionNumber._4]; }
            set{ _numbers[(int)SelectionNumber._4] = value; }
        }
        
        [DisplayInputField("Five")]
        public bool Five
        {
            get{ return _numbers[(int)SelectionNumber._5]; }
            set{ _numbers[(int)SelectionNumber._5] = value; }
        }
        
        [DisplayInputField("Six")]
        public bool Six
        {
            get{ return _numbers[(int)SelectionNumber._6]; }
            set{ _numbers[(int)SelectionNumber._6] = value; }
        }
        
        [DisplayInputField("Seven")]
        public bool Seven
        {
            get{ return _numbers[(int)SelectionNumber._7]; }
            set{ _numbers[(int)SelectionNumber._7] = value; }
        }

        [DisplayInputField("Eight")]
        public bool Eight
        {
            get{ return _numbers[(int)SelectionNumber._8]; }
            set{ _numbers[(int)SelectionNumber._8] = value; }
        }

        // End user specified variables

        private bool[] _numbers = new bool[(int)SelectionNumber.MAX];
        /// <summary>
        /// MAX marks "no number drawn yet"; GetSelectionNumbers never lists it, so excluding it on
        /// the first draw removes nothing.
        /// </summary>
        private SelectionNumber _number = SelectionNumber.MAX;
     
        private List<SelectionNumber> GetSelectionNumbers()
        {
            List<SelectionNumber> numbers = new List<SelectionNumber>();
            // Covers every SelectionNumber from _1 up to but not including MAX, keeping enum order
            // in the result.
            for (SelectionNumber number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                if (_numbers[(int)number])
                    numbers.Add(number);
            }
            return numbers;
        }

        private SelectionNumber GetRandomValue()
        {
            List<SelectionNumber> validNumbers = GetSelectionNumbers();
            // With One and Two enabled and Two drawn last, the list becomes {One} and One is
            // certain. With only Two enabled the guard skips removal, so Two can repeat instead of
            // leaving nothing to draw.
            if (ExcludePrevious && validNumbers.Count > 1)
                validNumbers.Remove(_number);
            // Randomizer comes from the base class and is handed to GetRandomElement to choose
            // from the filtered list.
            return validNumbers.GetRandomElement(Randomizer);
        }
        
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    _number = GetRandomValue();
                break;
            
                case GenerationPhase.Trial:
                    // Only Trial frequency redraws per trial; any other setting keeps the
                    // Task-phase number.
                    if (phase == GenerationFrequency)
                        _number = GetRandomValue();
                break;
                
                // Instance and Interval phases keep the number unchanged.
                case GenerationPhase.Instance:
                    
                break;
                
                case GenerationPhase.Interval:
                    
                break;

                default:
                    // Logged and otherwise ignored, so _number keeps its last value.
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                break;
            }
            
        }

        List<SelectionNumber> INumberSelection.GetSelectionNumbers()
        {
            return GetSelectionNumbers();
        }

        /// <summary>
        /// Reports the last draw without drawing, so callers within one trial all see the same
        /// number.
        /// </summary>
        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            return _number;
        }
    }
}
