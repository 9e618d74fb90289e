/*
 * Uses reflection on property-group classes to build them, walk them and save them to JSON and
 * back. A Layout for each type, built once and cached, records which public read/write properties
 * carry which binding attributes and which FieldDisplay attributes the class declares.
 * CreateDefault and Build fill fields from declared defaults and recursively create the first
 * choice of each single selection. WriteMembers and ReadMembers mirror each other, and every child
 * object is tagged with its choice key so that ReadChild can pick the matching type from the
 * allowed choices. FindDisplay climbs parent links to resolve keys, so the parent must be set
 * before defaults are applied.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LightJson;

namespace Stimuli
{
    /// <summary>
    /// Reads the display attributes of property groups: walks the tree of [AppendSelection] children,
    /// resolves display keys on a group and then its parents, fills defaults, and writes and reads JSON
    /// (each child by its choice key, each field by its display key).
    /// </summary>
    internal static class PropertyTree
    {
        /// <summary>
        /// JSON property that stores a child's choice key. ReadChild matches it against the keys of
        /// the allowed choice types.
        /// </summary>
        public const string CHOICE_KEY = "Choice";
        /// <summary>
        /// Written and read only for list items; a single child gets its title back from its choice
        /// title.
        /// </summary>
        public const string ITEM_TITLE_KEY = "ItemTitle";

        /// <summary>The attribute-bound members of one class.</summary>
        public sealed class Layout
        {
            /// <summary>
            /// Properties whose values are child groups or lists of them; Walk, Build, WriteMembers
            /// and ReadMembers recurse through these.
            /// </summary>
            public readonly List<(PropertyInfo property, AppendSelectionAttribute selection)> Selections =
                new List<(PropertyInfo, AppendSelectionAttribute)>();
            /// <summary>
            /// Value fields, stored in JSON under their display key.
            /// </summary>
            public readonly List<(PropertyInfo property, string key)> InputFields = new List<(PropertyInfo, string)>();
            /// <summary>
            /// String properties, stored in JSON under the key with "Key" appended, together with
            /// OutputKeys.
            /// </summary>
            public readonly List<(PropertyInfo property, string key)> InputKeys = new List<(PropertyInfo, string)>();
            public readonly List<(PropertyInfo property, string key)> OutputKeys = new List<(PropertyInfo, string)>();
            public readonly List<(PropertyInfo property, string key)> OutputFields = new List<(PropertyInfo, string)>();
            /// <summary>
            /// Includes FieldDisplay attributes inherited from base classes, because
            /// GetCustomAttributes is called with inherit set to true.
            /// </summary>
            public FieldDisplayAttribute[] Displays;
        }

        /// <summary>
        /// Concurrent, so lookups from several threads are allowed. GetOrAdd can run CreateLayout
        /// more than once during a race, but only one result is stored.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Layout> layouts = new ConcurrentDictionary<Type, Layout>();

        public static Layout GetLayout(Type type) => layouts.GetOrAdd(type, CreateLayout);

        private static Layout CreateLayout(Type type)
        {
            Layout layout = new Layout
            {
                Displays = type.GetCustomAttributes<FieldDisplayAttribute>(true).ToArray()
            };

            // Keeps only properties that can be both read and written and are not indexers.
            // Grouping by name keeps one entry when a derived class hides a base property with the
            // same name.
            IEnumerable<PropertyInfo> properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0)
                .GroupBy(x => x.Name)
                .Select(x => x.First());

            // The checks are independent, so a property with several attributes goes into several
            // lists.
            foreach (PropertyInfo property in properties)
            {
                if (property.GetCustomAttribute<AppendSelectionAttribute>() is AppendSelectionAttribute selection)
                {
                    layout.Selections.Add((property, selection));
                }
                if (property.GetCustomAttribute<DisplayInputFieldAttribute>() is DisplayInputFieldAttribute input)
                {
                    layout.InputFields.Add((property, input.Key));
                }
                if (property.GetCustomAttribute<DisplayInputFieldKeyAttribute>() is DisplayInputFieldKeyAttribute inputKey)
                {
                    layout.InputKeys.Add((property, inputKey.Key));
                }
                if (property.GetCustomAttribute<DisplayOutputFieldKeyAttribute>() is DisplayOutputFieldKeyAttribute outputKey)
                {
                    layout.OutputKeys.Add((property, outputKey.Key));
                }
                if (property.GetCustomAttribute<OutputFieldAttribute>() is OutputFieldAttribute output)
                {
                    layout.OutputFields.Add((property, output.Key));
                }
            }

            return layout;
        }

        /// <summary>
        /// Decided from the declared property type, not from the current value, so a null list
        /// still counts as a list.
        /// </summary>
        public static bool IsList(PropertyInfo property) => typeof(IList).IsAssignableFrom(property.PropertyType);

        /// <summary>
        /// The key comes only from an attribute declared on this exact type. Otherwise the class
        /// name is used with any generic arity suffix removed.
        /// </summary>
        public static string GetChoiceKey(Type type)
        {
            string key = type.GetCustomAttribute<PropertyChoiceTitleAttribute>(false)?.ChoiceKey;
            if (!string.IsNullOrEmpty(key))
            {
                return key;
            }

            // For example, "Store`1" has its tick at index 5, so the key is "Store".
            int tick = type.Name.IndexOf('`');
            return tick < 0 ? type.Name : type.Name.Substring(0, tick);
        }

        public static string GetChoiceTitle(Type type) =>
            type.GetCustomAttribute<PropertyChoiceTitleAttribute>(true)?.ChoiceTitle ?? GetChoiceKey(type);

        /// <summary>
        /// A node that is not a StimulusPropertyGroup has no parent here, which ends the climb in
        /// FindDisplay.
        /// </summary>
        private static IPropertyGroup GetParent(IPropertyGroup group) => (group as StimulusPropertyGroup)?.Parent;

        /// <summary>
        /// The group and every descendant, depth first, each with its path (property names from the root).
        /// </summary>
        public static IEnumerable<(IPropertyGroup group, string path)> Walk(IPropertyGroup group, string path)
        {
            // Yields the node before its children, so the root comes first in pre-order. A null
            // path means no path strings are built, which is what GetSubtree uses.
            yield return (group, path);

            foreach ((PropertyInfo property, AppendSelectionAttribute _) in GetLayout(group.GetType()).Selections)
            {
                object value = property.GetValue(group);
                // Items that are not groups are skipped, but the index still counts them, so a
                // path such as "root.Items[2]" keeps the real list position.
                if (value is IList list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] is IPropertyGroup item)
                        {
                            foreach (var node in Walk(item, path == null ? null : $"{path}.{property.Name}[{i}]"))
                            {
                                yield return node;
                            }
                        }
                    }
                }
                else if (value is IPropertyGroup child)
                {
                    foreach (var node in Walk(child, path == null ? null : $"{path}.{property.Name}"))
                    {
                        yield return node;
                    }
                }
            }
        }

        public static IEnumerable<IPropertyGroup> GetSubtree(IPropertyGroup group) => Walk(group, null).Select(x => x.group);

        /// <summary>The declaration of a display key: on the group's class first, then on its parent groups.</summary>
        public static (FieldDisplayAttribute display, IPropertyGroup owner) FindDisplay(IPropertyGroup group, string key)
        {
            // Stops at the first match, so a key declared nearer to the group wins over the same
            // key on an ancestor.
            for (IPropertyGroup owner = group; owner != null; owner = GetParent(owner))
            {
                // Keys are compared with ordinary string equality, which is case-sensitive.
                FieldDisplayAttribute display = GetLayout(owner.GetType()).Displays.FirstOrDefault(x => x.Key == key);
                if (display != null)
                {
                    return (display, owner);
                }
            }

            // A key declared nowhere gives (null, null), so GetDefault returns null and the field
            // keeps its current value.
            return (null, null);
        }

        private static object GetDefault(IPropertyGroup group, string key)
        {
            (FieldDisplayAttribute display, IPropertyGroup owner) = FindDisplay(group, key);
            switch (display)
            {
                case DoubleFieldDisplayAttribute field: return field.DefaultValue;
                case IntFieldDisplayAttribute field: return field.DefaultValue;
                case BoolDisplayAttribute field: return field.DefaultValue;
                case EnumDropdownDisplayAttribute field: return field.DefaultValue;
                // Strings default to empty rather than to a declared value.
                case StringFieldDisplayAttribute _: return "";
                // A mirror takes its layout and default from the definition named by its formal name.
                case FieldMirrorDisplayAttribute field when field.FormalName != key: return GetDefault(owner, field.FormalName);
                // Also reached by a mirror whose formal name equals its own key; excluding that
                // case stops the lookup from recursing on itself.
                default: return null;
            }
        }

        /// <summary>
        /// Attribute defaults arrive as boxed numbers. For an enum, the number goes through Int64
        /// into the member with that value, so 2 becomes the member valued 2. Other targets use
        /// ChangeType, so a default of 10 can fill an int property.
        /// </summary>
        private static object ConvertTo(object value, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Sets each display field to its declared default. Output keys start blank, input keys unbound (null).</summary>
        public static void ApplyFieldDefaults(IPropertyGroup group)
        {
            Layout layout = GetLayout(group.GetType());
            // Only input fields get defaults. Input keys are not touched, so they stay whatever
            // the constructor left, which is null unless the class sets them.
            foreach ((PropertyInfo property, string key) in layout.InputFields)
            {
                object value = GetDefault(group, key);
                if (value != null)
                {
                    property.SetValue(group, ConvertTo(value, property.PropertyType));
                }
            }

            // Each output key property is given an empty string; the SetValue call requires the
            // property to be of type string.
            foreach ((PropertyInfo property, string _) in layout.OutputKeys)
            {
                property.SetValue(group, "");
            }
        }

        /// <summary>A new group of the chosen type under the parent, with its defaults all the way down.</summary>
        public static IPropertyGroup CreateDefault(Type type, IPropertyGroup parent)
        {
            // Create sets the parent first, so Build's key lookups can reach display declarations
            // on ancestors.
            IPropertyGroup group = Create(type, parent);
            Build(group);
            return group;
        }

        /// <summary>A type whose constructor takes its parent (a controlled setting's parameter template) is given it.</summary>
        private static IPropertyGroup Create(Type type, IPropertyGroup parent)
        {
            // Picks a public constructor with one parameter that the parent instance fits. A null
            // parent matches none, because IsInstanceOfType(null) is false, so the parameterless
            // path is used; Activator then needs a public parameterless constructor.
            ConstructorInfo withParent = type.GetConstructors().FirstOrDefault(x =>
                x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(parent));
            IPropertyGroup group = (IPropertyGroup)(withParent?.Invoke(new object[] { parent }) ?? Activator.CreateInstance(type));
            group.SetParent(parent);
            if (group is StimulusPropertyGroup stimulusGroup)
            {
                // Build keeps this title because it is already non-null.
                stimulusGroup.ItemTitle = GetChoiceTitle(type);
            }

            return group;
        }

        /// <summary>Field defaults, and the first choice of every single selection; lists start empty.</summary>
        public static void Build(IPropertyGroup group)
        {
            // A title that already exists, from Create or from JSON, is kept.
            if (group is StimulusPropertyGroup stimulusGroup && stimulusGroup.ItemTitle == null)
            {
                stimulusGroup.ItemTitle = GetChoiceTitle(group.GetType());
            }
            ApplyFieldDefaults(group);

            foreach ((PropertyInfo property, AppendSelectionAttribute selection) in GetLayout(group.GetType()).Selections)
            {
                if (IsList(property))
                {
                    // An existing list is kept as it is. A null list is replaced by a new instance
                    // of the declared type, which must be a concrete class with a parameterless
                    // constructor.
                    if (property.GetValue(group) == null)
                    {
                        property.SetValue(group, Activator.CreateInstance(property.PropertyType));
                    }
                }
                else
                {
                    // An empty choice list leaves the child null. Otherwise CreateDefault
                    // recurses, so, for example, a tone composition also gets its first waveform
                    // choice built.
                    Type first = selection.Choices.FirstOrDefault();
                    property.SetValue(group, first == null ? null : CreateDefault(first, group));
                }
            }
        }

        /// <summary>Writes the fields and children of the group into data. Null children are left out.</summary>
        public static void WriteMembers(IPropertyGroup group, JsonObject data)
        {
            Layout layout = GetLayout(group.GetType());
            foreach ((PropertyInfo property, string key) in layout.InputFields)
            {
                // A null value is written as a JSON null.
                data[key] = ToJson(property.GetValue(group));
            }
            foreach ((PropertyInfo property, string key) in layout.InputKeys.Concat(layout.OutputKeys))
            {
                // The cast requires a string property; a null value is written as a JSON null.
                data[key + "Key"] = (string)property.GetValue(group);
            }

            foreach ((PropertyInfo property, AppendSelectionAttribute _) in layout.Selections)
            {
                object value = property.GetValue(group);
                if (value is IList list)
                {
                    JsonArray items = new JsonArray();
                    // Non-group items are dropped. ItemTitle is added after the child's members
                    // have been written.
                    foreach (IPropertyGroup item in list.OfType<IPropertyGroup>())
                    {
                        JsonObject itemData = WriteChild(item);
                        itemData[ITEM_TITLE_KEY] = (item as StimulusPropertyGroup)?.ItemTitle;
                        items.Add(itemData);
                    }
                    // Children are stored under the property name and not under a display key, so
                    // renaming the property means saved data are no longer found.
                    data[property.Name] = items;
                }
                else if (value is IPropertyGroup child)
                {
                    data[property.Name] = WriteChild(child);
                }
            }
        }

        private static JsonObject WriteChild(IPropertyGroup child)
        {
            JsonObject data = new JsonObject();
            data[CHOICE_KEY] = GetChoiceKey(child.GetType());
            WriteMembers(child, data);
            return data;
        }

        private static JsonValue ToJson(object value)
        {
            switch (value)
            {
                // The default JsonValue is a JSON null.
                case null: return default;
                case bool flag: return flag;
                case string text: return text;
                // Enums are stored by name, so saved data survive changes to the numeric values
                // but not to member names.
                case Enum enumValue: return enumValue.ToString();
                // Every other value is written as a double, so ints and other numeric fields
                // round-trip through double.
                default: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Reads what WriteMembers wrote. Fields missing from data keep their defaults.</summary>
        public static void ReadMembers(IPropertyGroup group, JsonObject data)
        {
            Layout layout = GetLayout(group.GetType());
            foreach ((PropertyInfo property, string key) in layout.InputFields)
            {
                JsonValue value = data[key];
                // Missing keys and explicit nulls both keep the value that defaults or the
                // constructor gave.
                if (!value.IsNull)
                {
                    property.SetValue(group, FromJson(value, property.PropertyType));
                }
            }
            foreach ((PropertyInfo property, string key) in layout.InputKeys.Concat(layout.OutputKeys))
            {
                // Unlike fields, keys are always assigned, so a missing or non-string entry sets
                // the property to null.
                property.SetValue(group, data[key + "Key"].AsString);
            }

            foreach ((PropertyInfo property, AppendSelectionAttribute selection) in layout.Selections)
            {
                if (IsList(property))
                {
                    // A new list always replaces the current one. A missing or non-array entry
                    // gives an empty list, because AsJsonArray is then null.
                    IList list = (IList)Activator.CreateInstance(property.PropertyType);
                    foreach (JsonValue item in data[property.Name].AsJsonArray ?? new JsonArray())
                    {
                        // Items with an unknown choice or a non-object value come back null and
                        // are left out, so the list can get shorter.
                        IPropertyGroup child = ReadChild(selection, item.AsJsonObject, group);
                        if (child != null)
                        {
                            // The stored title is used only when it is a string; otherwise the
                            // choice title set by Create stays.
                            if (child is StimulusPropertyGroup stimulusGroup && item.AsJsonObject[ITEM_TITLE_KEY].AsString is string title)
                            {
                                stimulusGroup.ItemTitle = title;
                            }
                            list.Add(child);
                        }
                    }
                    property.SetValue(group, list);
                }
                else
                {
                    // A missing single child becomes null, not the first default choice that Build
                    // would create.
                    property.SetValue(group, ReadChild(selection, data[property.Name].AsJsonObject, group));
                }
            }
        }

        private static IPropertyGroup ReadChild(AppendSelectionAttribute selection, JsonObject data, IPropertyGroup parent)
        {
            if (data == null)
            {
                return null;
            }

            string choiceKey = data[CHOICE_KEY].AsString;
            // The match is against GetChoiceKey of each allowed type, so a class whose key comes
            // from its name can no longer be loaded after it is renamed.
            Type type = selection.Choices.FirstOrDefault(x => GetChoiceKey(x) == choiceKey);
            if (type == null)
            {
                // Reports through Unity's log and returns null instead of throwing, so the caller
                // only drops this one child.
                UnityEngine.Debug.LogError($"Unknown choice \"{choiceKey}\" under {parent.GetType().Name}");
                return null;
            }

            // The steps run in this order. Create sets the parent, defaults fill whatever the JSON
            // lacks, and ReadMembers then overwrites and reads child selections from data instead
            // of building them.
            IPropertyGroup child = Create(type, parent);
            ApplyFieldDefaults(child);
            ReadMembers(child, data);
            return child;
        }

        private static object FromJson(JsonValue value, Type type)
        {
            if (type == typeof(bool))
            {
                return value.AsBoolean;
            }
            if (type == typeof(string))
            {
                return value.AsString;
            }
            if (type.IsEnum)
            {
                // Enum.Parse is case-sensitive and throws on a name that is not defined.
                return Enum.Parse(type, value.AsString);
            }

            // Numbers are read as doubles. ChangeType to an integer type rounds to the nearest
            // value and sends halves to the even one, so 2.5 becomes 2 and 3.5 becomes 4.
            return Convert.ChangeType(value.AsNumber, type, CultureInfo.InvariantCulture);
        }
    }
}
