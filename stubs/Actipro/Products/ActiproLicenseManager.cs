// Stand-in for the Actipro licence manager (not the maker's code), written from the callers in this repo.
// The stand-in has no licensing: registering a licence records nothing and unlocks nothing.
namespace ActiproSoftware.Products
{
    public static class ActiproLicenseManager
    {
        /// <summary>Accepted and ignored; the stand-in controls need no licence.</summary>
        public static void RegisterLicense(string licensee, string licenseKey)
        {
        }
    }
}
