using Obvilin.Client.LocalDatabase;
using Obvilin.ProviderInterface;
using System;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// Immutable once constructed; a range is required.
    /// </summary>
    public class WhitelistItemViewModel
    {
        private readonly Guid _id;
        private readonly IPRange _range;
        private readonly DBType _dbType;
        private readonly string _description;

        public enum DBType
        {
            Single,
            Range
        }

        public WhitelistItemViewModel(Guid id, IPRange range, DBType dbType, string description)
        {
            // A non-null range ensures IP never dereferences null.
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            _id = id;
            _range = range;
            _dbType = dbType;
            _description = description;
        }

        public DBType Type { get { return _dbType; } }

        public Guid ID { get { return _id; } }
        public IPRange Range { get { return _range; } }
        public string IP { get { return _range.ToString(); } }

        /// <summary>
        /// A null description is exposed as an empty string.
        /// </summary>
        public string Description { get { return _description ?? String.Empty; } }

        /// <summary>
        /// Tries to parse the "ip" parameter; from a single IP address to a complex IPv6-CIDR expression; into an IPAddressRange-derived class. TryParse attempts to instantiate the appropriate derived class of the universal IPAddressRange class. If unable to convert it to any of the types, it returns null. If the return is not null, the "id" received is attributed to the DB Type's "ID" property. The settings are therefore from the ip and id parameters only. The type will be computed from the ip parameter, the description from the description parameter.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ip"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static WhitelistItemViewModel TryParse(Guid id, string ip, string description)
        {
            IPRangeParseAttempt parsed;
            IPRange ipa;
            // Any result other than Failed is accepted. IPAddress maps to Single, and
            // every other successful result maps to Range.
            parsed = IPRange.TryParse(ip, out ipa);

            if (parsed != IPRangeParseAttempt.Failed)
            {
                var newItem = new WhitelistItemViewModel(id, ipa, parsed == IPRangeParseAttempt.IPAddress ? WhitelistItemViewModel.DBType.Single : WhitelistItemViewModel.DBType.Range, description);
                return newItem;
            }
            else
            {
                return null;
            }
        }
    }
}
