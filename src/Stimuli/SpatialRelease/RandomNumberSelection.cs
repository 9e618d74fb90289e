/*
 * Draws a number at random from all SelectionNumber values and serves it through INumberSelection.
 * InitiatePhase fills _number at each Task phase and refreshes it at Trial phases only when
 * GenerationFrequency is Trial. GetSelectionNumber returns that value, and ExcludePrevious removes
 * the previous number from the pool before each draw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Number", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomNumberSelection : RandomizingStimulusPropertyGroup, INumberSelection
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }


        /// <summary>
        /// MAX means "not drawn yet"; GetSelectionNumber returns it until a Task phase has run.
        /// </summary>
        private SelectionNumber _number = SelectionNumber.MAX;
     
        private List<SelectionNumber> GetSelectionNumbers()
        {
            List<SelectionNumber> numbers = new List<SelectionNumber>();
            for (SelectionNumber number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                // Every number from _1 up to but not including MAX is a candidate, with no user
                // filter.
                numbers.Add(number);
            }
            return numbers;
        }

        private SelectionNumber GetRandomValue()
        {
            List<SelectionNumber> validNumbers = GetSelectionNumbers();
            // The first draw removes nothing, since MAX is never in the list; later draws drop the
            // previous number, so a Two is followed by some other number.
            if (ExcludePrevious)
                validNumbers.Remove(_number);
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
                    // Only Trial frequency redraws per trial; otherwise the Task-phase number
                    // holds.
                    if (phase == GenerationFrequency)
                        _number = GetRandomValue();
                break;
                
                // Instance and Interval phases leave the number unchanged.
                case GenerationPhase.Instance:
                    
                break;
                
                case GenerationPhase.Interval:
                    
                break;

                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                break;
            }
            
        }

        List<SelectionNumber> INumberSelection.GetSelectionNumbers()
        {
            return GetSelectionNumbers();
        }

        /// <summary>
        /// Returns the stored number without drawing, so callers in one trial all get the same one.
        /// </summary>
        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            return _number;
        }
    }
}
