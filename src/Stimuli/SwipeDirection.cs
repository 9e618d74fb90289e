/*
 * Supplies the target swipe direction for a task, either a fixed direction picked from a dropdown
 * or a random one. RandomSwipeDirection draws up/down or left/right depending on Orientation. It
 * caches that draw at task or trial start, or draws again on every read when its frequency is
 * Interval. The static choice methods build dropdown entries that pair each enum's int value with
 * its display name.
 */
using System.Collections.Generic;
using BGC.Scripting;
using BGC.UI;
using UnityEngine;

namespace Stimuli
{
    [PropertyChoiceTitle("Fixed")]
    [EnumDropdownDisplay("TargetDirection", "Target Direction", (int)SwipeTargetDirection.Right, "TargetDirectionChoices")]
    public class FixedSwipeDirection : StimulusPropertyGroup, ISwipeTargetDirection
    {
        [DisplayInputField("TargetDirection")]
        public SwipeTargetDirection SwipeDirection { get; set; }

        /// <summary>
        /// Builds the dropdown entries named in the attribute above, in the order Right, Left, Up,
        /// Down.
        /// </summary>
        public static List<ValueNamePair> TargetDirectionChoices()
        {
            var output = new List<ValueNamePair>();
            output.Add(new ValueNamePair((int)SwipeTargetDirection.Right, SwipeTargetDirection.Right.ToDisplayName()));
            output.Add(new ValueNamePair((int)SwipeTargetDirection.Left, SwipeTargetDirection.Left.ToDisplayName()));
            output.Add(new ValueNamePair((int)SwipeTargetDirection.Up, SwipeTargetDirection.Up.ToDisplayName()));
            output.Add(new ValueNamePair((int)SwipeTargetDirection.Down, SwipeTargetDirection.Down.ToDisplayName()));
            return output;
        }

        #region ISwipeTargetDirection implementation

        SwipeTargetDirection ISwipeTargetDirection.GetTargetSwipeDirection()
        {
            return SwipeDirection;
        }

        #endregion
    }

    [PropertyChoiceTitle("Random")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Task, "GenFreqBlock123")]
    [EnumDropdownDisplay("Orientation", "Orientation", (int)SwipeOrientation.UpDown, "OrientationChoices")]
    public class RandomSwipeDirection : RandomizingStimulusPropertyGroup, ISwipeTargetDirection
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// Direction cached by InitiatePhase, used when the frequency is Task or Trial.
        /// </summary>
        private SwipeTargetDirection _direction;

        [DisplayInputField("Orientation")]
        public SwipeOrientation Orientation { get; set; }

        private SwipeTargetDirection Direction
        {
            get 
            { 
				// Interval draws a new direction on every read, while Trial and Task return the
				// cached one. Instance is not handled here; it is logged and falls back to the
				// cached value.
				switch (GenerationFrequency) 
                {
                    case GenerationPhase.Interval: return GetRandomValue();
					case GenerationPhase.Trial: case GenerationPhase.Task: return _direction;
					case GenerationPhase.Instance: default: 
                        Debug.LogError($"Unexpected GenerationPhase value: {GenerationFrequency}");
                        return _direction;
                }
            }
        }

        private SwipeTargetDirection GetRandomValue() 
        {
            switch (Orientation) 
            {
                case SwipeOrientation.UpDown:
                    // Each of the two directions of the chosen orientation is equally likely.
                    return Randomizer.NextDouble() < 0.5 ? SwipeTargetDirection.Up : SwipeTargetDirection.Down;
                case SwipeOrientation.LeftRight:
                    return Randomizer.NextDouble() < 0.5 ? SwipeTargetDirection.Left : SwipeTargetDirection.Right;
            }
            // Reached only for an orientation not handled above; the error is logged and Left is
            // returned.
            Debug.LogError($"Unexpected SwipeOrientation: {Orientation}");
            return SwipeTargetDirection.Left;
        }

        /// <summary>
        /// A Task start always redraws; a Trial start redraws only when the frequency is Trial.
        /// Example with frequency Task: one draw happens at task start and every trial reuses it.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Trial:
                    if (phase != GenerationFrequency)
                        break;
                    _direction = GetRandomValue();
                    break;
                case GenerationPhase.Task:
                    _direction = GetRandomValue();
                    break;
                case GenerationPhase.Instance:
                // Nothing is cached for Interval, because the getter draws on each read.
                case GenerationPhase.Interval:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        /// <summary>
        /// Entries for the orientation dropdown, with LeftRight listed first.
        /// </summary>
        public static List<ValueNamePair> OrientationChoices()
        {
            var output = new List<ValueNamePair>();
            output.Add(new ValueNamePair((int)SwipeOrientation.LeftRight, SwipeOrientation.LeftRight.ToDisplayName()));
            output.Add(new ValueNamePair((int)SwipeOrientation.UpDown, SwipeOrientation.UpDown.ToDisplayName()));
            return output;
        }

        #region ISwipeTargetDirection implementation

        SwipeTargetDirection ISwipeTargetDirection.GetTargetSwipeDirection()
        {
            return Direction;
        }

        #endregion
    }
}
