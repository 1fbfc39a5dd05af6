// Stand-in for WyrmTale.JSON (a JSON object of the WyrmTale library); parsing and writing are
// handed on to System.Text.Json. Objects are held as JSON, arrays as object[], integers as long,
// other numbers as double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace WyrmTale
{
    public class JSON
    {
        public Dictionary<string, object> fields = new Dictionary<string, object>();

        public object this[string key]
        {
            get { object value; return fields.TryGetValue(key, out value) ? value : null; }
            set { fields[key] = value; }
        }

        public string serialized
        {
            get
            {
                var stream = new MemoryStream();
                using (var writer = new Utf8JsonWriter(stream)) Write(writer, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
            set
            {
                using (var document = JsonDocument.Parse(value))
                {
                    var parsed = Read(document.RootElement) as JSON;
                    if (parsed == null) throw new FormatException("JSON text is not an object");
                    fields = parsed.fields;
                }
            }
        }

        public int ToInt(string key, int defaultValue = 0)
        {
            object value = this[key];
            return value == null ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public bool ToBoolean(string key, bool defaultValue = false)
        {
            object value = this[key];
            return value == null ? defaultValue : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public string ToString(string key, string defaultValue = "")
        {
            object value = this[key];
            return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public JSON ToJSON(string key)
        {
            return this[key] as JSON;
        }

        public T[] ToArray<T>(string key)
        {
            var list = new List<T>();
            var values = this[key] as IEnumerable;
            if (values != null && !(values is string))
            {
                foreach (object value in values)
                {
                    list.Add(value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
                }
            }
            return list.ToArray();
        }

        private static object Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var json = new JSON();
                    foreach (var property in element.EnumerateObject()) json.fields[property.Name] = Read(property.Value);
                    return json;
                case JsonValueKind.Array:
                    var items = new List<object>();
                    foreach (var item in element.EnumerateArray()) items.Add(Read(item));
                    return items.ToArray();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void Write(Utf8JsonWriter writer, object value)
        {
            if (value == null) writer.WriteNullValue();
            else if (value is JSON)
            {
                writer.WriteStartObject();
                foreach (var field in ((JSON)value).fields)
                {
                    writer.WritePropertyName(field.Key);
                    Write(writer, field.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is string) writer.WriteStringValue((string)value);
            else if (value is bool) writer.WriteBooleanValue((bool)value);
            else if (value is float || value is double || value is decimal)
                writer.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            else if (value is IConvertible && !(value is char) && !(value is Enum))
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (value is IEnumerable)
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value) Write(writer, item);
                writer.WriteEndArray();
            }
            else writer.WriteStringValue(value.ToString());
        }
    }
}
