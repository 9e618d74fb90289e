// Working replacement of the LightJson library (stand-in): a JSON object that keeps its keys in insertion order.
using System.Collections.Generic;

namespace LightJson
{
    public sealed class JsonObject
    {
        private readonly List<KeyValuePair<string, JsonValue>> members = new List<KeyValuePair<string, JsonValue>>();
        private readonly Dictionary<string, int> positions = new Dictionary<string, int>();

        public JsonObject()
        {
        }

        /// <summary>A missing key reads as a null value; setting a present key keeps its position.</summary>
        public JsonValue this[string key]
        {
            get => positions.TryGetValue(key, out int position) ? members[position].Value : default;
            set
            {
                if (positions.TryGetValue(key, out int position))
                {
                    members[position] = new KeyValuePair<string, JsonValue>(key, value);
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        /// <summary>Throws ArgumentException if the key is already present.</summary>
        public JsonObject Add(string key, JsonValue value)
        {
            positions.Add(key, members.Count);
            members.Add(new KeyValuePair<string, JsonValue>(key, value));
            return this;
        }

        public override string ToString() => ToString(false);

        public string ToString(bool pretty) => ((JsonValue)this).ToString(pretty);

        internal void Write(System.Text.StringBuilder builder, string indent, int depth)
        {
            builder.Append('{');
            for (int i = 0; i < members.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                JsonValue.NewLine(builder, indent, depth + 1);
                JsonValue.WriteString(builder, members[i].Key);
                builder.Append(indent == null ? ":" : ": ");
                members[i].Value.Write(builder, indent, depth + 1);
            }
            if (members.Count > 0)
            {
                JsonValue.NewLine(builder, indent, depth);
            }
            builder.Append('}');
        }
    }
}
