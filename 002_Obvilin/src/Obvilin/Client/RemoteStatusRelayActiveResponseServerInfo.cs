/*
 * Serializable holder for two endpoint and certificate pairs, one for a relay selector server and
 * one for a relay server. All four values are set once in the constructor and returned unchanged
 * by accessor methods; nothing is validated, so any of them may be null. In the shown code it is
 * built from a RelayServerInfo by RemoteStatusRelayActiveResponseServiceEvent.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Obvilin.Client
{
    /// <summary>
    /// RemoteStatusRelayActiveResponseServerInfo
    /// </summary>
    [Serializable]
    public sealed class RemoteStatusRelayActiveResponseServerInfo
    {
        #region Private Fields

        private readonly string _relaySelectorServerEndpoint;

        private readonly X509Certificate2 _selectorCertificate;

        private readonly string _relayServerEndpoint;

        private readonly X509Certificate2 _relayServerCertificate; 

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the RemoteStatusRelayActiveResponseServerInfo class.
        /// </summary>
        public RemoteStatusRelayActiveResponseServerInfo(
            string relaySelectorServerEndpoint, X509Certificate2 selectorCertificate,
            string relayServerEndpoint, X509Certificate2 relayServerCertificate
            )
        {
            // Assigned straight from the arguments; the certificate fields hold references to the
            // caller's X509Certificate2 objects, so the caller and this instance share the same
            // certificate instances.
            this._relaySelectorServerEndpoint   = relaySelectorServerEndpoint;
            this._selectorCertificate           = selectorCertificate;
            this._relayServerEndpoint           = relayServerEndpoint;
            this._relayServerCertificate        = relayServerCertificate;
        }

        #endregion // Constructors

        #region Methods

        public X509Certificate2 SelectorCertificate()
        {
            return this._selectorCertificate;
        }

        public X509Certificate2 RelayServerCertificate()
        {
            return this._relayServerCertificate;
        }

        public string RelaySelectorServerEndpoint()
        {
            return this._relaySelectorServerEndpoint;
        }

        public string RelayServerEndpoint()
        {
            return this._relayServerEndpoint;
        }

        #endregion Methods             
    }
}
