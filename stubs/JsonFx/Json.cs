// Stand-in for the JsonFx 1.x library (not JsonFx itself): JsonReader reads JSON into dictionaries, lists, arrays and
// plain objects (matching keys to public fields and properties), JsonWriter writes such values back as JSON.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace JsonFx.Json
{
    public static class JsonReader
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance;

        static readonly ConcurrentDictionary<Type, Dictionary<string, (Type Type, Action<object, object> Set)>> s_setters = new();

        public static T Deserialize<T>(string json)
        {
            return (T)Deserialize(json, typeof(T));
        }

        public static object Deserialize(string json, Type type)
        {
            // Malformed JSON raises System.Text.Json's JsonException in this stub, where JsonFx
            // 1.x throws its own JsonDeserializationException.
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return Read(document.RootElement, type);
            }
        }

        static object Read(JsonElement element, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            return element.ValueKind switch
            {
                JsonValueKind.Null => type.IsValueType ? Activator.CreateInstance(type) : null,
                _ when type == typeof(object) => ReadUntyped(element),
                JsonValueKind.Object => ReadObject(element, target),
                JsonValueKind.Array => ReadArray(element, target),
                _ => ReadScalar(element, target),
            };
        }

        static object ReadUntyped(JsonElement element)
        {
            return element.ValueKind switch
            {
                JsonValueKind.Object => ReadObject(element, typeof(Dictionary<string, object>)),
                JsonValueKind.Array => ReadArray(element, typeof(object[])),
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number when element.TryGetInt32(out int small) => small,
                JsonValueKind.Number when element.TryGetInt64(out long large) => large,
                JsonValueKind.Number => element.GetDouble(),
                _ => element.GetBoolean(),
            };
        }

        static object ReadScalar(JsonElement element, Type type)
        {
            if (type.IsEnum)
            {
                return element.ValueKind == JsonValueKind.String
                    ? Enum.Parse(type, element.GetString(), true)
                    : Enum.ToObject(type, element.GetInt64());
            }
            object value = element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number when type == typeof(string) => element.GetRawText(),
                JsonValueKind.Number when type != typeof(float) && type != typeof(double) && element.TryGetDecimal(out decimal exact) => exact,
                JsonValueKind.Number => element.GetDouble(),
                _ => element.GetBoolean(),
            };
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static object ReadArray(JsonElement element, Type type)
        {
            Type itemType = type.IsArray ? type.GetElementType() : GenericArguments(type, typeof(IEnumerable<>))?[0] ?? typeof(object);
            Type listType = type.IsArray || type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type;
            IList list = (IList)Activator.CreateInstance(listType, true);
            foreach (JsonElement item in element.EnumerateArray())
            {
                list.Add(Read(item, itemType));
            }
            if (!type.IsArray)
            {
                return list;
            }
            Array array = Array.CreateInstance(itemType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }

        static object ReadObject(JsonElement element, Type type)
        {
            Type[] arguments = GenericArguments(type, typeof(IDictionary<,>));
            if (arguments != null || typeof(IDictionary).IsAssignableFrom(type))
            {
                arguments ??= new[] { typeof(string), typeof(object) };
                Type concrete = type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(arguments) : type;
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(concrete, true);
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    dictionary[ReadKey(property.Name, arguments[0])] = Read(property.Value, arguments[1]);
                }
                return dictionary;
            }
            object target = Activator.CreateInstance(type, true);
            Dictionary<string, (Type Type, Action<object, object> Set)> setters = s_setters.GetOrAdd(type, FindSetters);
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (setters.TryGetValue(property.Name, out var member)
                    && (property.Value.ValueKind != JsonValueKind.Null || !member.Type.IsValueType || Nullable.GetUnderlyingType(member.Type) != null))
                {
                    member.Set(target, Read(property.Value, member.Type));
                }
            }
            return target;
        }

        static object ReadKey(string name, Type type)
        {
            return type.IsEnum ? Enum.Parse(type, name, true) : Convert.ChangeType(name, type, CultureInfo.InvariantCulture);
        }

        static Type[] GenericArguments(Type type, Type definition)
        {
            return type.GetInterfaces().Prepend(type)
                .FirstOrDefault(candidate => candidate.IsGenericType && candidate.GetGenericTypeDefinition() == definition)
                ?.GetGenericArguments();
        }

        /// <summary>
        /// Keys are matched to members by their plain names only; JsonFx 1.x also honours the
        /// JsonName and JsonIgnore attributes, which this stub does not check.
        /// </summary>
        static Dictionary<string, (Type, Action<object, object>)> FindSetters(Type type)
        {
            var setters = new Dictionary<string, (Type, Action<object, object>)>();
            foreach (FieldInfo field in type.GetFields(Members))
            {
                setters.TryAdd(field.Name, (field.FieldType, field.SetValue));
            }
            foreach (PropertyInfo property in type.GetProperties(Members))
            {
                if (property.GetSetMethod() != null && property.GetIndexParameters().Length == 0)
                {
                    setters.TryAdd(property.Name, (property.PropertyType, property.SetValue));
                }
            }
            return setters;
        }
    }

    public static class JsonWriter
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance;

        static readonly JsonWriterOptions s_options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Serialize(object value)
        {
            var buffer = new ArrayBufferWriter<byte>();
            using (var writer = new Utf8JsonWriter(buffer, s_options))
            {
                Write(writer, value);
            }
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        static void Write(Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null:
                case float single when !float.IsFinite(single):
                case double number when !double.IsFinite(number):
                    writer.WriteNullValue();
                    break;
                case string text:
                    writer.WriteStringValue(text);
                    break;
                case char character:
                    writer.WriteStringValue(character.ToString());
                    break;
                case bool flag:
                    writer.WriteBooleanValue(flag);
                    break;
                case DateTime time:
                    writer.WriteStringValue(time);
                    break;
                case Enum or float or double or decimal or sbyte or byte or short or ushort or int or uint or long or ulong:
                    // Enums are written here as their number, while JsonFx 1.x writes an enum's
                    // name as a string.
                    string format = value is Enum ? "D" : value is float or double ? "R" : null;
                    writer.WriteRawValue(((IFormattable)value).ToString(format, CultureInfo.InvariantCulture));
                    break;
                case IDictionary dictionary:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        writer.WritePropertyName(entry.Key.ToString());
                        Write(writer, entry.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case IEnumerable items:
                    writer.WriteStartArray();
                    foreach (object item in items)
                    {
                        Write(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                default:
                    WriteMembers(writer, value);
                    break;
            }
        }

        static void WriteMembers(Utf8JsonWriter writer, object value)
        {
            writer.WriteStartObject();
            // Every public field and readable property is written, including those that JsonFx 1.x
            // would skip for a JsonIgnore attribute or rename for a JsonName attribute.
            foreach (FieldInfo field in value.GetType().GetFields(Members))
            {
                writer.WritePropertyName(field.Name);
                Write(writer, field.GetValue(value));
            }
            foreach (PropertyInfo property in value.GetType().GetProperties(Members))
            {
                if (property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
                {
                    writer.WritePropertyName(property.Name);
                    Write(writer, property.GetValue(value));
                }
            }
            writer.WriteEndObject();
        }
    }
}
