/*
 * Admin contract for a cache of string rename terms held as key/value pairs. It can read all
 * terms, check whether a key exists, add a term, replace a pair or remove a term by key.
 */
using System.Collections.Generic;

namespace Valrarix.Api.Interfaces
{
    internal interface IRenameTermsCacheAdmin : IMemoryTableCacheAdmin<KeyValuePair<string, string>>
    {
        Dictionary<string, string> GetAll();
        bool KeyExists(string key);
        void Add(KeyValuePair<string, string> toAdd);
        void Update(KeyValuePair<string, string> oldKeyValuePair, KeyValuePair<string, string> newKeyValuePair);
        void Remove(string key);
    }
}
