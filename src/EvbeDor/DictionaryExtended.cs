using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace EvbeDor
{
    /// <summary>
    /// A dictionary read back from JSON or a save file; Get converts the stored value to the asked type and gives
    /// the type's default for a missing key.
    /// </summary>
    public class DictionaryExtended
    {
        private readonly Dictionary<string, object> m_dictionary;

        public DictionaryExtended(Dictionary<string, object> dictionary)
        {
            m_dictionary = dictionary ?? new Dictionary<string, object>();
        }

        public bool ContainsKey(string key)
        {
            return m_dictionary.ContainsKey(key);
        }

        public IEnumerable<string> Keys
        {
            get { return m_dictionary.Keys; }
        }

        public T Get<T>(string key)
        {
            object value;
            return m_dictionary.TryGetValue(key, out value) ? Convert<T>(value) : default(T);
        }

        internal static T Convert<T>(object value)
        {
            if (value == null || value is T)
            {
                return value == null ? default(T) : (T)value;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The same reading for the values of an ISerializable constructor.</summary>
    public class SerializationInfoExtended
    {
        private readonly SerializationInfo m_info;

        public SerializationInfoExtended(SerializationInfo info)
        {
            m_info = info;
        }

        public T Get<T>(string key)
        {
            foreach (SerializationEntry entry in m_info)
            {
                if (entry.Name == key)
                {
                    return DictionaryExtended.Convert<T>(entry.Value);
                }
            }
            return default(T);
        }
    }
}
