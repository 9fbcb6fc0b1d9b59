using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Extensions.Logging;

/// <summary>
/// A way for a console to gain access to this service (local admin port, assigned admins,
/// authenticator codes): each turns a credential request into an endpoint result.
/// </summary>
internal interface IAuthorizer
{
}

internal abstract class CommandHandlerBase
{
}

internal abstract class ProviderBase
{
}

/// <summary>
/// One started authentication (for example an authenticator code check) for one user.
/// </summary>
internal abstract class AuthenticatorBase
{
}

internal interface IProvider<T>
{
    void SetContext(T context);
}

/// <summary>
/// What an authorizer sees of a console asking for access: its connection, the service session,
/// the admins that are blocked, and a logger.
/// </summary>
internal sealed class CredentialRequest
{
    private readonly ConnectionInfo connection;
    private readonly AdminBlockList blockList;
    private readonly ILogger logger;

    public CredentialRequest(ConnectionInfo connection, ClientSession session, AdminBlockList blockList, ILogger logger)
    {
        this.connection = connection;
        Session = session;
        this.blockList = blockList;
        this.logger = logger;
    }

    public ClientSession Session { get; }

    public ConnectionInfo GetConnection() => connection;

    public AdminBlockList GetBlockList() => blockList;

    public ILogger GetLogger() => logger;
}

/// <summary>
/// The remote and local endpoints of a console's connection, once it is established.
/// </summary>
public sealed class ConnectionInfo
{
    public ConnectionInfo((IPEndPoint, IPEndPoint)? endpoints)
    {
        Endpoints = endpoints;
    }

    public (IPEndPoint, IPEndPoint)? Endpoints { get; }

    public bool IsEstablished() => Endpoints.HasValue;
}

internal sealed class AdminBlockList
{
    private readonly HashSet<Guid> blocked;

    public AdminBlockList(IEnumerable<Guid> blocked)
    {
        this.blocked = new HashSet<Guid>(blocked);
    }

    public bool IsBlocked(Guid adminId) => blocked.Contains(adminId);
}

/// <summary>
/// An authorizer's answer: the endpoint granted (null: none from this authorizer), or a
/// rejection that ends the search.
/// </summary>
internal sealed class EndpointResult
{
    private readonly EndpointDescriptor descriptor;
    private readonly bool rejected;

    private EndpointResult(EndpointDescriptor descriptor, bool rejected)
    {
        this.descriptor = descriptor;
        this.rejected = rejected;
    }

    public static EndpointResult From(EndpointDescriptor descriptor) => new EndpointResult(descriptor, false);

    public static EndpointResult Rejected() => new EndpointResult(null, true);

    public EndpointDescriptor GetDescriptor() => descriptor;

    public bool IsRejected() => rejected;
}

internal enum AdminRoleSelect
{
    Minimum,
    Maximum,
}

/// <summary>
/// One admin's access to this service as the account assigns it: when it holds, the role it
/// grants outright, and the rules that grant a role by service, tag or license group.
/// </summary>
internal sealed class AccessAssignment
{
    public Guid AdminId { get; set; }
    public DateTime NotAllowedFromTime { get; set; }
    public DateTime NotAllowedUntilTime { get; set; }
    public string Description { get; set; }
    public UserRole AssignedRole { get; set; }
    public IReadOnlyList<AccessRule> AssignedRuleSets { get; set; }
    public AdminRoleSelect AssignedAdminRoleSelect { get; set; }

    internal sealed class AccessRule
    {
        public DescriptorKind Kind { get; set; }
        public Guid DeviceId { get; set; }
        public UserRole Mode { get; set; }
        public IReadOnlyCollection<Guid> Tags { get; set; }
    }
}

internal static class PortParser
{
    /// <summary>
    /// The port of a local endpoint; with loopbackOnly, null unless the address is a loopback one.
    /// The second item is the listen port the service elected.
    /// </summary>
    public static (int, int?)? Parse(IPEndPoint endPoint, bool loopbackOnly)
    {
        if (endPoint == null || (loopbackOnly && !IPAddress.IsLoopback(endPoint.Address)))
        {
            return null;
        }
        return (endPoint.Port, ListenPortResolver.GetListenPort());
    }
}

internal static class PortPolicy
{
    /// <summary>
    /// Admin access is for connections to the port next to the listen port.
    /// </summary>
    public static bool IsAllowed(int port, int? listenPort)
    {
        return listenPort.HasValue && port == listenPort.Value + 1;
    }
}
