using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Stimuli
{
    /// <summary>
    /// Editor prefab part holding one property group: a title, a choice dropdown (on prefabs that have one) and an
    /// area of widgets cloned from the prefab's hidden templates. Objects are named for their label texts, spaces
    /// and signs left out.
    /// </summary>
    public class PropertyGroupContainer : MonoBehaviour
    {
        [SerializeField]
        private Text title = null;
        [SerializeField]
        private Dropdown choiceDropdown = null;
        [SerializeField]
        private Transform widgetArea = null;

        [Header("Templates")]
        [SerializeField]
        private Text labelTemplate = null;
        [SerializeField]
        private InputField inputFieldTemplate = null;
        [SerializeField]
        private Toggle toggleTemplate = null;
        [SerializeField]
        private Dropdown dropdownTemplate = null;
        [SerializeField]
        private Button buttonTemplate = null;

        public Transform WidgetArea => widgetArea;

        public static string ToObjectName(string label) => new string(label.Where(char.IsLetterOrDigit).ToArray());

        public void SetTitle(string text)
        {
            name = ToObjectName(text);
            title.text = text;
        }

        /// <summary>Shows the group's own dropdown, named like the group.</summary>
        public Dropdown ShowChoices(List<string> options, int value, UnityAction<int> onChanged)
        {
            choiceDropdown.gameObject.SetActive(true);
            choiceDropdown.name = name;
            return Fill(choiceDropdown, options, value, onChanged);
        }

        /// <summary>Removes every widget; they are hidden at once and destroyed at the end of the frame.</summary>
        public void Clear()
        {
            foreach (Transform child in widgetArea)
            {
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
        }

        public void Attach(Component widget) => widget.transform.SetParent(widgetArea, false);

        public void AddLabel(string text) => Add(labelTemplate, text).text = text;

        public InputField AddInputField(string label, string text, UnityAction<string> onEndEdit)
        {
            InputField field = Add(inputFieldTemplate, label);
            field.text = text;
            field.onEndEdit.AddListener(onEndEdit);
            return field;
        }

        public Toggle AddToggle(string label, bool isOn, UnityAction<bool> onChanged)
        {
            Toggle toggle = Add(toggleTemplate, label);
            toggle.isOn = isOn;
            toggle.onValueChanged.AddListener(onChanged);
            return toggle;
        }

        public Dropdown AddDropdown(string label, List<string> options, int value, UnityAction<int> onChanged) =>
            Fill(Add(dropdownTemplate, label), options, value, onChanged);

        public Button AddButton(string label, UnityAction onClick)
        {
            Button button = Add(buttonTemplate, label);
            button.name = label;
            button.GetComponentInChildren<Text>().text = label;
            button.onClick.AddListener(onClick);
            return button;
        }

        private T Add<T>(T template, string label) where T : Component
        {
            T widget = Instantiate(template, widgetArea);
            widget.name = ToObjectName(label);
            return widget;
        }

        private static Dropdown Fill(Dropdown dropdown, List<string> options, int value, UnityAction<int> onChanged)
        {
            dropdown.onValueChanged.RemoveAllListeners();
            dropdown.ClearOptions();
            dropdown.AddOptions(options);
            dropdown.SetValueWithoutNotify(value);
            dropdown.onValueChanged.AddListener(onChanged);
            return dropdown;
        }
    }

    /// <summary>Editor prefab part holding one item of a property list: its group and the button removing it.</summary>
    public class PropertyListItemContainer : MonoBehaviour
    {
        [SerializeField]
        private PropertyGroupContainer group = null;
        [SerializeField]
        private Button removeButton = null;

        public PropertyGroupContainer Group => group;

        public void SetRemoveAction(UnityAction onRemove)
        {
            removeButton.onClick.RemoveAllListeners();
            removeButton.onClick.AddListener(onRemove);
        }
    }
}
