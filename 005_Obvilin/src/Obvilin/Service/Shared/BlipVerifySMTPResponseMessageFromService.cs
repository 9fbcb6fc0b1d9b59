/*
 * Carries an SMTP verification result from the service. VerificationID is the same kind of Guid
 * that BlipVerifySMTPSettingsMessageToService sends, and it comes with a verification code, a
 * protocol log and an error message string.
 */
using MessagePack;
using System;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipVerifySMTPResponseMessageFromService : BlipMessageFromService
    {
        public BlipVerifySMTPResponseMessageFromService(Guid verificationID, string verificationCode, string protocolLog, string errorMessage) : base()
        {
            VerificationID = verificationID;
            VerificationCode = verificationCode;
            ProtocolLog = protocolLog;
            ErrorMessage = errorMessage;
        }

        [Key(0)]
        public Guid VerificationID { get; }

        [Key(1)]
        public string VerificationCode { get; }

        [Key(2)]
        public string ProtocolLog { get; }

        [Key(3)]
        public string ErrorMessage { get; }
    }
}
