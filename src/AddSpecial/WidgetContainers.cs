/*
 * Editor widget containers of the battery editor's add/edit panel. Each builds its one widget when it is made
 * (parked in WidgetPool until an editor puts it in its frame) and keeps its value in the widget's control.
 * A labelled control is named for its label (e.g. "StageName"); rows that editors add many times are numbered
 * ("Row7", holding "Label", "Key" and its button), and show that name.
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
        private static int serial;

        protected GameObject widget;

        public GameObject GetSettingWidget() => widget;

        public void Obliterate()
        {
            widget.transform.SetParent(WidgetPool.pool, false);
            UnityEngine.Object.Destroy(widget);
        }

        protected static string Numbered(string name) => name + ++serial;
    }

    public abstract class FieldWidgetContainer : WidgetContainer
    {
        protected readonly InputField input;

        protected FieldWidgetContainer(string label, string text)
        {
            input = WidgetFactory.CreateControl<InputField>(label);
            input.text = text;
            widget = input.gameObject;
        }
    }

    public class StringWidgetContainer : FieldWidgetContainer
    {
        public string Text
        {
            get => input.text;
            set => input.text = value;
        }

        public StringWidgetContainer(string label, string text) : base(label, text)
        {
        }
    }

    /// <summary>Text that is no number reads as 0, and is shown so when the edit ends.</summary>
    public class IntWidgetContainer : FieldWidgetContainer
    {
        public int Value
        {
            get => int.TryParse(input.text, out int value) ? value : 0;
            set => input.text = value.ToString();
        }

        public IntWidgetContainer(string label, int value) : base(label, value.ToString())
        {
            input.onEndEdit.AddListener(_ => Value = Value);
        }
    }

    /// <summary>
    /// A label beside a toggle.
    /// </summary>
    public class LTWidgetContainer : WidgetContainer
    {
        private readonly Toggle toggle;

        public bool Toggled
        {
            get => toggle.isOn;
            set => toggle.isOn = value;
        }

        public LTWidgetContainer(string label, bool toggled)
        {
            toggle = WidgetFactory.CreateControl<Toggle>(label);
            toggle.isOn = toggled;
            widget = toggle.gameObject;
        }
    }

    public class DropdownContainer : WidgetContainer
    {
        private readonly Dropdown dropdown;

        public int CurrentIndex => dropdown.value;
        public string CurrentText => dropdown.options[dropdown.value].text;

        public DropdownContainer(string label, IEnumerable<string> options, Action<int> onChange = null, string initialSelection = "")
        {
            dropdown = WidgetFactory.CreateControl<Dropdown>(label);
            widget = dropdown.gameObject;
            UpdateSelections(options);
            SetSelection(initialSelection, false);
            if (onChange != null)
            {
                dropdown.onValueChanged.AddListener(x => onChange(x));
            }
        }

        /// <summary>
        /// Replaces the options and selects the first.
        /// </summary>
        public void UpdateSelections(IEnumerable<string> options)
        {
            dropdown.ClearOptions();
            dropdown.AddOptions(options.ToList());
        }

        /// <summary>
        /// Selects the option with this text, or the first option when there is none.
        /// </summary>
        public void SetSelection(string text, bool notify)
        {
            int index = Math.Max(dropdown.options.FindIndex(x => x.text == text), 0);
            if (notify)
            {
                dropdown.value = index;
            }
            else
            {
                dropdown.SetValueWithoutNotify(index);
            }
        }
    }

    public class ScriptInputWidgetContainer : StringWidgetContainer
    {
        public ScriptInputWidgetContainer(string script, float height) : base("Script", script)
        {
        }
    }

    public class SpacerWidgetContainer : WidgetContainer
    {
        public SpacerWidgetContainer()
        {
            widget = WidgetFactory.CreateWidget("Spacer");
        }
    }

    /// <summary>A header text on the widget's root, and the buttons beside it.</summary>
    public class HeaderWidgetContainer : WidgetContainer
    {
        public HeaderWidgetContainer(string header)
        {
            widget = WidgetFactory.CreateWidget(WidgetFactory.ToName(header));
            widget.AddComponent<Text>().text = header;
        }
    }

    public class HeaderButtonWidgetContainer : HeaderWidgetContainer
    {
        private readonly Button button;

        public HeaderButtonWidgetContainer(string header, string buttonText) : base(header)
        {
            button = WidgetFactory.AddButton(widget, buttonText);
        }

        public Button GetButton() => button;
    }

    public class HeaderButtonButtonWidgetContainer : HeaderWidgetContainer
    {
        private readonly Button button1;
        private readonly Button button2;

        public HeaderButtonButtonWidgetContainer(
            string header,
            string button1Text,
            string button2Text,
            WidgetFactory.ButtonFormattingOptions format1 = 0,
            WidgetFactory.ButtonFormattingOptions format2 = 0) : base(header)
        {
            button1 = WidgetFactory.AddButton(widget, button1Text, format1);
            button2 = WidgetFactory.AddButton(widget, button2Text, format2);
        }

        public Button GetButton1() => button1;
        public Button GetButton2() => button2;
    }

    /// <summary>
    /// Label, variable key and a (delete) button; KeyType is the type of the key's value.
    /// </summary>
    public class LKBWidgetContainer : WidgetContainer
    {
        private readonly Text header;
        private readonly InputField label;
        private readonly InputField key;
        private readonly Button button;
        private Type keyType;

        public string Label
        {
            get => label.text;
            set => label.text = value;
        }

        public string Key
        {
            get => key.text;
            set => key.text = value;
        }

        /// <summary>Shown beside the row's name, e.g. "Row7 (List<PlotPoint>)".</summary>
        public Type KeyType
        {
            get => keyType;
            set
            {
                keyType = value;
                header.text = $"{widget.name} ({TypeName(value)})";
            }
        }

        public LKBWidgetContainer(string label, string key, string buttonText, Type keyType = null)
        {
            widget = WidgetFactory.CreateWidget(Numbered("Row"));
            header = widget.AddComponent<Text>();
            this.label = WidgetFactory.AddChild<InputField>(widget, "Label");
            this.key = WidgetFactory.AddChild<InputField>(widget, "Key");
            Label = label;
            Key = key;
            KeyType = keyType ?? typeof(string);
            button = WidgetFactory.AddButton(widget, buttonText);
        }

        public Button GetButton() => button;

        private static string TypeName(Type type) => !type.IsGenericType ? type.Name :
            $"{type.Name.Split('`')[0]}<{string.Join(", ", type.GetGenericArguments().Select(TypeName))}>";
    }

    /// <summary>
    /// Three labels in a row, used as column headers.
    /// </summary>
    public class LLLWidgetContainer : WidgetContainer
    {
        public LLLWidgetContainer(string label1, string label2, string label3)
        {
            widget = WidgetFactory.CreateWidget("Columns");
            foreach (string label in new[] { label1, label2, label3 })
            {
                WidgetFactory.AddText(widget, "Column", label);
            }
        }
    }

    public class InputWidgetHeaderContainer : WidgetContainer
    {
        private readonly Button button;

        public InputWidgetHeaderContainer(string label, string buttonText)
        {
            widget = WidgetFactory.CreateWidget(Numbered(WidgetFactory.ToName(label)));
            widget.AddComponent<Text>().text = widget.name;
            button = WidgetFactory.AddButton(widget, buttonText);
        }

        public Button GetButton() => button;
    }

    /// <summary>
    /// A multi-line text field, numbered ("Text8").
    /// </summary>
    public class InputWidgetContainer : StringWidgetContainer
    {
        public InputWidgetContainer(string text, float height) : base(Numbered("Text"), text)
        {
        }
    }

    public class KeyWidgetContainer : FieldWidgetContainer
    {
        public string Key
        {
            get => input.text;
            set => input.text = value;
        }

        public KeyWidgetContainer(string label, string key) : base(label, key)
        {
        }
    }
}
