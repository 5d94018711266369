using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Mimenia.JSON;

namespace Mimenia.SDK
{
    /// <summary>
    /// Reads typed values from JsonObject and converts JsonObject/JsonArray to JSON text and back.
    /// </summary>
    public static class JSONHelper
    {
        /// <summary>
        /// The value under _key converted to T (numbers between numeric types, enums from numbers);
        /// _defaultValue when the object or key is missing or the value does not convert.
        /// </summary>
        public static T Get<T>(this JsonObject _data, string _key, T _defaultValue = default(T))
        {
            object value;
            if (_data == null || _key == null || !_data.TryGetValue(_key, out value))
            {
                return _defaultValue;
            }
            return value.Cast(_defaultValue);
        }

        /// <summary>
        /// JSON text of a value: null, bool, string, numbers, enums (as numbers), dictionaries (as
        /// objects), other collections (as arrays) and ISerializable&lt;JsonObject&gt; (through Serialize).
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
        /// nested objects and arrays become JsonObject and JsonArray. Null or blank text gives null;
        /// malformed text or a root that is not an object raises a FormatException.
        /// </summary>
        public static JsonObject Parse(string _text)
        {
            if (string.IsNullOrWhiteSpace(_text))
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(_text, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                {
                    JsonObject result = Read(document.RootElement) as JsonObject;
                    if (result == null)
                    {
                        throw new FormatException("JSON root is not an object");
                    }
                    return result;
                }
            }
            catch (JsonException e)
            {
                throw new FormatException("Bad JSON: " + e.Message, e);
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
                    _writer.WriteNumberValue(float.IsNaN(f) || float.IsInfinity(f) ? 0f : f);
                    break;
                case double d:
                    _writer.WriteNumberValue(double.IsNaN(d) || double.IsInfinity(d) ? 0d : d);
                    break;
                case decimal m:
                    _writer.WriteNumberValue(m);
                    break;
                case ulong u:
                    _writer.WriteNumberValue(u);
                    break;
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                    _writer.WriteNumberValue(Convert.ToInt64(_value));
                    break;
                case ISerializable<JsonObject> serializable:
                    Write(_writer, serializable.Serialize());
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
                case IEnumerable enumerable:
                    _writer.WriteStartArray();
                    foreach (object item in enumerable)
                    {
                        Write(_writer, item);
                    }
                    _writer.WriteEndArray();
                    break;
                default:
                    _writer.WriteStringValue(_value.ToString());
                    break;
            }
        }
    }
}
