/*
 * Returns the first hyphen-separated group of a new GUID, eight hex characters such as "3f2504e0".
 */
using System;

public static class GuidHelper
{
    public static string CreateShortGuid()
    {
        return Guid.NewGuid().ToString().Split(new char[]{'-'})[0];
    }
}
