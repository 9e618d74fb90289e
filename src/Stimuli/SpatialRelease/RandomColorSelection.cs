/*
 * Draws a selection color at random from all colors in the enum and serves it through
 * IColorSelection. Each Task phase draws a new _color, and each Trial phase does so only when
 * GenerationFrequency is Trial. GetSelectionColor just returns the stored value, and
 * ExcludePrevious drops the last color from the pool before each draw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Color", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomColorSelection : RandomizingStimulusPropertyGroup, IColorSelection
    {
        // User specified variables

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        // End user specified variables

        private SelectionColor _color = SelectionColor.MAX;
     
        private List<SelectionColor> GetSelectionColors()
        {
            List<SelectionColor> colors = new List<SelectionColor>();
            for (SelectionColor color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            {
                // No per-color switches: every color from Blue up to but not including MAX is
                // offered.
                colors.Add(color);
            }
            return colors;
        }

        private SelectionColor GetRandomValue()
        {
            List<SelectionColor> validColors = GetSelectionColors();
            // Before any draw _color is MAX, not in the list, so the first removal drops nothing;
            // later ones exclude the last color so it cannot come twice in a row.
            if (ExcludePrevious)
                validColors.Remove(_color);
            return validColors.GetRandomElement(Randomizer);
        }
        
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    _color = GetRandomValue();
                    break;
            
                case GenerationPhase.Trial:
                    // Outside Trial frequency the Task-phase color is kept for every trial.
                    if (phase == GenerationFrequency)
                        _color = GetRandomValue();
                    break;
                
                // Instance and Interval phases do not touch the color.
                case GenerationPhase.Instance:
                    
                    break;
                
                case GenerationPhase.Interval:
                    
                    break;

                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
            
        }

        List<SelectionColor> IColorSelection.GetSelectionColors()
        {
            return GetSelectionColors();
        }

        /// <summary>
        /// No draw happens here; it returns whatever the last phase stored.
        /// </summary>
        SelectionColor IColorSelection.GetSelectionColor()
        {
            return _color;
        }
    }
}
