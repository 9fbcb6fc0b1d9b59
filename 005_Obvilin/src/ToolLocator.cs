using System;
using System.IO;

/// <summary>
/// Which system folder a tool is taken from: the native one, or the 32-bit one on a 64-bit
/// system.
/// </summary>
internal enum ToolKind
{
    Native,
    X86
}

/// <summary>
/// Finds the Windows tools the service runs.
/// </summary>
internal static class ToolLocator
{
    /// <summary>
    /// The tool's path in the system folder of its kind; when no file has the first name, the
    /// second name is used.
    /// </summary>
    public static string Resolve(ToolKind kind, string fileName, string fallbackFileName)
    {
        string folder = Environment.GetFolderPath(kind == ToolKind.X86 ? Environment.SpecialFolder.SystemX86 : Environment.SpecialFolder.System);
        string path = Path.Combine(folder, fileName);
        return File.Exists(path) ? path : Path.Combine(folder, fallbackFileName);
    }
}
