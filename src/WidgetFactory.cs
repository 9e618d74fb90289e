using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the battery editor's widgets. Controls are named for their label without spaces or punctuation,
/// so that they can be found by name.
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

    private static readonly Color[] themeColors =
    {
        new Color32(30, 30, 30, 255),
        new Color32(40, 90, 160, 255),
        new Color32(40, 140, 70, 255),
        new Color32(170, 60, 40, 255)
    };

    public static string ToName(string label) => new string(label.Where(char.IsLetterOrDigit).ToArray());

    /// <summary>A widget's root, parked in the pool until an editor puts it in its frame.</summary>
    public static GameObject CreateWidget(string name)
    {
        GameObject widget = new GameObject(name);
        widget.transform.SetParent(WidgetPool.pool, false);
        return widget;
    }

    public static T AddChild<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }

    public static Text AddText(GameObject parent, string name, string text)
    {
        Text label = AddChild<Text>(parent, name);
        label.text = text;
        return label;
    }

    public static Button AddButton(GameObject parent, string text, ButtonFormattingOptions options = 0)
    {
        Image image = AddChild<Image>(parent, ToName(text));
        image.color = themeColors[(int)options & 3];
        AddText(image.gameObject, "Label", text);
        return image.gameObject.AddComponent<Button>();
    }

    /// <summary>A widget that is a labelled control: the control sits on the root, named for the label.</summary>
    public static T CreateControl<T>(string label) where T : Component
    {
        GameObject widget = CreateWidget(ToName(label));
        AddText(widget, "Label", label);
        return widget.AddComponent<T>();
    }
}
