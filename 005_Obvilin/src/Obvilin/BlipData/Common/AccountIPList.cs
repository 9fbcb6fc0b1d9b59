using System;
using System.Collections.Generic;

using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.Common
{
    /// <summary>
    /// Persisted information about an account or IP based list.
    /// </summary>
    public class AccountIPList : ShapeBase, IEquatable<AccountIPList>, IShape<AccountIPList, Guid>, IKeyed<Guid>, INamedShape
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountIPList"/> class.
        /// </summary>
        /// <param name="managedListID">A GUID that identifies the managed list.</param>
        /// <param name="licenseGroupID">A GUID that identifies the parent license group, if any.</param>
        /// <param name="listType">The type of the list.</param>
        /// <param name="participation">The participation value of the list.</param>
        /// <param name="opt">The opt value of the list.</param>
        /// <param name="accountIPListName">The name of the list.</param>
        public AccountIPList(Guid managedListID, Guid? licenseGroupID, string listType, string participation, string opt, string accountIPListName)
        {
            // Values are stored as given; null strings and a null license group are accepted
            // without checks.
            this.ManagedListID = managedListID;
            this.LicenseGroupID = licenseGroupID;
            this.ListType = listType;
            this.Participation = participation;
            this.Opt = opt;
            this.AccountIPListName = accountIPListName;
        }

        /// <summary>
        /// Gets the ID of the managed list.
        /// </summary>
        public Guid ManagedListID { get; }

        /// <summary>
        /// Gets the ID of the license group.
        /// </summary>
        public Guid? LicenseGroupID { get; }

        /// <summary>
        /// Gets the type of the list.
        /// </summary>
        public string ListType { get; }

        /// <summary>
        /// Gets the participation value of the list.
        /// </summary>
        public string Participation { get; }

        /// <summary>
        /// Gets the opt value of the list.
        /// </summary>
        public string Opt { get; }

        /// <summary>
        /// Gets the name of the list.
        /// </summary>
        public string AccountIPListName { get; }

        /// <inheritdoc />
        public static Func<AccountIPList, Guid> ShapeKeySelector { get; } = sh => sh.ManagedListID;

        /// <inheritdoc />
        public Guid ShapeKey => this.ManagedListID;

        /// <summary>
        /// Gets the protocol-level name of the shape.
        /// </summary>
        internal static String ShapeName { get; } = "AccountIPList";

        /// <inheritdoc />
        internal static IEnumerable<String> EnumerateSubItems()
        {
            yield return @"ManagedListID";
            yield return @"LicenseGroupID";
            yield return @"ListType";
            yield return @"Participation";
            yield return @"Opt";
            yield return @"AccountIPListName";
        }

        /// <inheritdoc />
        public override bool Equals(Object obj)
        {
            // Anything that is not an AccountIPList, including null, is unequal.
            if(!(obj is AccountIPList val))
            {
                return false;
            }
            else
            {
                return this.Equals(val);
            }
        }

        /// <inheritdoc />
        public static Boolean operator ==(AccountIPList a, AccountIPList b)
        {
            // Two null references compare equal, and null never equals an instance; Equals is
            // called only when both sides are non-null.
            if (!(a is null) && !(b is null))
            {
                return a.Equals(b);
            }
            else
            {
                return a is null && b is null;
            }
        }

        /// <inheritdoc />
        public static Boolean operator !=(AccountIPList a, AccountIPList b)
        {
            return !(a == b);
        }

        /// <inheritdoc />
        public Boolean Equals(AccountIPList other)
        {
            if (this.ManagedListID == other.ManagedListID &&
                this.LicenseGroupID == other.LicenseGroupID &&
                this.ListType == other.ListType &&
                this.Participation == other.Participation &&
                this.Opt == other.Opt &&
                this.AccountIPListName == other.AccountIPListName)
            {
                return true;
            }
            return false;
        }
    }
}
