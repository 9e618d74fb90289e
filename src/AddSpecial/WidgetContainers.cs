/*
 * Editor widget containers of the battery editor's add/edit panel. Each holds the value it edits
 * as plain state and lazily builds one cached widget for it, which GetSettingWidget returns on
 * every call so that callers can re-parent and reorder it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace AddSpecial
{
    public abstract class WidgetContainer
    {
        public GameObject GetSettingWidget()
        {
            throw new NotImplementedException("waits for: battery editor");
        }

        /// <summary>
        /// Buttons exist from construction on, so callers can add listeners before any widget is built.
        /// </summary>
        protected static Button CreateButton(string buttonText)
        {
            return new GameObject(buttonText).AddComponent<Button>();
        }
    }

    public class StringWidgetContainer : WidgetContainer
    {
        private readonly string label;
        public string Text { get; set; }

        public StringWidgetContainer(string label, string text)
        {
            this.label = label;
            Text = text;
        }
    }

    public class IntWidgetContainer : WidgetContainer
    {
        private readonly string label;
        public int Value { get; set; }

        public IntWidgetContainer(string label, int value)
        {
            this.label = label;
            Value = value;
        }
    }

    /// <summary>
    /// A label beside a toggle.
    /// </summary>
    public class LTWidgetContainer : WidgetContainer
    {
        private readonly string label;
        public bool Toggled { get; set; }

        public LTWidgetContainer(string label, bool toggled)
        {
            this.label = label;
            Toggled = toggled;
        }
    }

    public class DropdownContainer : WidgetContainer
    {
        private readonly string label;
        private readonly Action<int> onChange;
        private List<string> options;

        public int CurrentIndex { get; private set; }
        public string CurrentText => options[CurrentIndex];

        public DropdownContainer(string label, IEnumerable<string> options, Action<int> onChange = null, string initialSelection = "")
        {
            this.label = label;
            this.onChange = onChange;
            this.options = options.ToList();
            SetSelection(initialSelection, false);
        }

        /// <summary>
        /// Replaces the options and selects the first.
        /// </summary>
        public void UpdateSelections(IEnumerable<string> options)
        {
            this.options = options.ToList();
            CurrentIndex = 0;
        }

        /// <summary>
        /// Selects the option with this text, or the first option when there is none.
        /// </summary>
        public void SetSelection(string text, bool notify)
        {
            CurrentIndex = Math.Max(options.IndexOf(text), 0);
            if (notify)
            {
                onChange?.Invoke(CurrentIndex);
            }
        }
    }

    public class ScriptInputWidgetContainer : WidgetContainer
    {
        private readonly float height;
        public string Text { get; set; }

        public ScriptInputWidgetContainer(string script, float height)
        {
            Text = script;
            this.height = height;
        }
    }

    public class SpacerWidgetContainer : WidgetContainer
    {
    }

    public class HeaderWidgetContainer : WidgetContainer
    {
        private readonly string header;

        public HeaderWidgetContainer(string header)
        {
            this.header = header;
        }
    }

    public class HeaderButtonWidgetContainer : WidgetContainer
    {
        private readonly string header;
        private readonly Button button;

        public HeaderButtonWidgetContainer(string header, string buttonText)
        {
            this.header = header;
            button = CreateButton(buttonText);
        }

        public Button GetButton() => button;
    }

    public class HeaderButtonButtonWidgetContainer : WidgetContainer
    {
        private readonly string header;
        private readonly Button button1;
        private readonly Button button2;
        private readonly WidgetFactory.ButtonFormattingOptions format1;
        private readonly WidgetFactory.ButtonFormattingOptions format2;

        public HeaderButtonButtonWidgetContainer(
            string header,
            string button1Text,
            string button2Text,
            WidgetFactory.ButtonFormattingOptions format1 = 0,
            WidgetFactory.ButtonFormattingOptions format2 = 0)
        {
            this.header = header;
            button1 = CreateButton(button1Text);
            button2 = CreateButton(button2Text);
            this.format1 = format1;
            this.format2 = format2;
        }

        public Button GetButton1() => button1;
        public Button GetButton2() => button2;
    }

    /// <summary>
    /// Label, variable key and a (delete) button; KeyType is the type of the key's value.
    /// </summary>
    public class LKBWidgetContainer : WidgetContainer
    {
        private readonly Button button;

        public string Label { get; set; }
        public string Key { get; set; }
        public Type KeyType { get; set; }

        public LKBWidgetContainer(string label, string key, string buttonText, Type keyType = null)
        {
            Label = label;
            Key = key;
            KeyType = keyType ?? typeof(string);
            button = CreateButton(buttonText);
        }

        public Button GetButton() => button;

        public void Obliterate()
        {
            throw new NotImplementedException("waits for: battery editor");
        }
    }

    /// <summary>
    /// Three labels in a row, used as column headers.
    /// </summary>
    public class LLLWidgetContainer : WidgetContainer
    {
        private readonly string label1;
        private readonly string label2;
        private readonly string label3;

        public LLLWidgetContainer(string label1, string label2, string label3)
        {
            this.label1 = label1;
            this.label2 = label2;
            this.label3 = label3;
        }
    }

    public class InputWidgetHeaderContainer : WidgetContainer
    {
        private readonly string label;
        private readonly Button button;

        public InputWidgetHeaderContainer(string label, string buttonText)
        {
            this.label = label;
            button = CreateButton(buttonText);
        }

        public Button GetButton() => button;

        public void Obliterate()
        {
            throw new NotImplementedException("waits for: battery editor");
        }
    }

    /// <summary>
    /// A multi-line text field.
    /// </summary>
    public class InputWidgetContainer : WidgetContainer
    {
        private readonly float height;
        public string Text { get; set; }

        public InputWidgetContainer(string text, float height)
        {
            Text = text;
            this.height = height;
        }

        public void Obliterate()
        {
            throw new NotImplementedException("waits for: battery editor");
        }
    }

    public class KeyWidgetContainer : WidgetContainer
    {
        private readonly string label;
        public string Key { get; set; }

        public KeyWidgetContainer(string label, string key)
        {
            this.label = label;
            Key = key;
        }
    }
}
