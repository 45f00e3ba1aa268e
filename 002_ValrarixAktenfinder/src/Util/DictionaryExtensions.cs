/*
 * Moves a dictionary value to a new key. The lookup of the old key happens before the removal, so
 * a missing old key leaves the dictionary unchanged, and an existing value under the new key is
 * overwritten.
 */
using System.Collections.Generic;

namespace Valrarix.Aktenfinder.Util
{
    public static class DictionaryExtensions
    {
        public static void RenameKey<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey fromKey, TKey toKey)
        {
            TValue value = dic[fromKey];
            dic.Remove(fromKey);
            dic[toKey] = value;
        }
    }
}
