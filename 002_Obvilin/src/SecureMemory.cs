/// <summary>
/// Clears values that held secret data once they are no longer needed.
/// </summary>
internal static class SecureMemory
{
    public static void Zero(ref char c)
    {
        c = '\0';
    }
}
