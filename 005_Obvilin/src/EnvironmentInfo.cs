using System.Diagnostics;
using System.Reflection;

/// <summary>
/// Facts about the running build and platform.
/// </summary>
internal static class EnvironmentInfo
{
    /// <summary>
    /// Whether this is a debug build (compiled without optimizations).
    /// </summary>
    public static bool IsDebug() => typeof(EnvironmentInfo).Assembly.GetCustomAttribute<DebuggableAttribute>()?.IsJITOptimizerDisabled ?? false;

    public static bool IsWindows() => System.OperatingSystem.IsWindows();
}
