/*
 * Returns the first group of a new GUID, eight hexadecimal characters.
 */
using System;

namespace Obvilin.Client
{
    public static class ServiceEventShortID
    {
        public static string GetID() => Guid.NewGuid().ToString().Split('-')[0];
    }
}
