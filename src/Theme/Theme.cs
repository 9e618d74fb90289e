/*
 * Defines a fixed colour palette for tab buttons and swipe tasks. Tabs maps each button state to a
 * button colour and a text colour through two parallel switches, which must be extended together
 * when a state is added.
 */
namespace Theme
{
    using UnityEngine;

    public static class Tabs
    {
        /// <summary>
        /// MAX is not a real state. Passing it reaches the default branches, which log an error.
        /// </summary>
        public enum TabButtonState { Selected, Enabled, Disabled, Hidden, Flashing, MAX }

        public static readonly Color SelectedButtonColor = Color.black;
        public static readonly Color SelectedTextColor = new Color32(231, 231, 231, 255);

        public static readonly Color EnabledButtonColor = new Color32(30, 30, 30, 255);
        public static readonly Color EnabledTextColor = new Color32(231, 231, 231, 255);

        /// <summary>
        /// A Color32 alpha of 100 out of 255 makes disabled buttons about 39% opaque. Color32
        /// components are scaled to the 0 to 1 range when stored as Color.
        /// </summary>
        public static readonly Color DisabledButtonColor = new Color32(171, 171, 171, 100);
        public static readonly Color DisabledTextColor = new Color32(142, 142, 142, 255);

        public static readonly Color HighlightButtonColor = Color.white;
        public static readonly Color HighlightTextColor = Color.black;

        /// <summary>
        /// Unknown states fall back to the enabled button colour after logging an error.
        /// </summary>
        public static Color GetButtonColor(TabButtonState state)
        {
            switch (state)
            {
                case TabButtonState.Selected: return SelectedButtonColor;
                case TabButtonState.Enabled: return EnabledButtonColor;
                case TabButtonState.Disabled: return DisabledButtonColor;
                // Hidden tabs share the disabled colours rather than having their own.
                case TabButtonState.Hidden: return DisabledButtonColor;
                case TabButtonState.Flashing: return HighlightButtonColor;

                default:
                    Debug.LogError($"Unexpected TabButtonState: {state}");
                    return EnabledButtonColor;
            }
        }

        public static Color GetButtonTextColor(TabButtonState state)
        {
            switch (state)
            {
                case TabButtonState.Selected: return SelectedTextColor;
                case TabButtonState.Enabled: return EnabledTextColor;
                case TabButtonState.Disabled: return DisabledTextColor;
                case TabButtonState.Hidden: return DisabledTextColor;
                case TabButtonState.Flashing: return HighlightTextColor;

                default:
                    Debug.LogError($"Unexpected TabButtonState: {state}");
                    return EnabledTextColor;
            }
        }
    }

    public static class SwipeTasks
    {
        /// <summary>
        /// Light grey with full alpha, since this Color constructor sets alpha to 1.
        /// </summary>
        public static readonly Color Shading = new Color(0.9f, 0.9f, 0.9f);
        public static readonly Color TargetColor = Color.green;
        public static readonly Color NonTargetColor = Color.blue;
        public static readonly Color StandardColor = Color.white;
    }
}
