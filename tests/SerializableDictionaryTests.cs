/*
 * Round-trips serializable dictionaries through Unity's serialization callbacks, once keyed by a
 * component with int values and once with a string storage class.
 */
using TheStrive.DataClasses;
using TheStrive.Helper.Collision;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The dictionary goes to arrays and back, with and without a storage class.</summary>
    public class SerializableDictionaryTests : EngineTest
    {
        private class NameStorage : SerializableDictionary.Storage<string> { }

        [Fact]
        public void RoundTripsThroughItsArraysWithAndWithoutAStorageClass()
        {
            var relay = new GameObject("relay").AddComponent<TriggerEventRelay>();
            var plain = new TriggerEventRelayIntDictionary { [relay] = 3 };
            var stored = new SerializableDictionary<int, string, NameStorage> { [1] = "one", [2] = "two" };

            // OnBeforeSerialize copies the entries out and Clear empties the live dictionary, so
            // OnAfterDeserialize has to refill it from the copies alone.
            plain.OnBeforeSerialize();
            stored.OnBeforeSerialize();
            plain.Clear();
            stored.Clear();
            plain.OnAfterDeserialize();
            stored.OnAfterDeserialize();

            Assert.Equal(3, plain[relay]);
            Assert.Equal("one", stored[1]);
            Assert.Equal("two", stored[2]);
        }

        [Fact]
        public void WithoutMatchingArraysTheDictionaryKeepsItsContents()
        {
            var stored = new SerializableDictionary<int, string, NameStorage> { [1] = "one" };

            // OnBeforeSerialize never ran, so the arrays do not hold this entry, and the rebuild
            // must leave the entry in place.
            stored.OnAfterDeserialize();

            Assert.Equal("one", stored[1]);
        }
    }
}
