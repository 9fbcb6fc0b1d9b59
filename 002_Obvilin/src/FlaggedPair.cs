/*
 * Holds a boolean and two SyncSettings values that are fixed at construction and can only be read
 * back through the three getters.
 */
using System;


internal sealed class FlaggedPair
{
    private readonly bool flag;
    private readonly SyncSettings first;
    private readonly SyncSettings second;


    /// <exception cref="ArgumentNullException"/>
    public FlaggedPair(bool flag, SyncSettings setting, SyncSettings licenseTokenResponse)
    {
        // Both settings are checked before any field is assigned, so a null argument throws and no
        // half-built instance exists.
        if (setting == null)
            throw new ArgumentNullException("setting");

        if (licenseTokenResponse == null)
            throw new ArgumentNullException("licenseTokenResponse");

        this.flag = flag;
        first = setting;
        second = licenseTokenResponse;
    }


    public bool GetFlag()
    {
        return flag;
    }

    public SyncSettings GetFirst()
    {
        return first;
    }

    public SyncSettings GetSecond()
    {
        return second;
    }
}
