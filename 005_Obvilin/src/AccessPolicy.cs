using System;
using System.Collections.Generic;

/// <summary>
/// What the account says about this service's place in it: the account-wide name, the license
/// group and the tags the service is connected to.
/// </summary>
internal sealed class AccessPolicy
{
    public AccessPolicy(string accountWideName, Guid? licenseGroupId, IReadOnlyList<PolicyTag> connectedTags)
    {
        AccountWideName = accountWideName;
        LicenseGroupId = licenseGroupId;
        ConnectedTags = connectedTags;
    }

    public string AccountWideName { get; }

    public Guid? LicenseGroupId { get; }

    public IReadOnlyList<PolicyTag> ConnectedTags { get; }

    internal sealed class PolicyTag
    {
        public PolicyTag(Guid tagId, string name)
        {
            TagId = tagId;
            Name = name;
        }

        public Guid TagId { get; }

        public string Name { get; }
    }
}
