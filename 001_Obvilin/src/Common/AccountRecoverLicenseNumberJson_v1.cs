/*
 * Request body for recovering a license number, carrying one Email property.
 */
namespace Obvilin.Common
{
    public class AccountRecoverLicenseNumberJson_v1
    {
        [Newtonsoft.Json.JsonProperty]
        public string Email { get; set; }
    }
}
