/*
 * A Dictionary that Unity can serialize: before serialization it copies its entries into two
 * parallel arrays, and after deserialization it rebuilds itself from them and drops the arrays.
 * The abstract base does the copying, while GetValue and SetValue decide how a value sits in its
 * array slot, either directly or wrapped in a Storage object that holds it in data. The two closed
 * classes at the top fix key and value types so the serializer sees a concrete, non-generic type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TheStrive.Helper.Collision;
using UnityEngine;

namespace TheStrive.DataClasses
{
    [Serializable] public class TriggerEventRelayIntDictionary : SerializableDictionary<TriggerEventRelay, int> {}
    [Serializable] public class TriggerEventRelayScreenTransitionDictionary : SerializableDictionary<TriggerEventRelay, ScreenTransition> {}
    
    /// <summary>
    /// Serializes the dictionary to an array and back.
    /// Serializing dictionaries is required, as they don't show up in the unity debugger.
    /// </summary>
    public abstract class SerializableDictionaryBase<TKey, TValue, TValueStorage> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Parallel to m_values: the value for m_keys[i] is at index i. Filled only around
        /// serialization.
        /// </summary>
        [SerializeField] private TKey[] m_keys;
        [SerializeField] private TValueStorage[] m_values;

        protected abstract void SetValue(TValueStorage[] storage, int i, TValue value);
        protected abstract TValue GetValue(TValueStorage[] storage, int i);

        public SerializableDictionaryBase()
        {
        }

        /// <summary>
        /// Copies the dictionary on creation
        /// </summary>
        /// <param name="dict"> The dictionary to copy from </param>
        public SerializableDictionaryBase(IDictionary<TKey, TValue> dict) : base(dict.Count)
        {
            foreach (KeyValuePair<TKey, TValue> pair in dict)
            {
                // The indexer rather than Add, so keys this dictionary's comparer sees as equal
                // overwrite instead of throwing.
                this[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Used by .NET serialization of the Dictionary base, not by Unity's array path.
        /// </summary>
        protected SerializableDictionaryBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Copies the dictionary to overwrite the current dictionary
        /// </summary>
        /// <param name="dict"></param>
        public void CopyFrom(IDictionary<TKey, TValue> dict)
        {
            Clear();
            foreach (KeyValuePair<TKey, TValue> pair in dict)
            {
                this[pair.Key] = pair.Value;
            }
        }

        public void OnAfterDeserialize()
        {
            // If either array is missing or their lengths differ, the current contents are kept
            // unchanged.
            if (m_keys != null 
                && m_values != null 
                && m_keys.Length == m_values.Length)
            {
                Clear();
                var numKeys = m_keys.Length;
                for (int i = 0; i < numKeys; i++)
                {
                    // A duplicated key keeps its last value; a null key makes the Dictionary
                    // indexer throw.
                    this[m_keys[i]] = GetValue(m_values, i);
                }

                // Nulling the arrays means they exist only between a serialize and the next
                // deserialize, not beside the live entries.
                m_keys = null;
                m_values = null;
            }
        }

        public void OnBeforeSerialize()
        {
            // Array order follows the dictionary's enumeration, so index i pairs each key with its
            // value.
            var numKeys = Count;
            m_keys = new TKey[numKeys];
            m_values = new TValueStorage[numKeys];

            int i = 0;
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                m_keys[i] = pair.Key;
                SetValue(m_values, i, pair.Value);
                ++i;
            }
        }
    }

    /// Serializer for dictionaries with common types as values
    /// Common types are UnityEngine.Object derived, string, int, bool, float
    public class SerializableDictionary<TKey, TValue> : SerializableDictionaryBase<TKey, TValue, TValue>
    {
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dict) : base(dict)
        {
        }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        protected override TValue GetValue(TValue[] storage, int i)
        {
            return storage[i];
        }

        protected override void SetValue(TValue[] storage, int i, TValue value)
        {
            storage[i] = value;
        }
    }

    //Has to be overridden because unity doesn't draw nested generics with unity fields
    public class SerializableDictionary<TKey, TValue, TValueStorage> : SerializableDictionaryBase<TKey, TValue, TValueStorage>
        where TValueStorage : SerializableDictionary.Storage<TValue>, new()
    {
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dict) : base(dict)
        {
        }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        protected override TValue GetValue(TValueStorage[] storage, int i)
        {
            return storage[i].data;
        }

        protected override void SetValue(TValueStorage[] storage, int i, TValue value)
        {
            // Each value gets a fresh wrapper, so no two slots share one.
            storage[i] = new TValueStorage {data = value};
        }
    }
}
