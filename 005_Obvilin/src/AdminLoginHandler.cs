using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

internal sealed class AdminLoginHandler : CommandHandlerBase, IAuthorizer
{
	public Task<EndpointResult> HandleRequest(string route, string argument, CredentialRequest request)
	{
		if (route == StringTable.GetPropertyName(-1584533297))
		{
			var check = new AdminCheck();
			return check.CheckAsync(request);
		}
		// Returning null rather than a task signals that this handler does not own the route.
		return null;
	}

	private static (int, int?)? ParseEndPoint(IPEndPoint endPoint)
	{
		return PortParser.Parse(endPoint, false);
	}

	public string Route
	{
		get { return StringTable.GetPropertyName(-1584533297); }
	}

	private sealed class AdminCheck
	{
		public async Task<EndpointResult> CheckAsync(CredentialRequest request)
		{
			// Without an established connection no endpoints can be checked, so access is denied.
			if (!request.GetConnection().IsEstablished())
				return EndpointResult.From(null);

			var endPoints = request.GetConnection().Endpoints;
			if (endPoints.HasValue)
			{
				var (remoteEndPoint, localEndPoint) = endPoints.Value;
				request.GetLogger().LogInformation(StringTable.GetPropertyName(-1584535116), remoteEndPoint.ToString(), localEndPoint.ToString());

				// Only the local endpoint decides access, meaning the port the client connected
				// to.
				var parsed = ParseEndPoint(localEndPoint);
				if (parsed.HasValue)
				{
					var (port, extra) = parsed.Value;
					request.GetLogger().LogInformation(StringTable.GetPropertyName(-1584535178), port, extra);
					if (PortPolicy.IsAllowed(port, extra))
					{
						request.GetLogger().LogInformation(StringTable.GetPropertyName(-1584535246));
						// Admin descriptor is granted only when the local port passes PortPolicy.
						return EndpointResult.From(new EndpointDescriptor(StringTable.GetPropertyName(-1584533297), true, true, true, true, false, UserRole.Admin, this.CheckAsync));
					}
					request.GetLogger().LogInformation(StringTable.GetPropertyName(-1584535278));
				}
				else
				{
					request.GetLogger().LogInformation(StringTable.GetPropertyName(-1584535352));
				}
			}

			// Reached when endpoints or port parsing are unavailable or the port is not allowed:
			// no access.
			return EndpointResult.From(null);
		}
	}
}
