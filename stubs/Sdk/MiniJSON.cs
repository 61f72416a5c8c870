// Stand-in for Facebook.MiniJSON (the JSON reader and writer the Facebook SDK ships): real JSON.
// Deserialize gives what MiniJSON gives: Dictionary<string, object> for objects, List<object> for
// arrays, string, long for integers, double for other numbers, bool and null; null for text that
// isn't JSON. Serialize writes dictionaries, lists, strings, numbers, bools and null, and any other
// value as its ToString() text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Facebook.MiniJSON
{
    /// <summary>
    /// Turns JSON text into dictionaries, lists and primitives through System.Text.Json's
    /// JsonDocument, and writes such values back to JSON text by hand, one value at a time.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                // JsonDocument.Parse rejects nesting deeper than 64 by default, and this gives
                // null then, unlike MiniJSON's own parser, which has no depth limit.
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return toObject(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object toObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dict[property.Name] = toObject(property.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(toObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    // An integer outside the long range, such as 1e20, gives a double here, while
                    // MiniJSON gives 0 for any number written without a '.' that does not fit a
                    // long.
                    if (element.TryGetInt64(out integer))
                    {
                        return integer;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            serializeValue(obj, builder);
            return builder.ToString();
        }

        private static void serializeValue(object value, StringBuilder builder)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string || value is char)
            {
                serializeString(value.ToString(), builder);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                IDictionary dict = (IDictionary)value;
                bool first = true;
                builder.Append('{');
                foreach (object key in dict.Keys)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    serializeString(key.ToString(), builder);
                    builder.Append(':');
                    serializeValue(dict[key], builder);
                    first = false;
                }
                builder.Append('}');
            }
            else if (value is IList)
            {
                bool first = true;
                builder.Append('[');
                foreach (object item in (IList)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    serializeValue(item, builder);
                    first = false;
                }
                builder.Append(']');
            }
            else if (value is float || value is double || value is decimal)
            {
                // A float is widened to double before formatting, so 0.1f is written as
                // 0.100000001490116, where MiniJSON formats the float itself and writes 0.1.
                builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int
                || value is uint || value is long || value is ulong)
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                serializeString(value.ToString(), builder);
            }
        }

        private static void serializeString(string str, StringBuilder builder)
        {
            builder.Append('"');
            foreach (char c in str)
            {
                switch (c)
                {
                    case '"':
                        builder.Append("\\\"");
                        break;
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\b':
                        builder.Append("\\b");
                        break;
                    case '\f':
                        builder.Append("\\f");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    default:
                        if (c >= 32 && c <= 126)
                        {
                            builder.Append(c);
                        }
                        else
                        {
                            builder.Append("\\u");
                            builder.Append(((int)c).ToString("x4"));
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
