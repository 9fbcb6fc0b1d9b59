/*
 * Defines two immutable MessagePack messages, one carrying a license group identifier and its name
 * and one carrying a list of licenses. Integer keys fix each member's serialized position, and
 * values are set only through the constructors.
 */
using System;
using System.Collections.Generic;
using MessagePack;

#pragma warning disable CS8618 // Non-nullable property 'LicenseGroupID' must contain a value when exiting constructor. Consider declaring the property as nullable.

		[MessagePackObject(false)]
    public sealed class PayloadInfo : MessageBase2
    {
        [Key(0)]
        public Guid LicenseGroupID { get; }

        [Key(1)]
        public string GroupName { get; }

        /// <summary>
        /// The arguments map by position: a fills key 0 and b fills key 1, with no null check.
        /// </summary>
        public PayloadInfo(Guid a, string b)
        {
            LicenseGroupID = a;
            GroupName = b;
        }
    }

		[MessagePackObject(false)]
    public sealed class LicenseList : ServiceMessage
    {
        [Key(0)]
        public IReadOnlyList<License> Licenses { get; }

        public LicenseList(IReadOnlyList<License> a)
        {
            // The list reference is stored as given, so the caller and this message share it.
            Licenses = a;
        }
    }
#pragma warning restore CS8618 // Non-nullable property 'LicenseGroupID' must contain a value when exiting constructor. Consider declaring the property as nullable.
