/*
 * Builds the assessment editor's widgets by reflection over each group's layout. The public
 * Visualize methods place a titled container made by one of the four factories set in
 * InitializeStimulusView, which must run first. AddMembers then adds field, output-key and
 * selection widgets, and AddSelection recurses into the chosen child or the list items. Every
 * widget callback writes straight into the shown property groups, and a changed choice or list
 * rebuilds only its own container. VisualizeTask records the assessment that VisualizeAlgorithm
 * later checks against.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Stimuli.Algorithms;
using Stimuli.Transforms;
using UnityEngine;
using UnityEngine.UI;

namespace Stimuli
{
    /// <summary>
    /// Builds the editor widgets of property groups from their display attributes: per field a label and an input
    /// bound to the value (numbers kept in the declared range), per variable-bound field a toggle and the variable's
    /// name, and per [AppendSelection] a dropdown of its choices (lists: items with Remove, and Add).
    /// </summary>
    public static class StimulusView
    {
        /// <summary>
        /// Containers for top-level groups, for selections with a dropdown or a list, for a child
        /// with a single choice, and for list items.
        /// </summary>
        private static Func<PropertyGroupContainer> propertyGroupFactory;
        private static Func<PropertyGroupContainer> nestedPropertyGroupFactory;
        private static Func<PropertyGroupContainer> flatPropertyGroupFactory;
        private static Func<PropertyListItemContainer> propertyListItemFactory;

        /// <summary>The assessment the general tab shows; the algorithm tab offers the choice of its algorithm.</summary>
        private static AssessmentInfo shownAssessment;

        public static void InitializeStimulusView(
            Func<PropertyGroupContainer> propertyGroupFactory,
            Func<PropertyGroupContainer> nestedPropertyGroupFactory,
            Func<PropertyGroupContainer> flatPropertyGroupFactory,
            Func<PropertyListItemContainer> propertyListItemFactory)
        {
            StimulusView.propertyGroupFactory = propertyGroupFactory;
            StimulusView.nestedPropertyGroupFactory = nestedPropertyGroupFactory;
            StimulusView.flatPropertyGroupFactory = flatPropertyGroupFactory;
            StimulusView.propertyListItemFactory = propertyListItemFactory;
        }

        /// <summary>The general tab: name, task, testing features and the list of stimuli.</summary>
        public static void VisualizeTask(AssessmentInfo assessment, Transform container)
        {
            // Must come before VisualizeAlgorithm, which only shows an algorithm belonging to this
            // assessment.
            shownAssessment = assessment;
            PropertyGroupContainer group = NewGroup(propertyGroupFactory, container, "Assessment");
            group.AddLabel("Assessment Name");
            group.AddInputField("Assessment Name", assessment.Name, text => assessment.Name = text);
            AddMember(group.WidgetArea, assessment, nameof(AssessmentInfo.TaskConfiguration));
            AddMember(group.WidgetArea, assessment, nameof(AssessmentInfo.TestingFeatures));
            // false: stimulus items show only a title and Remove here; their settings are built by
            // VisualizeStimulus.
            AddMember(group.WidgetArea, assessment.StimulusCollection, nameof(StimulusCollection.Stimuli), false);
        }

        public static void VisualizeStimulus(StimulusCollection stimulusCollection, int index, Transform container)
        {
            StimulusBase stimulus = stimulusCollection.Stimuli[index];
            AddMembers(stimulus, NewGroup(propertyGroupFactory, container, stimulus.ItemTitle));
        }

        public static void VisualizeTransforms(StimulusCollection stimulusCollection, Transform container) =>
            AddMember(container, stimulusCollection.TransformCollection, nameof(TransformCollection.Transforms));

        public static void VisualizeAlgorithm(IAlgorithm algorithm, Transform container)
        {
            // Any algorithm other than the shown assessment's adds nothing, as does any call made
            // before an assessment has been shown.
            if (shownAssessment != null && shownAssessment.Algorithm == algorithm)
            {
                AddMember(container, shownAssessment, nameof(AssessmentInfo.Algorithm));
            }
        }

        private static PropertyGroupContainer NewGroup(Func<PropertyGroupContainer> factory, Transform area, string title)
        {
            PropertyGroupContainer group = factory();
            // Passing false as worldPositionStays keeps the prefab's local layout under the new
            // parent.
            group.transform.SetParent(area, false);
            group.SetTitle(title);
            return group;
        }

        private static void AddMember(Transform area, IPropertyGroup owner, string propertyName, bool withItemSettings = true)
        {
            // First throws when the owner's layout has no selection of that name.
            var member = PropertyTree.GetLayout(owner.GetType()).Selections.First(x => x.property.Name == propertyName);
            AddSelection(area, owner, member.property, member.selection.Choices, withItemSettings);
        }

        /// <summary>The fields of the group (base classes' first), then its selections.</summary>
        private static void AddMembers(IPropertyGroup group, PropertyGroupContainer container)
        {
            if (group == null)
            {
                return;
            }

            PropertyTree.Layout layout = PropertyTree.GetLayout(group.GetType());
            // Depth counts base types, so fields declared on base classes come first; OrderBy is
            // stable, which keeps layout order within a class.
            foreach ((PropertyInfo property, string key) in layout.InputFields.OrderBy(x => Depth(x.property.DeclaringType)))
            {
                // A matching key property, if any, makes the field bindable to a variable;
                // otherwise the tuple default gives null.
                AddField(container, group, property, key, layout.InputKeys.FirstOrDefault(x => x.key == key).property);
            }
            // Each output key gets a plain text input holding the name of the variable the group
            // writes.
            foreach ((PropertyInfo property, string key) in layout.OutputKeys)
            {
                string label = PropertyTree.FindDisplay(group, key).display?.FormalName ?? key;
                container.AddLabel(label);
                container.AddInputField(label, (string)property.GetValue(group), text => property.SetValue(group, text));
            }
            foreach ((PropertyInfo property, AppendSelectionAttribute selection) in layout.Selections)
            {
                AddSelection(container.WidgetArea, group, property, selection.Choices, true);
            }
        }

        /// <summary>
        /// A list, or a single child: with several choices (or none chosen) a dropdown whose change replaces the
        /// child by the chosen type's defaults; with one choice a flat group.
        /// </summary>
        private static void AddSelection(Transform area, IPropertyGroup owner, PropertyInfo property, Type[] choices, bool withItemSettings)
        {
            string title = property.GetCustomAttribute<PropertyGroupTitleAttribute>()?.Title ?? Spaced(property.Name);
            // Choice types without a title attribute show their choice key, spaced at case
            // changes.
            List<string> titles = choices.Select(x =>
                x.IsDefined(typeof(PropertyChoiceTitleAttribute), true) ? PropertyTree.GetChoiceTitle(x) : Spaced(PropertyTree.GetChoiceKey(x))).ToList();
            object value = property.GetValue(owner);

            // Lists get an Add button, one entry per item, and a dropdown that only chooses the
            // type Add creates.
            if (value is IList list)
            {
                PropertyGroupContainer listGroup = NewGroup(nestedPropertyGroupFactory, area, title);
                // No handler is needed, because Add reads typeDropdown.value when it is clicked.
                Dropdown typeDropdown = listGroup.ShowChoices(titles, 0, _ => { });
                FillList(listGroup, owner, list, choices, title, typeDropdown, withItemSettings);
                return;
            }

            // A single choice that is already filled needs no dropdown; an unfilled one still gets
            // a dropdown so that it can be created.
            bool single = choices.Length == 1 && value != null;
            PropertyGroupContainer group = NewGroup(single ? flatPropertyGroupFactory : nestedPropertyGroupFactory, area, title);
            if (!single)
            {
                // An empty selection gets a leading None entry: choices [A, B] with no value give
                // [None, A, B], selected at index -1 + 1 = 0. With a B value there is no None
                // entry, and the index is 1.
                int offset = value == null ? 1 : 0;
                titles.InsertRange(0, Enumerable.Repeat("None", offset));
                group.ShowChoices(titles, Array.IndexOf(choices, value?.GetType()) + offset, index =>
                {
                    // A change replaces the child with a fresh default of the chosen type,
                    // discarding its settings, and rebuilds only this group's widgets.
                    property.SetValue(owner, index < offset ? null : PropertyTree.CreateDefault(choices[index - offset], owner));
                    group.Clear();
                    AddMembers((IPropertyGroup)property.GetValue(owner), group);
                });
            }
            AddMembers((IPropertyGroup)value, group);
        }

        private static void FillList(PropertyGroupContainer group, IPropertyGroup owner, IList list, Type[] choices,
            string title, Dropdown typeDropdown, bool withItemSettings)
        {
            // Every add or remove clears and rebuilds the whole list.
            void Refill() => FillList(group, owner, list, choices, title, typeDropdown, withItemSettings);

            group.Clear();
            if (choices.Length > 0)
            {
                group.AddButton("Add " + title, () =>
                {
                    list.Add(PropertyTree.CreateDefault(choices[typeDropdown.value], owner));
                    Refill();
                });
            }

            // Items that are not property groups are skipped and get no entry.
            foreach (IPropertyGroup item in list.OfType<IPropertyGroup>().ToList())
            {
                PropertyListItemContainer entry = propertyListItemFactory();
                group.Attach(entry);
                entry.Group.SetTitle((item as StimulusPropertyGroup)?.ItemTitle ?? PropertyTree.GetChoiceTitle(item.GetType()));
                entry.SetRemoveAction(() =>
                {
                    // IList.Remove drops the first item equal to this one.
                    list.Remove(item);
                    Refill();
                });
                if (withItemSettings)
                {
                    AddMembers(item, entry.Group);
                }
            }
        }

        /// <summary>
        /// Label, input and, for a field that a battery variable may set, a toggle binding it and the variable's
        /// name (blank while bound is an error the battery check reports). A mirror shows the definition it names.
        /// </summary>
        private static void AddField(PropertyGroupContainer container, IPropertyGroup group, PropertyInfo property, string key, PropertyInfo keyProperty)
        {
            (FieldDisplayAttribute display, IPropertyGroup owner) = PropertyTree.FindDisplay(group, key);
            string label = display?.FormalName ?? key;
            if (display is FieldMirrorDisplayAttribute mirror)
            {
                // A mirror is labelled by its help text, or by the key, and takes its range and
                // units from the display that its FormalName names on the owner.
                label = string.IsNullOrEmpty(mirror.HelpDescription) ? key : mirror.HelpDescription;
                (display, owner) = PropertyTree.FindDisplay(owner, mirror.FormalName);
            }

            Type type = property.PropertyType;
            // Without a numeric display attribute, the range is the whole range of the type.
            double min = type == typeof(int) ? int.MinValue : double.MinValue;
            double max = type == typeof(int) ? int.MaxValue : double.MaxValue;
            string units = "";
            switch (display)
            {
                case DoubleFieldDisplayAttribute field:
                    (min, max, units) = (field.Minimum, field.Maximum, field.Units);
                    break;
                case IntFieldDisplayAttribute field:
                    (min, max, units) = (field.Minimum, field.Maximum, field.Units);
                    break;
            }

            // Units follow the label in brackets, e.g. Steps (steps).
            container.AddLabel(units == "" ? label : $"{label} ({units})");
            object value = property.GetValue(group);
            if (type == typeof(bool))
            {
                container.AddToggle(label, (bool)value, isOn => property.SetValue(group, isOn));
            }
            else if (type.IsEnum)
            {
                List<ValueNamePair> options = display is EnumDropdownDisplayAttribute dropdown
                    ? StimulusPropertyGroupExtensions.GetOptions(owner.GetType(), dropdown.OptionsGetter)
                    : Enum.GetValues(type).Cast<object>().Select(x => new ValueNamePair(Convert.ToInt32(x), x.ToString())).ToList();
                // A stored value that is not among the options shows the first option, without
                // writing that option back.
                container.AddDropdown(label, options.Select(x => x.Name).ToList(),
                    Math.Max(0, options.FindIndex(x => x.Value == Convert.ToInt32(value))),
                    index => property.SetValue(group, Enum.ToObject(type, options[index].Value)));
            }
            else if (type == typeof(string))
            {
                container.AddInputField(label, (string)value, text => property.SetValue(group, text));
            }
            else
            {
                InputField input = null;
                // input is declared first so that the handler can write the formatted value back
                // into it.
                input = container.AddInputField(label, Format(value), text =>
                {
                    // Input is parsed with the invariant culture, so 2,5 is rejected; NaN is
                    // rejected, and infinities are clamped to the range. For an int field in
                    // 1..100, 250 stores 100, and 2.6 stores 3, since Convert rounds to nearest
                    // with ties to even.
                    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && !double.IsNaN(number))
                    {
                        property.SetValue(group, Convert.ChangeType(Math.Clamp(number, min, max), type, CultureInfo.InvariantCulture));
                    }
                    // The text is always rewritten, so rejected input reverts to the stored value.
                    input.text = Format(property.GetValue(group));
                });
            }

            if (keyProperty != null)
            {
                InputField keyInput = null;
                // A null key means unbound; an empty or filled key means bound.
                bool bound = keyProperty.GetValue(group) != null;
                container.AddToggle(label + " Variable", bound, isOn =>
                {
                    // Turning the toggle on binds the field with a blank key until a name is
                    // typed; turning it off stores null.
                    keyProperty.SetValue(group, isOn ? "" : null);
                    keyInput.text = "";
                    keyInput.gameObject.SetActive(isOn);
                });
                keyInput = container.AddInputField(label + " Key", (string)keyProperty.GetValue(group), text => keyProperty.SetValue(group, text));
                keyInput.gameObject.SetActive(bound);
            }
        }

        /// <summary>
        /// Inserts a space where a lowercase letter or digit meets a capital: TaskConfiguration
        /// gives Task Configuration.
        /// </summary>
        private static string Spaced(string name) => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");

        /// <summary>
        /// object has depth 1, and each derived class adds one more.
        /// </summary>
        private static int Depth(Type type) => type == null ? 0 : 1 + Depth(type.BaseType);

        /// <summary>
        /// The invariant culture keeps the decimal point a dot, matching the parse above.
        /// </summary>
        private static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
