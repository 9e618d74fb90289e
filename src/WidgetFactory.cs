using System;

/// <summary>
/// Builds the battery editor's widgets.
/// </summary>
public static class WidgetFactory
{
    /// <summary>
    /// The two theme bits pick a button's colour theme.
    /// </summary>
    [Flags]
    public enum ButtonFormattingOptions
    {
        _ThemeType_Bit_0 = 1 << 0,
        _ThemeType_Bit_1 = 1 << 1
    }
}
