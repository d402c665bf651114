// Stand-in for the JSON library (namespace JSON): fields marked [JSONItem(key, type)] are filled
// from the JSON object's keys, on System.Text.Json.
using System;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace JSON
{
    /// <summary>Marks a field filled from the JSON value of key, read as type.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class JSONItemAttribute : Attribute
    {
        public string Key { get; }
        public Type Type { get; }

        public JSONItemAttribute(string key, Type type)
        {
            Key = key;
            Type = type;
        }
    }

    public static class JSONSerialize
    {
        /// <summary>A new T whose marked fields take the values of their keys in the JSON object
        /// text; a key left out keeps the field's default.</summary>
        public static T Deserialize<T>(string text) where T : new()
        {
            var result = new T();
            using JsonDocument doc = JsonDocument.Parse(text);
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var item = f.GetCustomAttribute<JSONItemAttribute>();
                if (item == null || !doc.RootElement.TryGetProperty(item.Key, out JsonElement value)) continue;
                object v = value.Deserialize(item.Type);
                f.SetValue(result, v == null ? null : Convert.ChangeType(v, f.FieldType, CultureInfo.InvariantCulture));
            }
            return result;
        }
    }
}
