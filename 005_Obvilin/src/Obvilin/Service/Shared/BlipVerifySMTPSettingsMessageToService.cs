/*
 * Sends a set of SMTP settings to the service for verification. It also gives an address for the
 * verification mail and a Guid that identifies this verification. The password travels as a salt
 * and an encrypted byte array, as in BlipSetSMTPSettingsMessageToService.
 */
using System;
using MessagePack;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipVerifySMTPSettingsMessageToService : BlipMessageToService
    {
        /// <summary>
        /// Unlike the set-settings message, Port is a non-nullable long and there is no
        /// EmptySettings flag, so a port value is always present. Each shared field therefore sits
        /// one key lower, for example Host at key 0 instead of key 1.
        /// </summary>
        public BlipVerifySMTPSettingsMessageToService(string host, long port, string tlsMode, string username, byte[] passwordSalt, byte[] passwordEncrypted, string sendFrom, string sendVerificationTo, Guid verificationID) : base()
        {
            Host = host;
            Port = port;
            TLSMode = tlsMode;
            Username = username;
            PasswordSalt = passwordSalt;
            PasswordEncrypted = passwordEncrypted;
            SendFrom = sendFrom;
            SendVerificationTo = sendVerificationTo;
            VerificationID = verificationID;
        }

        [Key(0)]
        public string Host { get; }

        [Key(1)]
        public long Port { get; }

        [Key(2)]
        public string TLSMode { get; }

        [Key(3)]
        public string Username { get; }

        [Key(4)]
        public byte[] PasswordSalt { get; }

        [Key(5)]
        public byte[] PasswordEncrypted { get; }

        [Key(6)]
        public string SendFrom { get; }

        /// <summary>
        /// These two fields have no counterpart in BlipSetSMTPSettingsMessageToService.
        /// </summary>
        [Key(7)]
        public string SendVerificationTo { get; }

        [Key(8)]
        public Guid VerificationID { get; }
    }
}
