// Working replacement of the LightJson library (stand-in): a JSON array.
using System.Collections;
using System.Collections.Generic;

namespace LightJson
{
    public sealed class JsonArray : IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items = new List<JsonValue>();

        public JsonArray()
        {
        }

        public JsonArray Add(JsonValue value)
        {
            items.Add(value);
            return this;
        }

        public IEnumerator<JsonValue> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => ((JsonValue)this).ToString(false);

        internal void Write(System.Text.StringBuilder builder, string indent, int depth)
        {
            builder.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                JsonValue.NewLine(builder, indent, depth + 1);
                items[i].Write(builder, indent, depth + 1);
            }
            if (items.Count > 0)
            {
                JsonValue.NewLine(builder, indent, depth);
            }
            builder.Append(']');
        }
    }
}
