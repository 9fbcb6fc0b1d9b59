namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Obvilin.Client;

    /// <summary>
    /// The extra fields of an observation or rule, each entry typed as its DetectorExtraFieldType.
    /// </summary>
    [Serializable]
    public class RDataBag
    {
        public RDataBag()
        {
            Entries = new RDataBagEntry[0];
        }

        public RDataBag(IDictionary<string, string> strings)
        {
            Entries = strings.Select(kv => new RDataBagEntryString { Name = kv.Key, Type = DetectorExtraFieldType.String, Value = kv.Value }).ToArray();
        }

        public RDataBagEntry[] Entries { get; set; }

        /// <summary>
        /// The value of the String entry called name, or null.
        /// </summary>
        public string StringValue(string name)
        {
            var entry = Entries.OfType<RDataBagEntryString>().FirstOrDefault(e => e.Name == name);
            return entry == null ? null : entry.Value;
        }

        public string GetOrDefault(string name)
        {
            return StringValue(name);
        }
    }

    [Serializable]
    public abstract class RDataBagEntry
    {
        public string Name { get; set; }
        public DetectorExtraFieldType Type { get; set; }
    }

    [Serializable]
    public class RDataBagEntryBoolean : RDataBagEntry, IRDataBagEntry<bool?>
    {
        public bool? Value { get; set; }
    }

    [Serializable]
    public class RDataBagEntryString : RDataBagEntry, IRDataBagEntry<string>
    {
        public string Value { get; set; }
    }

    [Serializable]
    public class RDataBagEntryInteger : RDataBagEntry, IRDataBagEntry<long?>
    {
        public long? Value { get; set; }
    }

    [Serializable]
    public class RDataBagEntryDateTimeUTC : RDataBagEntry, IRDataBagEntry<DateTime?>
    {
        public DateTime? Value { get; set; }
    }

    [Serializable]
    public class RDataBagEntryMultipleString : RDataBagEntry
    {
        public string[] Values { get; set; }
    }

    [Serializable]
    public class RDataBagEntryMultipleInteger : RDataBagEntry
    {
        public long[] Values { get; set; }
    }
}
