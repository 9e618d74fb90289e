/*
 * Declares the attributes that tag settings classes and their properties with choice titles, group
 * titles, selectable types, field keys and typed field declarations. Each constructor only copies
 * its arguments into get-only properties, with no checks or lookups. The string keys are the
 * common link: property-level attributes hold a key, and the class-level declarations deriving
 * from FieldDisplayAttribute pair a key with a formal name and type-specific defaults, bounds,
 * units or help text. The class-level declarations allow several per class and are inherited, so a
 * subclass carries its base class's field declarations along with its own.
 */
using System;

namespace Stimuli
{
    /// <summary>
    /// Only carried by PropertyChoiceTitleAttribute.Modifier, where Normal is the constructor
    /// default when no modifier is passed.
    /// </summary>
    public enum ChoiceRenderingModifier
    {
        Normal,
        Controlled
    }

    /// <summary>Title (and key) of a class when it is offered as a choice.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class PropertyChoiceTitleAttribute : Attribute
    {
        public string ChoiceTitle { get; }
        public string ChoiceKey { get; }
        public ChoiceRenderingModifier Modifier { get; }

        public PropertyChoiceTitleAttribute(string choiceTitle, string choiceKey = "",
            ChoiceRenderingModifier modifier = ChoiceRenderingModifier.Normal)
        {
            ChoiceTitle = choiceTitle;
            ChoiceKey = choiceKey;
            Modifier = modifier;
        }
    }

    /// <summary>
    /// AllowMultiple is left at its default of false, so a class holds one choice info; with
    /// Inherited a derived class's own instance takes precedence over the base's in inherited
    /// lookups.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class PropertyChoiceInfoAttribute : Attribute
    {
        public string ChoiceInfo { get; }

        public PropertyChoiceInfoAttribute(string choiceInfo)
        {
            ChoiceInfo = choiceInfo;
        }
    }

    /// <summary>
    /// One group title per property, since AllowMultiple keeps its default of false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyGroupTitleAttribute : Attribute
    {
        public string Title { get; }
        public string Key { get; }

        public PropertyGroupTitleAttribute(string title, string key = "")
        {
            Title = title;
            Key = key;
        }
    }

    /// <summary>Also found on classes (the spectral compositions), so both targets are allowed.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, Inherited = true)]
    public class PropertyGroupInfoAttribute : Attribute
    {
        public string Info { get; }

        public PropertyGroupInfoAttribute(string info)
        {
            Info = info;
        }
    }

    /// <summary>The classes that may fill the property; the first one is the default.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class AppendSelectionAttribute : Attribute
    {
        /// <summary>
        /// Calling the constructor with no types yields an empty array rather than null, so there
        /// is then no first entry to act as the default.
        /// </summary>
        public Type[] Choices { get; }

        public AppendSelectionAttribute(params Type[] choices)
        {
            Choices = choices;
        }
    }

    /// <summary>Binds a property to a display key declared on its class or on a parent group.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DisplayInputFieldAttribute : Attribute
    {
        /// <summary>
        /// DisplayInputField, DisplayInputFieldKey, DisplayOutputFieldKey and OutputField each
        /// store a single key string and nothing else; only the attribute type tells them apart.
        /// </summary>
        public string Key { get; }

        public DisplayInputFieldAttribute(string key)
        {
            Key = key;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DisplayInputFieldKeyAttribute : Attribute
    {
        public string Key { get; }

        public DisplayInputFieldKeyAttribute(string key)
        {
            Key = key;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DisplayOutputFieldKeyAttribute : Attribute
    {
        public string Key { get; }

        public DisplayOutputFieldKeyAttribute(string key)
        {
            Key = key;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class OutputFieldAttribute : Attribute
    {
        public string Key { get; }

        public OutputFieldAttribute(string key)
        {
            Key = key;
        }
    }

    /// <summary>Base of the class-level field declarations.</summary>
    public abstract class FieldDisplayAttribute : Attribute
    {
        /// <summary>
        /// The key that property-level attributes refer to; FormalName is stored beside it
        /// unchanged.
        /// </summary>
        public string Key { get; }
        public string FormalName { get; }

        /// <summary>
        /// Protected, so only the typed subclasses below create instances; the base carries no
        /// AttributeUsage of its own.
        /// </summary>
        protected FieldDisplayAttribute(string key, string formalName)
        {
            Key = key;
            FormalName = formalName;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class DoubleFieldDisplayAttribute : FieldDisplayAttribute
    {
        public double DefaultValue { get; }
        public double Minimum { get; }
        public double Maximum { get; }
        public string Units { get; }

        /// <summary>
        /// Stored as given: nothing checks that minimum does not exceed maximum or that
        /// defaultValue lies between them.
        /// </summary>
        public DoubleFieldDisplayAttribute(string key, string formalName, double defaultValue,
            double minimum, double maximum, string units = "")
            : base(key, formalName)
        {
            DefaultValue = defaultValue;
            Minimum = minimum;
            Maximum = maximum;
            Units = units;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class IntFieldDisplayAttribute : FieldDisplayAttribute
    {
        public int DefaultValue { get; }
        public int Minimum { get; }
        public int Maximum { get; }
        public string Units { get; }

        /// <summary>
        /// Same shape as DoubleFieldDisplayAttribute but with int bounds, and equally unchecked.
        /// </summary>
        public IntFieldDisplayAttribute(string key, string formalName, int defaultValue,
            int minimum, int maximum, string units = "")
            : base(key, formalName)
        {
            DefaultValue = defaultValue;
            Minimum = minimum;
            Maximum = maximum;
            Units = units;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class BoolDisplayAttribute : FieldDisplayAttribute
    {
        public bool DefaultValue { get; }

        /// <summary>
        /// Carries only a default; there are no bounds or units for a boolean field.
        /// </summary>
        public BoolDisplayAttribute(string key, string formalName, bool defaultValue)
            : base(key, formalName)
        {
            DefaultValue = defaultValue;
        }
    }

    /// <summary>defaultValue is the enum's int value; optionsGetter names a static List&lt;ValueNamePair&gt; method.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class EnumDropdownDisplayAttribute : FieldDisplayAttribute
    {
        /// <summary>
        /// Holding the enum as int lets one attribute type serve any enum; for example
        /// GenerationPhase.Trial is passed as 2.
        /// </summary>
        public int DefaultValue { get; }
        /// <summary>
        /// Stored only as a name string; nothing in this class resolves or invokes the method.
        /// </summary>
        public string OptionsGetter { get; }

        public EnumDropdownDisplayAttribute(string key, string formalName, int defaultValue, string optionsGetter)
            : base(key, formalName)
        {
            DefaultValue = defaultValue;
            OptionsGetter = optionsGetter;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class StringFieldDisplayAttribute : FieldDisplayAttribute
    {
        public string HelpDescription { get; }

        /// <summary>
        /// helpDescription is optional here, while FieldMirrorDisplayAttribute requires it.
        /// </summary>
        public StringFieldDisplayAttribute(string key, string formalName, string helpDescription = "")
            : base(key, formalName)
        {
            HelpDescription = helpDescription;
        }
    }

    /// <summary>Shows a field laid out like the field definition named by formalName.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class FieldMirrorDisplayAttribute : FieldDisplayAttribute
    {
        public string HelpDescription { get; }

        public FieldMirrorDisplayAttribute(string key, string formalName, string helpDescription)
            : base(key, formalName)
        {
            HelpDescription = helpDescription;
        }
    }
}
