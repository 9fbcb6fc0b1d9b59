internal sealed partial class BlipRuleManager
{
    /// <summary>
    /// Without a connection the rules are published again every consistency interval, so the
    /// applied rules follow the stored ones.
    /// </summary>
    private void OnConsistencyTimer(object? _)
    {
        if (_cancellationToken.IsCancellationRequested) return;
        PublishRules(false);
        ScheduleNextConsistentCheck(_consistentCheckInterval);
    }
}
