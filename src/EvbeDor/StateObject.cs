using System.Collections.Generic;
using System.Linq;

namespace EvbeDor
{
    /// <summary>A piece of the player's saved state: written with ToDict, read back with FromDict.</summary>
    public class StateObject
    {
        /// <summary>The meta record this state refers to, looked up once and kept.</summary>
        public MBaseObject _ref;

        public virtual Dictionary<string, object> ToDict()
        {
            return new Dictionary<string, object>();
        }

        public virtual void FromDict(DictionaryExtended info)
        {
            // New data may name another meta record.
            _ref = null;
        }

        public virtual string GetFileName()
        {
            return GetType().Name;
        }

        /// <summary>The saved form of a list of states.</summary>
        public static object[] ToList<T>(IEnumerable<T> states) where T : StateObject
        {
            return states.Select(s => (object)s.ToDict()).ToArray();
        }

        /// <summary>A list of states read back from its saved form under the key; empty when there is none.</summary>
        public static List<T> FromList<T>(DictionaryExtended info, string key) where T : StateObject, new()
        {
            return (info.Get<object[]>(key) ?? new object[0]).Select(o =>
            {
                T state = new T();
                state.FromDict(new DictionaryExtended(o as Dictionary<string, object>));
                return state;
            }).ToList();
        }
    }
}
