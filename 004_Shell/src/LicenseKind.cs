/// <summary>
/// The kind of a licence.
/// </summary>
public enum LicenseKind
{
    Trial,
    ValidLicenseToken,
}
