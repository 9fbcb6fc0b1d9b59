using System;
using System.Collections.Generic;

/// <summary>
/// A sequence of retry delays.
/// </summary>
internal interface IDelaySchedule
{
    IEnumerable<TimeSpan> GetDelays();
}
