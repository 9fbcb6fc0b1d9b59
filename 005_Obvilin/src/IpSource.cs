using System;
using Obvilin.Common;

/// <summary>
/// A device's address range, as a change to a list sees it.
/// </summary>
public interface IpSource
{
    Guid GetId();

    IPRange GetRange();
}
