/*
 * Immutable MessagePack message to the service carrying an account ID and a license key, either of
 * which may be null, under keys 0 and 1.
 */
namespace Obvilin.Service.Shared
{
    [MessagePack.MessagePackObject]
    public class BlipChangeMaxMindSettingsMessageToService : BlipMessageToService
    {
        public BlipChangeMaxMindSettingsMessageToService(string? accountID, string? licenseKey)
        {
            AccountID = accountID;
            LicenseKey = licenseKey;
        }

        [MessagePack.Key(0)]
        public string? AccountID { get; }

        [MessagePack.Key(1)]
        public string? LicenseKey { get; }
    }
}
