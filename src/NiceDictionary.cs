/*
 * Dictionary subclass whose Add and indexer give friendlier failures. A duplicate Add is logged
 * and skipped instead of throwing, and reading a missing key throws NiceKeyNotFoundException with
 * a message from MakeMessage that samples the existing keys. These members use new rather than
 * override, so this behaviour applies only through a NiceDictionary reference; calls through
 * Dictionary or IDictionary reach the base members.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

public class NiceDictionary<TKey, TVal> : Dictionary<TKey, TVal>
{
    public NiceDictionary()
    {
    }

    public NiceDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
    {
    }

    public NiceDictionary(IDictionary<TKey, TVal> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer)
    {
    }

    public string MakeMessage(string key)
    {
        string text = string.Empty;
        foreach (TKey x in base.Keys)
        {
            text = text + x.ToString() + ", ";
            // Stops once the sample passes 100 characters, after appending the whole key that
            // crossed the limit. With keys "alpha" and "beta" the list reads "alpha, beta, ",
            // trailing separator included.
            if (text.Length > 100)
            {
                break;
            }
        }
        return string.Concat(new object[]
        {
            "The key '",
            key,
            "' was not found in the dictionary with ",
            base.Keys.Count,
            " keys. Some are: ",
            text
        });
    }

    public new void Add([NotNull] TKey key, TVal val)
    {
        if (base.ContainsKey(key))
        {
            Log.Error("Already contains this key {0}, here are some others: {1}", new object[]
            {
                key,
                base.Keys.ToString()
            });
            return;
        }
        base.Add(key, val);
    }

    public new TVal this[TKey key]
    {
        get
        {
            TVal result;
            try
            {
                result = base[key];
            }
            catch (KeyNotFoundException ex)
            {
                throw new NiceKeyNotFoundException<TKey>(key, this.MakeMessage(key.ToString()), ex.InnerException);
            }
            return result;
        }
        set
        {
            try
            {
                base[key] = value;
            }
            catch (KeyNotFoundException ex)
            {
                throw new NiceKeyNotFoundException<TKey>(key, this.MakeMessage(key.ToString()), ex.InnerException);
            }
        }
    }
}
