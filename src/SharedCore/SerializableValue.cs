/*
 * Keeps a value of T together with a json string that Unity serializes, while the live value sits
 * in a non-serialized ReferenceValue wrapper rebuilt lazily from that json. Reading Value parses
 * json when the wrapper is missing or holds null. Setting Value or calling Save rewrites json from
 * the wrapper. Load keeps the new json only when parsing succeeds.
 */
using System;
using UnityEngine;

namespace SharedCore {
    /// <summary>
    ///  Serializable File Value, on GetValue and SetValue it will autosave the value of this to json with, <typeparamref name="T"/> sets the underlying type
    /// </summary>
    [Serializable]
    public class SerializableValue<T> {
        [SerializeField]
        private string json;
        [NonSerialized]
        protected ReferenceValue<T> _value;

        public T Value {
            get {
                if (_value == null) {
                    _value = new ReferenceValue<T>();
                    if (!string.IsNullOrEmpty(json)) {
                        TryLoadFromJsonString(json);
                    }
                }
                // A wrapper holding null is parsed again on every get while json is non-empty, so
                // json whose value comes back null is reparsed on each read.
                if (_value.Value == null && !string.IsNullOrEmpty(json)) {
                    TryLoadFromJsonString(json);
                }
                return _value.Value;
            }
            set {
                if (_value == null) {
                    _value = new ReferenceValue<T>();
                }
                _value.Value = value;
                json = _value.ToJson();
            }
        }

        public bool Load(string newJsonValue) {
            if (TryLoadFromJsonString(newJsonValue)) {
                json = newJsonValue;
                return true;
            }
            return false;
        }

        public string Save() {
            if (_value == null) {
                _value = new ReferenceValue<T>();
            }
            json = _value.ToJson();
            return json;
        }


        /// <summary>
        /// Never throws: a parse failure or a null result leaves a fresh empty wrapper, so _value
        /// is never null afterwards, and only a failure returns false.
        /// </summary>
        private bool TryLoadFromJsonString(string jsonToLoad) {
            try {
                _value = jsonToLoad.FromJson<ReferenceValue<T>>();
                if (_value == null) {
                    _value = new ReferenceValue<T>();
                }
                return true;
            } catch {
                _value = new ReferenceValue<T>();
                return false;
            }
        }

    }
}
