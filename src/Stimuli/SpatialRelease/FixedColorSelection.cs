/*
 * Returns a single user-chosen color as both the current selection and the only candidate, and its
 * static GetColors fills the dropdown that EnumDropdownDisplay names.
 */
using System.Collections.Generic;
namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Color")]
    [EnumDropdownDisplay("SelectionColor", "Color", 0, "GetColors")]
    public class FixedColorSelection : StimulusPropertyGroup, IColorSelection
    {
        [DisplayInputField("SelectionColor")]
        public SelectionColor SelectionColor { get; set; }

        SelectionColor IColorSelection.GetSelectionColor()
        {
            return SelectionColor;
        }

        List<SelectionColor> IColorSelection.GetSelectionColors()
        {
            // A one-element list, so any code reading the pool sees only the fixed color.
            return new List<SelectionColor>() { SelectionColor };
        }
        
        public static List<ValueNamePair> GetColors()
        {
            List<ValueNamePair> values = new List<ValueNamePair>();
            for (SelectionColor color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            {
                // Each dropdown entry carries the enum's integer value and its ToCleanString
                // label; the loop stops before MAX, so MAX is never offered.
                values.Add(new ValueNamePair((int)color, color.ToCleanString()));
            }
            return values;
        }
    }
}
