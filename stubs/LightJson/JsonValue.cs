// Working replacement of the LightJson library (stand-in): a JSON value (null, boolean, number, string, object, array).
using System.Globalization;

namespace LightJson
{
    public readonly struct JsonValue
    {
        private enum Kind { Null, Boolean, Number, String, Object, Array }

        private readonly Kind kind;
        private readonly double number;
        private readonly object reference;

        private JsonValue(Kind kind, double number, object reference)
        {
            this.kind = reference == null && kind > Kind.Number ? Kind.Null : kind;
            this.number = number;
            this.reference = reference;
        }

        public bool IsNull => kind == Kind.Null;

        public string AsString
        {
            get
            {
                switch (kind)
                {
                    case Kind.String:
                        return (string)reference;
                    case Kind.Boolean:
                    case Kind.Number:
                        return ToString();
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Strings, objects and arrays give false here. LightJson instead gives true for any object
        /// or array and for any non-empty string, so a value such as "x" reads differently in the
        /// two.
        /// </summary>
        public bool AsBoolean => kind == Kind.Boolean || kind == Kind.Number ? number != 0.0 : false;

        public double AsNumber
        {
            get
            {
                switch (kind)
                {
                    case Kind.Boolean:
                    case Kind.Number:
                        return number;
                    case Kind.String:
                        return double.TryParse((string)reference, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : 0.0;
                    default:
                        return 0.0;
                }
            }
        }

        /// <summary>
        /// The cast here is not clamped, so a number outside the int range, such as 3e9, gives an
        /// unspecified int. LightJson returns int.MaxValue or int.MinValue for such a number.
        /// </summary>
        public int AsInteger => (int)AsNumber;

        public JsonObject AsJsonObject => reference as JsonObject;

        public JsonArray AsJsonArray => reference as JsonArray;

        public static JsonValue Parse(string text) => JsonReader.Parse(text);

        public static implicit operator JsonValue(bool value) => new JsonValue(Kind.Boolean, value ? 1.0 : 0.0, null);
        public static implicit operator JsonValue(double value) => new JsonValue(Kind.Number, value, null);
        public static implicit operator JsonValue(string value) => new JsonValue(Kind.String, 0.0, value);
        public static implicit operator JsonValue(JsonObject value) => new JsonValue(Kind.Object, 0.0, value);
        public static implicit operator JsonValue(JsonArray value) => new JsonValue(Kind.Array, 0.0, value);

        public static implicit operator bool(JsonValue value) => value.AsBoolean;
        public static implicit operator double(JsonValue value) => value.AsNumber;
        public static implicit operator float(JsonValue value) => (float)value.AsNumber;
        public static implicit operator int(JsonValue value) => value.AsInteger;
        public static implicit operator string(JsonValue value) => value.AsString;
        public static implicit operator JsonObject(JsonValue value) => value.AsJsonObject;
        public static implicit operator JsonArray(JsonValue value) => value.AsJsonArray;

        public override string ToString() => ToString(false);

        public string ToString(bool pretty)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            Write(builder, pretty ? "  " : null, 0);
            return builder.ToString();
        }

        // indent null = compact; otherwise one indent string per nesting level, one member per line
        internal void Write(System.Text.StringBuilder builder, string indent, int depth)
        {
            switch (kind)
            {
                case Kind.Boolean:
                    builder.Append(number != 0.0 ? "true" : "false");
                    break;
                // A NaN or infinite number is written as null here, whereas LightJson's writer
                // throws a serialization exception for it.
                case Kind.Number:
                    // JSON has no NaN or infinities
                    builder.Append(double.IsFinite(number) ? number.ToString("R", CultureInfo.InvariantCulture) : "null");
                    break;
                case Kind.String:
                    WriteString(builder, (string)reference);
                    break;
                case Kind.Object:
                    ((JsonObject)reference).Write(builder, indent, depth);
                    break;
                case Kind.Array:
                    ((JsonArray)reference).Write(builder, indent, depth);
                    break;
                default:
                    builder.Append("null");
                    break;
            }
        }

        internal static void WriteString(System.Text.StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        internal static void NewLine(System.Text.StringBuilder builder, string indent, int depth)
        {
            if (indent == null)
            {
                return;
            }
            builder.Append('\n');
            for (int i = 0; i < depth; i++)
            {
                builder.Append(indent);
            }
        }
    }
}
