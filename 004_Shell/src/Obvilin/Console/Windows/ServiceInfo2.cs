using System;
using System.Reflection;
using System.Text;

namespace Obvilin.Console.Windows;

/// <summary>
/// Represents a data record.
/// </summary>
[Obfuscation(Feature = "Apply to member * when method or constructor: renaming", Exclude = false)]
[Obfuscation(Feature = "Apply to type * as Record: renaming", Exclude = false)]
public sealed record ServiceInfo2
{
    /// <summary>
    /// Record equality and the hash code compare all of these fields, private ones too, so any
    /// setter call changes them. A changed record used as a dictionary or set key will no longer be
    /// found.
    /// </summary>
    private Guid licenseId;
    private string licenseName;
    private Guid licenseGroupID;
    private bool isEnabled;
    private string description;

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public ServiceInfo2(Guid aLicenseId, string aLicenseName, Guid aLicenseGroupID, bool aIsEnabled, string aDescription)
    {
        // Nothing is checked here, so null names and descriptions and empty Guids are kept as
        // given.
        licenseId = aLicenseId;
        licenseName = aLicenseName;
        licenseGroupID = aLicenseGroupID;
        isEnabled = aIsEnabled;
        description = aDescription;
    }

    /// <summary>
    /// Gets the license's ID.
    /// </summary>
    public Guid GetLicenseId()
    {
        return licenseId;
    }

    /// <summary>
    /// Sets the license's ID.
    /// </summary>
    public void SetLicenseId(Guid aLicenseId)
    {
        licenseId = aLicenseId;
    }

    /// <summary>
    /// Gets the license's name.
    /// </summary>
    public string GetLicenseName()
    {
        return licenseName;
    }

    /// <summary>
    /// Sets the license's name.
    /// </summary>
    public void SetLicenseName(string aLicenseName)
    {
        licenseName = aLicenseName;
    }

    /// <summary>
    /// Gets the license group ID.
    /// </summary>
    public Guid LicenseGroupID
    {
        get { return licenseGroupID; }
        set { licenseGroupID = value; }
    }

    /// <summary>
    /// Gets whether the license is enabled.
    /// </summary>
    public bool GetIsEnabled()
    {
        return isEnabled;
    }

    /// <summary>
    /// Sets whether the license is enabled.
    /// </summary>
    public void SetIsEnabled(bool aIsEnabled)
    {
        isEnabled = aIsEnabled;
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    public string GetDescription()
    {
        return description;
    }

    /// <summary>
    /// Sets the description.
    /// </summary>
    public void SetDescription(string aDescription)
    {
        description = aDescription;
    }

    /// <summary>
    /// Returns a text form of all members.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder(StringTable.Lookup(-274442139));
        builder.Append(StringTable.Lookup(-274346812));
        // AppendMembers always returns true, so a space always comes before the closing brace.
        if (AppendMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool AppendMembers(StringBuilder aBuilder)
    {
        aBuilder.Append(StringTable.Lookup(-274359281));
        aBuilder.Append(GetLicenseId().ToString());
        aBuilder.Append(StringTable.Lookup(-274442102));
        // A null name adds nothing rather than throwing.
        aBuilder.Append((object)GetLicenseName());
        aBuilder.Append(StringTable.Lookup(-274359236));
        aBuilder.Append(LicenseGroupID.ToString());
        aBuilder.Append(StringTable.Lookup(-274358887));
        aBuilder.Append(GetIsEnabled().ToString());
        aBuilder.Append(StringTable.Lookup(-274442074));
        aBuilder.Append((object)GetDescription());
        return true;
    }

    /// <summary>
    /// Splits the record into its members.
    /// </summary>
    public void Deconstruct(out Guid aLicenseId, out string aLicenseName, out Guid aLicenseGroupID, out bool aIsEnabled, out string aDescription)
    {
        // Outputs follow the constructor's parameter order so positional deconstruction lines up.
        // Reordering either one silently swaps the two Guids or the two strings.
        aLicenseId = GetLicenseId();
        aLicenseName = GetLicenseName();
        aLicenseGroupID = LicenseGroupID;
        aIsEnabled = GetIsEnabled();
        aDescription = GetDescription();
    }
}
