/*
 * Chooses one selection color at random from the colors the user has enabled and exposes it
 * through IColorSelection. The Blue, Red, White and Green properties each map to one slot of
 * _colors, which is the only store of the enabled set. InitiatePhase redraws _color on each Task
 * phase, and on each Trial phase only when GenerationFrequency is Trial. GetSelectionColor hands
 * back the stored value, and ExcludePrevious stops back-to-back repeats whenever a second color is
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Custom Random Color", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("Blue", "Blue", true)]
    [BoolDisplay("Red", "Red", true)]
    [BoolDisplay("White", "White", true)]
    [BoolDisplay("Green", "Green", true)]
    public class CustomRandomColorSelection : RandomizingStimulusPropertyGroup, IColorSelection
    {
        // User specified variables

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        /// <summary>
        /// Color flags are backed by _colors; setting one changes what GetSelectionColors lists
        /// next.
        /// </summary>
        [DisplayInputField("Blue")] 
        public bool Blue
        {
            get { return _colors[(int)SelectionColor.Blue]; }
            set { _colors[(int)SelectionColor.Blue] = value; }
        }

        [DisplayInputField("Red")] 
        public bool Red
        {
            get { return _colors[(int)SelectionColor.Red]; }
            set { _colors[(int)SelectionColor.Red] = value; }
        }
        
        [DisplayInputField("White")] 
        public bool White
        {
            get { return _colors[(int)SelectionColor.White]; }
            set { _colors[(int)SelectionColor.White] = value; }
        }
        
        [DisplayInputField("Green")] 
        public bool Green
        {
            get { return _colors[(int)SelectionColor.Green]; }
            set { _colors[(int)SelectionColor.Green] = value; }
        }

        // End user specified variables

        private bool[] _colors = new bool[(int)SelectionColor.MAX];
        /// <summary>
        /// MAX is outside the list GetSelectionColors builds, so it serves as "nothing drawn yet"
        /// and the first exclusion removes nothing.
        /// </summary>
        private SelectionColor _color = SelectionColor.MAX;
        
        private List<SelectionColor> GetSelectionColors()
        {
            List<SelectionColor> colors = new List<SelectionColor>();
            // Loop stops before MAX, so MAX itself is never offered as a color.
            for (SelectionColor color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            {
                if (_colors[(int)color])
                    colors.Add(color);
            }
            return colors;
        }

        private SelectionColor GetRandomValue()
        {
            List<SelectionColor> validColors = GetSelectionColors();
            // Exclusion needs at least two enabled colors: with Red alone enabled and Red last,
            // Red is drawn again; with Blue and Red enabled and Red last, Blue is drawn.
            if (ExcludePrevious && validColors.Count > 1)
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
                    // Outside Trial frequency the color chosen at the Task phase is kept across
                    // trials.
                    if (phase == GenerationFrequency)
                        _color = GetRandomValue();
                break;
                
                // Instance and Interval phases do not change the color.
                case GenerationPhase.Instance:
                    
                break;
                
                case GenerationPhase.Interval:
                    
                break;

                default:
                    // Unrecognized phases are only logged.
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                break;
            }
            
        }

        List<SelectionColor> IColorSelection.GetSelectionColors()
        {
            return GetSelectionColors();
        }

        /// <summary>
        /// Reads the stored color; no new draw happens here.
        /// </summary>
        SelectionColor IColorSelection.GetSelectionColor()
        {
            return _color;
        }
    }
}
