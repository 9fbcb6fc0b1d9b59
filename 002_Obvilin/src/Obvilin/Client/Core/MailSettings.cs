/*
 * Holds one set of mail delivery settings as an immutable, serializable value: server host and
 * port, SSL flag and method, login name and password, and sender address. The constructor stores
 * each argument once, and each getter returns its field unchanged, so an instance can be shared or
 * copied without later change.
 */
using System;

namespace Obvilin.Client.Core
{
    #region MailSettings

    /// <summary>
    /// Container class for holding the configuration-dependent mail delivery settings. 
    /// </summary>
    [Serializable]
    internal sealed class MailSettings
    {
        private readonly int _port;
        private readonly string _hostname;
        private readonly bool _useSSL;
        private readonly UseSSLMethod _useSSLMethod;
        private readonly string _username;
        /// <summary>
        /// Kept as a plain string. Because the class is [Serializable] and this field is not
        /// excluded, the password is included whenever the object is serialized.
        /// </summary>
        private readonly string _password;
        private readonly string _senderAddress;

        /// <summary>
        /// No argument is checked, so null strings and any port value reach the getters as given.
        /// </summary>
        public MailSettings(int port, string hostname, bool useSSL, UseSSLMethod useSSLMethod,
                            string username, string password, string senderAddress)
        {
            this._port = port;
            this._hostname = hostname;
            this._useSSL = useSSL;
            this._useSSLMethod = useSSLMethod;
            this._username = username;
            this._password = password;
            this._senderAddress = senderAddress;
        }

        #region Getters

        public UseSSLMethod GetUseSSLMethod()
        {
            return _useSSLMethod;
        }

        public string GetHostname()
        {
            return _hostname;
        }

        public string GetPassword()
        {
            return _password;
        }

        public int GetPort()
        {
            return _port;
        }

        public string GetSenderAddress()
        {
            return _senderAddress;
        }

        public string GetUsername()
        {
            return _username;
        }

        public bool GetUseSSL()
        {
            return _useSSL;
        }

        #endregion
    }

    #endregion
}
