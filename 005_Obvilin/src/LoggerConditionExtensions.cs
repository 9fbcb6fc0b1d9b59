internal static class LoggerConditionExtensions
{
    /// <summary>
    /// Lets a call site turn logging off by a flag; when disabled, it returns the shared no-op
    /// logger rather than null.
    /// </summary>
    public static Microsoft.Extensions.Logging.ILogger<T> WhenEnabled<T>(
       this Microsoft.Extensions.Logging.ILogger<T> logger,
       bool enabled)
    {
        if (enabled)
        {
            return logger;
        }
        else
        {
            return Microsoft.Extensions.Logging.Abstractions.NullLogger<T>.Instance;
        }
    }
}
