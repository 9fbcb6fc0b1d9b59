/// <summary>
/// Whether a licence record is in force.
/// </summary>
public enum LicenseStatus2
{
    Active,
    Expired,
}
