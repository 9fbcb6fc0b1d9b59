/*
 * Decides what access one role assignment grants to the session on a credential request, and
 * returns an endpoint descriptor for it. ResolveAccessAsync screens the request first. A missing
 * session gives an empty result, and a blocked admin id or a time outside the assignment's window
 * gives a rejection. A Superuser assignment maps straight to Admin; otherwise the assigned rule
 * sets are scanned, where a service match beats tag matches and tag matches beat a license group
 * match. The chosen role becomes a descriptor whose flags grow from None to ReadOnly to Admin, and
 * every step is logged under one source label.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

internal sealed class AccessResolver : CommandHandlerBase, IAuthorizer
{
    private readonly ILogger<AccessResolver> logger;

    public AccessResolver(ILogger<AccessResolver> logger)
    {
        this.logger = logger;
    }

    public string GetDisplayName()
    {
        return StringTable.GetPropertyName(-1584531783);
    }

    /// <summary>
    /// Binds a name and one AccessAssignment to a logger; the name is copied into every descriptor
    /// it builds and the assignment drives every decision.
    /// </summary>
    private sealed class ResolveContext
    {
        private readonly ILogger<AccessResolver> logger;

        private readonly string name;

        private readonly AccessAssignment context;

        public ResolveContext(string name, AccessAssignment context, ILogger<AccessResolver> logger)
        {
            this.logger = logger;
            this.name = name;
            this.context = context;
        }

        public string GetName()
        {
            return this.name;
        }

        public AccessAssignment GetContext()
        {
            return this.context;
        }

        public async Task<EndpointResult> ResolveAccessAsync(CredentialRequest request)
        {
            // Label passed as the first argument of every log call below, so all entries of one
            // resolution carry the same source.
            var source = StringTable.GetPropertyName(-1584532850);

            var session = request.Session;
            // Without a session there is nothing to match rules against, so the result wraps null
            // rather than a rejection.
            if (session == null)
            {
                this.logger.LogInformation(StringTable.GetPropertyName(-1584532783), source);
                return EndpointResult.From(null);
            }

            var role = this.GetContext();

            // The block list is checked before the time window, so a blocked admin is rejected and
            // logged even while its window is open.
            if (request.GetBlockList().IsBlocked(role.AdminId))
            {
                this.logger.LogInformation(StringTable.GetPropertyName(-1584532862), source, role.AdminId);
                return EndpointResult.Rejected();
            }

            // The assignment is valid only while NotAllowedFromTime <= now < NotAllowedUntilTime;
            // for a window from 08:00 to 17:00, a check at exactly 17:00 is rejected here, while
            // one at exactly 08:00 passes the next test.
            if (role.NotAllowedUntilTime <= DateTime.UtcNow)
            {
                return EndpointResult.Rejected();
            }

            if (role.NotAllowedFromTime > DateTime.UtcNow)
            {
                return EndpointResult.Rejected();
            }

            // Starts at None, so a session that matches no rule ends with the no-access descriptor
            // rather than an error.
            var adminRole = UserRole.None;
            var serviceId = session.GetId();
            // A session without a policy leaves both values null, so no tag rule can match it and
            // the logs below print the same StringTable placeholder.
            var licenseGroupId = session.GetPolicy()?.LicenseGroupId;
            var connectedTags = session.GetPolicy()?.ConnectedTags;

            var dateFormat = StringTable.GetPropertyName(-1584546882);
            this.logger.LogInformation(StringTable.GetPropertyName(-1584532920),
                source,
                role.AdminId,
                role.NotAllowedFromTime.ToString(dateFormat),
                role.NotAllowedUntilTime.ToString(dateFormat),
                DateTime.UtcNow.ToString(dateFormat),
                role.Description);

            this.logger.LogInformation(StringTable.GetPropertyName(-1584532024),
                source,
                serviceId,
                licenseGroupId.HasValue ? licenseGroupId.Value.ToString() : StringTable.GetPropertyName(-1584532046));

            this.logger.LogInformation(StringTable.GetPropertyName(-1584532095),
                source,
                serviceId,
                connectedTags == null
                    ? StringTable.GetPropertyName(-1584532046)
                    : string.Join(StringTable.GetPropertyName(-1584589555),
                        connectedTags.Select(t => string.Format(StringTable.GetPropertyName(-1584532793), t.TagId, t.Name))));

            // A Superuser assignment bypasses the rule sets entirely and resolves to Admin.
            if (role.AssignedRole == UserRole.Superuser)
            {
                adminRole = UserRole.Admin;
                this.logger.LogInformation(StringTable.GetPropertyName(-1584532111), source);
            }
            else
            {
                // to keeps the last matching service rule, tags collects the modes of all matching
                // tag rules as a set so equal modes collapse, and assignment keeps the last
                // matching license group rule.
                var to = (UserRole?)null;
                var tags = ImmutableHashSet<UserRole>.Empty;
                UserRole? assignment = null;
                var hasLicenseGroup = false;
                foreach (var rule in role.AssignedRuleSets)
                {
                    this.logger.LogInformation(StringTable.GetPropertyName(-1584532189),
                        source, rule.Kind, rule.DeviceId, rule.Mode);

                    switch (rule.Kind)
                    {
                        case DescriptorKind.Service:
                            if (rule.DeviceId == serviceId)
                            {
                                to = rule.Mode;
                                this.logger.LogInformation(StringTable.GetPropertyName(-1584532255), source, rule.Mode);
                            }

                            break;

                        // A tag rule applies when the session's policy lists a tag whose TagId
                        // equals the rule's DeviceId, unless the session id appears in the rule's
                        // Tags, which opts it out.
                        case DescriptorKind.Tag:
                            if (!rule.Tags.Contains(serviceId) && connectedTags != null && connectedTags.Any(t => t.TagId == rule.DeviceId))
                            {
                                tags = tags.Add(rule.Mode);
                                this.logger.LogInformation(StringTable.GetPropertyName(-1584532306), source, rule.DeviceId, rule.Mode);
                            }

                            break;

                        // Matches on the policy's license group id; as with tag rules, a session
                        // id listed in rule.Tags is skipped.
                        case DescriptorKind.LicenseGroup:
                            if (licenseGroupId == rule.DeviceId && !rule.Tags.Contains(serviceId))
                            {
                                hasLicenseGroup = true;
                                assignment = rule.Mode;
                                this.logger.LogInformation(StringTable.GetPropertyName(-1584532379), source, rule.DeviceId, rule.Mode);
                            }

                            break;

                        // Any other kind aborts the whole resolution with an exception instead of
                        // skipping the rule.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Precedence: a service rule wins outright, and tag modes count only when a
                // license group rule also matched. A license group rule applies alone only when no
                // tags qualified, so tags without a license group match leave the role at None.
                if (to != null)
                {
                    adminRole = to.Value;
                    this.logger.LogInformation(StringTable.GetPropertyName(-1584532467), source, adminRole);
                }
                else if (!tags.IsEmpty && hasLicenseGroup)
                {
                    if (tags.Count == 1)
                    {
                        adminRole = tags.First();
                        this.logger.LogInformation(StringTable.GetPropertyName(-1584531512), source, adminRole);
                    }
                    else
                    {
                        // With several distinct tag modes, AssignedAdminRoleSelect picks the
                        // lowest or highest by the enum's underlying value.
                        adminRole = role.AssignedAdminRoleSelect == AdminRoleSelect.Minimum ? tags.Min() : tags.Max();
                        this.logger.LogInformation(StringTable.GetPropertyName(-1584531570), source, role.AssignedAdminRoleSelect, adminRole);
                    }
                }
                else if (assignment != null)
                {
                    adminRole = assignment.Value;
                    this.logger.LogInformation(StringTable.GetPropertyName(-1584531622), source, adminRole);
                }
            }

            // Each role maps to a descriptor carrying this context's name, five flags, the role
            // and ResolveAccessAsync itself. None sets no flag, ReadOnly sets only the first, and
            // Admin sets the first four.
            switch (adminRole)
            {
                case UserRole.None:
                    this.logger.LogInformation(StringTable.GetPropertyName(-1584531730), source);
                    return EndpointResult.From(new EndpointDescriptor(this.GetName(), false, false, false, false, false, UserRole.None, this.ResolveAccessAsync));

                case UserRole.ReadOnly:
                    this.logger.LogInformation(StringTable.GetPropertyName(-1584531761), source);
                    return EndpointResult.From(new EndpointDescriptor(this.GetName(), true, false, false, false, false, UserRole.ReadOnly, this.ResolveAccessAsync));

                case UserRole.Admin:
                    this.logger.LogInformation(StringTable.GetPropertyName(-1584531760), source);
                    return EndpointResult.From(new EndpointDescriptor(this.GetName(), true, true, true, true, false, UserRole.Admin, this.ResolveAccessAsync));

                // Any other role value, such as one coming from a rule's Mode, throws here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
