/*
 * String key and value settings store: read all pairs or all keys, get one value with a
 * caller-supplied default, set one or many values, and remove one key or all keys.
 */
namespace Obvilin.ClientCommon.Core
{
    using System.Collections.Generic;

    internal interface IProviderKeyValueSettings
    {
        IReadOnlyDictionary<string, string> AllKeysAndValues { get; }
        IReadOnlyList<string> AllKeys { get; }
        string GetValue(string key, string defaultValue);
        void SetValue(string key, string value);
        void SetValues(IReadOnlyDictionary<string, string> multipleValues);
        void RemoveKey(string key);
        void RemoveAllKeys();
    }
}
