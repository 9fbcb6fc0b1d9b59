using System;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Repository
{
    /// <summary>
    /// One local blacklist row as the repositories hand it out: its ID, its range and description.
    /// </summary>
    public class ListEntryInfo
    {
        public ListEntryInfo(Guid id, IPRange ipRange, string description)
        {
            ID = id;
            IPRange = ipRange;
            Description = description;
        }

        public Guid ID { get; private set; }
        public IPRange IPRange { get; private set; }
        public string Description { get; private set; }
    }
}
