using System;
using System.Collections.Generic;
using UnityEngine;

namespace SharedCore {
    /// <summary>
    /// A dictionary the engine can serialize: its entries are kept in a key list and a value list, written from the
    /// dictionary before the engine serializes (or copies) it and read back into the dictionary after. Callers use the
    /// dictionary itself, through <see cref="dictionary"/> or the implicit conversion.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : ISerializationCallbackReceiver {
        [SerializeField]
        private List<TKey> keys = new List<TKey>();
        [SerializeField]
        private List<TValue> values = new List<TValue>();
        [NonSerialized]
        private Dictionary<TKey, TValue> _dictionary;

        public Dictionary<TKey, TValue> dictionary {
            get {
                if (_dictionary == null) {
                    OnAfterDeserialize();
                }
                return _dictionary;
            }
            set { _dictionary = value; }
        }

        public static implicit operator Dictionary<TKey, TValue>(SerializableDictionary<TKey, TValue> serializable) {
            return serializable == null ? null : serializable.dictionary;
        }

        public void OnBeforeSerialize() {
            // Not yet read back: the lists still hold the entries.
            if (_dictionary == null) {
                return;
            }
            keys.Clear();
            values.Clear();
            foreach (var pair in _dictionary) {
                keys.Add(pair.Key);
                values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize() {
            _dictionary = new Dictionary<TKey, TValue>();
            for (int i = 0; i < keys.Count && i < values.Count; i++) {
                _dictionary[keys[i]] = values[i];
            }
        }
    }
}
