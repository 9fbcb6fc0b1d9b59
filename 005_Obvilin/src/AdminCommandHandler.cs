using System;
using System.Threading.Tasks;

/// <summary>
/// Handles the administrative command by describing an endpoint that is restricted to administrators.
/// </summary>
internal sealed class AdminCommandHandler : CommandHandlerBase, IAuthorizer
{
    public AdminCommandHandler()
    {
    }

    public Task<EndpointResult> HandleCommand(string commandName, string scope, CredentialRequest request)
    {
        // The same string id serves as CommandName and descriptor name, so all three uses must
        // change together.
        if (commandName == StringTable.GetPropertyName(-1584535411))
        {
            AdminGrantBuilder builder = new AdminGrantBuilder();
            return builder.BuildGrant(request);
        }
        // Other command names yield a null Task, not a completed one, so callers must check before
        // awaiting.
        return null;
    }

    public string CommandName => StringTable.GetPropertyName(-1584535411);

    private sealed class AdminGrantBuilder
    {
        public AdminGrantBuilder()
        {
        }

        public Task<EndpointResult> BuildGrant(CredentialRequest request)
        {
            // The descriptor restricts use to UserRole.Admin and passes BuildGrant itself as its
            // handler.
            return Task.FromResult(EndpointResult.From(new EndpointDescriptor(StringTable.GetPropertyName(-1584535411), true, false, false, false, true, UserRole.Admin, new Func<CredentialRequest, Task<EndpointResult>>(BuildGrant))));
        }
    }
}
