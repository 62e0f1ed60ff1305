/*
 * Small dictionary helpers. GetOrAdd returns a stored value, or stores a fallback and returns it.
 * FindKeyValuePair returns the first entry that matches a predicate. CreateIgnoreCaseDictionary
 * copies a JObject or a string-keyed dictionary into a case-insensitive NiceDictionary.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public static class DictionaryExtensions
{
    public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
        TValue result;
        dictionary.TryGetValue(key, out result);
        // A missing key and a key stored with a null value both take this branch, so a null entry
        // is overwritten with defaultValue.
        if (result == null)
        {
            result = defaultValue;
            dictionary[key] = defaultValue;
        }
        return result;
    }

    public static KeyValuePair<TKey, TValue>? FindKeyValuePair<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
    {
        foreach (KeyValuePair<TKey, TValue> obj in dictionary)
        {
            if (predicate(obj))
            {
                return new KeyValuePair<TKey, TValue>?(obj);
            }
        }
        // The result is nullable, so no match returns null, which stays distinct from a found
        // entry whose key and value are defaults.
        return null;
    }

    public static NiceDictionary<string, object> CreateIgnoreCaseDictionary(this object dict)
    {
        // Keys differing only in case make this copy throw. Config read through Newtonsoft comes as JObject.
        var jObject = dict as JObject;
        return new NiceDictionary<string, object>(jObject != null ? jObject.ToObject<Dictionary<string, object>>() : (IDictionary<string, object>)dict, StringComparer.OrdinalIgnoreCase);
    }
}
