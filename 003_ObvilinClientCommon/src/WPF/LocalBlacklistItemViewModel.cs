namespace Obvilin.ClientCommon.WPF
{
    using System;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// One row of the local blacklist: a single address or a range, with its description.
    /// </summary>
    public class LocalBlacklistItemViewModel
    {
        public enum DBType
        {
            IP,
            Range
        }

        private static IIPLinkHandler _ipLinkHandler;

        private readonly Guid _id;
        private readonly IPRange _range;
        private readonly DBType _type;
        private readonly string _description;

        public LocalBlacklistItemViewModel(Guid id, IPRange range, DBType type, string description)
        {
            _id = id;
            _range = range;
            _type = type;
            _description = description;
        }

        /// <summary>
        /// The handler the rows' IP links use.
        /// </summary>
        public static void SetIPLinkHandler(IIPLinkHandler ipLinkHandler)
        {
            _ipLinkHandler = ipLinkHandler;
        }

        public Guid ID { get { return _id; } }
        public IPRange Range { get { return _range; } }
        public DBType Type { get { return _type; } }
        public string IP { get { return _range.ToString(); } }
        public string Description { get { return _description ?? String.Empty; } }

        /// <summary>
        /// The address, then a tab and the description when there is one: the form a paste reads
        /// back.
        /// </summary>
        public override string ToString()
        {
            return String.IsNullOrEmpty(_description) ? IP : IP + "\t" + _description;
        }
    }
}
