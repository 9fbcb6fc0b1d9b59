/// <summary>
///     Provides access to the elected port to accept and serve over.
/// </summary>
internal static class ListenPortResolver
{
    /// <summary>
    ///     Gets the value.
    /// </summary>
    /// <returns>
    ///     The result.
    /// </returns>
    public static int GetListenPort()
    {
        // A null result means no port was configured.
        var port = GitContext.Current().GetListenPort();
        // Falls back to 8776 when no port is configured.
        return port ?? 8776;
    }

    /// <summary>
    ///     Gets the value.
    /// </summary>
    /// <returns>
    ///     The result.
    /// </returns>
    public static int GetNextPort() => GetListenPort() + 1;
}
