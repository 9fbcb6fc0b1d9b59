using System;
using System.Collections.Generic;

/// <summary>
/// The waits between the attempts of a request that is retried.
/// </summary>
internal interface DelayPolicy
{
    IEnumerable<TimeSpan> GetDelays();

    IEnumerable<TimeSpan> GetRetryDelays() => GetDelays();
}

/// <summary>
/// Whether an error of a request goes to the response handler or is only logged.
/// </summary>
internal enum RetryDecision
{
    Skip,
    Handle
}
