/*
 * Selects a color at random from the enabled colors, without excluding the last one, and supports
 * Task, Trial, Interval and Instance frequencies. The Blue, Red, White and Green properties are
 * views onto _colors. InitiatePhase stores Task and Trial draws in _color and Interval draws in
 * _threadLocalColor. GetSelectionColor reads one of those, or draws a new color per call for
 * Instance frequency.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Color", "CustomRandomSimpleColor")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [BoolDisplay("Blue", "Blue", true)]
    [BoolDisplay("Red", "Red", true)]
    [BoolDisplay("White", "White", true)]
    [BoolDisplay("Green", "Green", true)]
    public class CustomRandomSimpleColorSelection : RandomizingStimulusPropertyGroup, IColorSelection
    {
        // User specified variables

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// The color flags have no fields of their own; each maps to one slot of _colors.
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
        /// One Interval color per thread; reading on a thread that has not drawn yields MAX from
        /// the factory.
        /// </summary>
        private ThreadLocal<SelectionColor> _threadLocalColor = 
            new ThreadLocal<SelectionColor>(() => SelectionColor.MAX);
        /// <summary>
        /// MAX until the first Task phase draws, which is what Task or Trial frequency returns
        /// before then.
        /// </summary>
        private SelectionColor _color = SelectionColor.MAX;

        private List<SelectionColor> GetSelectionColors()
        {
            List<SelectionColor> colors = new List<SelectionColor>();
            for (SelectionColor color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            {
                if (_colors[(int)color])
                    colors.Add(color);
            }
            return colors;
        }

        private SelectionColor GetRandomValue()
        {
            // No previous-value exclusion, so consecutive draws may repeat.
            return GetSelectionColors().GetRandomElement(Randomizer);
        }
        
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    // Task draws into _color even when another frequency is chosen, so the default
                    // branch of GetSelectionColor has a drawn value to return.
                    _color = GetRandomValue();
                    break;
                
                case GenerationPhase.Interval:
                    // Only the thread running this phase gets the new Interval color in its slot.
                    if (phase == GenerationFrequency)
                        _threadLocalColor.Value = GetRandomValue();
                    break;
                
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                        _color = GetRandomValue();
                    break;
                
                // Instance draws happen in GetSelectionColor, not here.
                case GenerationPhase.Instance:
                    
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

        SelectionColor IColorSelection.GetSelectionColor()
        {
            // Chooses the source by frequency: a new draw for Instance, this thread's Interval
            // color, or the stored Task/Trial color.
            switch (GenerationFrequency)
            {
                case GenerationPhase.Instance:
                    // A new draw on every call, so repeated calls may give different colors.
                    return GetRandomValue();
                
                case GenerationPhase.Interval:
                    return _threadLocalColor.Value;
                
                case GenerationPhase.Trial:
                case GenerationPhase.Task:
                    return _color;

                default:
                    // Logs the unexpected frequency and returns the Task/Trial color.
                    Debug.LogError(string.Format("Unexpected GenerationFrequency value: {0}", GenerationFrequency));
                    return _color;
            }
        }
    }
}
