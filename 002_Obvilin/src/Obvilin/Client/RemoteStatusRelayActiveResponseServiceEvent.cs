/*
 * Serializable event reporting whether remote status is enabled, together with the relay server
 * details that came with that answer. The internal constructor copies the four endpoint and
 * certificate values out of a RelayServerInfo into a RemoteStatusRelayActiveResponseServerInfo, so
 * the event keeps its own holder rather than the RelayServerInfo object. Like the other service
 * events, it gets a fresh short GUID as its ID and a type name resolved through StringResolver.
 */
using System;

namespace Obvilin.Client
{
    /// <summary>
    /// RemoteStatusRelayActiveResponseServiceEvent
    /// </summary>
    [Serializable]
    public sealed class RemoteStatusRelayActiveResponseServiceEvent : ServiceEvent
    {
        #region Private Fields

        string _eventID;

        private readonly bool _isRemoteStatusEnabled;

        private readonly RemoteStatusRelayActiveResponseServerInfo _serverInfo;
 
        #endregion // Private Fields

        #region Constructors
            
        /// <summary>
        /// Initializes a new instance of the RemoteStatusRelayActiveResponseServiceEvent class.
        /// </summary>
        internal RemoteStatusRelayActiveResponseServiceEvent(
            Obvilin.RemoteStatus.Common.Communication.RelayLink.RelayServerInfo relayServerInfo, bool isRemoteStatusEnabled
            )
        {
            this._isRemoteStatusEnabled = isRemoteStatusEnabled;

            // A null relayServerInfo yields a null ServerInfo() rather than an exception. The two
            // values are independent here, so callers must null-check ServerInfo() whatever
            // IsRemoteStatusEnabled() returns.
            this._serverInfo = relayServerInfo == null ? null : new RemoteStatusRelayActiveResponseServerInfo(
                relayServerInfo.RelaySelectorServerEndpoint, relayServerInfo.SelectorCertificate, 
                relayServerInfo.RelayServerEndpoint, relayServerInfo.RelayServerCertificate
                );

            this._eventID = GuidHelper.CreateShortGuid();
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Event ID
        /// </summary>
        public override string EventID
        {
            get
            {
                return this._eventID;
            }
        }

        /// <summary>
        /// Event type of service
        /// </summary>
        public override string ServiceEventType
        {
            get
            {
                return StringResolver.GetString(2036214049);
            }
        }    

        #endregion // Properties

        #region Methods

        public RemoteStatusRelayActiveResponseServerInfo ServerInfo()
        {
            return this._serverInfo;
        }

        public bool IsRemoteStatusEnabled()
        {
            return this._isRemoteStatusEnabled;
        }

        #endregion Methods
    }
}
