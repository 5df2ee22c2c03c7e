// Replacement for MiniJSON (MiniJSON.Json), written from its callers in src/ and handing on to System.Text.Json.
// Deserialize: objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long, other numbers
// as double, strings, bools and null; invalid JSON gives null. Serialize: IDictionary, IList, string, bool, numbers,
// null; anything else (enums, chars, ...) as its string, as MiniJSON does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                    return ToObject(document.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var table = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                        table[p.Name] = ToObject(p.Value);
                    return table;
                case JsonValueKind.Array:
                    var array = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                        array.Add(ToObject(item));
                    return array;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long whole;
                    if (e.TryGetInt64(out whole))
                        return whole;
                    return e.GetDouble();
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
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true }))
                Write(writer, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void Write(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (object key in dict.Keys)
                    {
                        w.WritePropertyName(key.ToString());
                        Write(w, dict[key]);
                    }
                    w.WriteEndObject();
                    break;
                case IList list:
                    w.WriteStartArray();
                    foreach (object item in list)
                        Write(w, item);
                    w.WriteEndArray();
                    break;
                // numbers as their round-trip text, as MiniJSON writes them (NaN and Infinity included)
                case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture), true); break;
                case double _: case decimal _:
                    w.WriteRawValue(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture), true);
                    break;
                case int _: case uint _: case long _: case sbyte _: case byte _: case short _: case ushort _: case ulong _:
                    w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture), true);
                    break;
                default: w.WriteStringValue(value.ToString()); break;
            }
        }
    }
}
