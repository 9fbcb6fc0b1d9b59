/*
 * Stores the server endpoint URL and works out its authority once, in the constructor.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;


namespace Obvilin.Client
{
    public class ServerCommunication : IServerCommunication
    {
        private readonly string _serverEndpoint;
        private readonly string _serverEndpointAuthority;

        public ServerCommunication(string serverEndpoint)
        {
            _serverEndpoint = serverEndpoint;
            _serverEndpointAuthority = CalculateServerEndpointUrlAuthority(serverEndpoint);
        }

        public string ServerEndpointAuthority { get { return _serverEndpointAuthority; } }
        public string ServerEndpoint { get { return _serverEndpoint; } }

        /// <summary>
        /// The authority is the host plus any port that differs from the scheme's default. If the
        /// string is not an absolute URI, u stays null and reading Authority throws, which fails
        /// the constructor.
        /// </summary>
        static string CalculateServerEndpointUrlAuthority(string urlString)
        {
            Uri u;
            Uri.TryCreate(urlString, UriKind.Absolute, out u);
            return u.Authority;
        }
    }
}
