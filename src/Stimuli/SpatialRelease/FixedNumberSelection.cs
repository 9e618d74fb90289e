/*
 * Exposes one user-picked number as both the current number and a one-item pool; the static
 * GetNumbers builds the dropdown entries referred to by name in EnumDropdownDisplay.
 */
using System.Collections.Generic;
namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Number")]
    [EnumDropdownDisplay("SelectionNumber", "Number", 0, "GetNumbers")]
    public class FixedNumberSelection : StimulusPropertyGroup, INumberSelection
    {
        [DisplayInputField("SelectionNumber")]
        public SelectionNumber SelectionNumber { get; set; }

        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            return SelectionNumber;
        }

        List<SelectionNumber> INumberSelection.GetSelectionNumbers()
        {
            // The pool is only the fixed number, so a caller choosing from it always gets the same
            // value.
            return new List<SelectionNumber>() { SelectionNumber };
        }
        
        public static List<ValueNamePair> GetNumbers()
        {
            List<ValueNamePair> values = new List<ValueNamePair>();
            for (SelectionNumber number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                // Pairs each SelectionNumber's integer value with its ToCleanString label, from _1
                // up to but not including MAX.
                values.Add(new ValueNamePair((int)number, number.ToCleanString()));
            }
            return values;
        }
    }
}
