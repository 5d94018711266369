using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Mimenia.SDK
{
    /// <summary>
    /// Reads typed values from JsonObject and converts JsonObject/JsonArray to JSON text and back.
    /// </summary>
    public static class JSONHelper
    {
        /// <summary>
        /// The value under _key converted to T (numbers between numeric types, enums from numbers);
        /// _defaultValue when the object or key is missing.
        /// </summary>
        public static T Get<T>(this JsonObject _data, string _key, T _defaultValue = default(T))
        {
            object value;
            return _data != null && _data.TryGetValue(_key, out value) ? value.Cast(_defaultValue) : _defaultValue;
        }

        /// <summary>
        /// JSON text of a value: null, bool, string, numbers, enums (as numbers), dictionaries (as
        /// objects) and other collections (as arrays).
        /// </summary>
        public static string ToJson(object _value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(writer, _value);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Parses JSON text whose root is an object. Integral numbers become long, others double;
        /// nested objects and arrays become JsonObject and JsonArray. Empty text gives null.
        /// </summary>
        public static JsonObject Parse(string _text)
        {
            if (_text == "")
            {
                return null;
            }
            using (JsonDocument document = JsonDocument.Parse(_text))
            {
                return (JsonObject)Read(document.RootElement);
            }
        }

        private static object Read(JsonElement _element)
        {
            switch (_element.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JsonProperty property in _element.EnumerateObject())
                    {
                        obj[property.Name] = Read(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JsonArray array = new JsonArray(_element.GetArrayLength());
                    foreach (JsonElement item in _element.EnumerateArray())
                    {
                        array.Add(Read(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return _element.GetString();
                case JsonValueKind.Number:
                    long integral;
                    return _element.TryGetInt64(out integral) ? integral : (object)_element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void Write(Utf8JsonWriter _writer, object _value)
        {
            switch (_value)
            {
                case null:
                    _writer.WriteNullValue();
                    break;
                case string s:
                    _writer.WriteStringValue(s);
                    break;
                case bool b:
                    _writer.WriteBooleanValue(b);
                    break;
                case Enum e:
                    _writer.WriteNumberValue(Convert.ToInt64(e));
                    break;
                case float f:
                    _writer.WriteNumberValue(f);
                    break;
                case double d:
                    _writer.WriteNumberValue(d);
                    break;
                case IConvertible:
                    _writer.WriteNumberValue(Convert.ToInt64(_value));
                    break;
                case IDictionary dictionary:
                    _writer.WriteStartObject();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        _writer.WritePropertyName(entry.Key.ToString());
                        Write(_writer, entry.Value);
                    }
                    _writer.WriteEndObject();
                    break;
                default:
                    _writer.WriteStartArray();
                    foreach (object item in (IEnumerable)_value)
                    {
                        Write(_writer, item);
                    }
                    _writer.WriteEndArray();
                    break;
            }
        }
    }
}
