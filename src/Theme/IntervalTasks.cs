/*
 * Colours of the interval-task response buttons. The flashing states report the colour they
 * flash towards; the button lerps it against the colour of its resting state.
 */
namespace Theme
{
    using UnityEngine;

    public static class IntervalTasks
    {
        public enum IntervalButtonState { Disabled, NonCued, Reading, Correct, Incorrect, FlashingCorrect, FlashingIncorrect }

        public static readonly Color DisabledColor = new Color32(171, 171, 171, 255);
        public static readonly Color NonCuedColor = Color.white;
        public static readonly Color ReadingColor = new Color(1f, 0.92f, 0.016f);
        public static readonly Color CorrectColor = Color.green;
        public static readonly Color IncorrectColor = Color.red;

        /// <summary>
        /// Unknown states fall back to the disabled colour after logging an error.
        /// </summary>
        public static Color GetStateColor(IntervalButtonState state)
        {
            switch (state)
            {
                case IntervalButtonState.Disabled: return DisabledColor;
                case IntervalButtonState.NonCued: return NonCuedColor;
                case IntervalButtonState.Reading: return ReadingColor;
                case IntervalButtonState.Correct:
                case IntervalButtonState.FlashingCorrect: return CorrectColor;
                case IntervalButtonState.Incorrect:
                case IntervalButtonState.FlashingIncorrect: return IncorrectColor;

                default:
                    Debug.LogError($"Unexpected IntervalButtonState: {state}");
                    return DisabledColor;
            }
        }
    }
}
