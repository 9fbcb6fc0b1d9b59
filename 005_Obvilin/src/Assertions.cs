using System;
using System.IO;

/// <summary>
/// Argument checks for file system paths.
/// </summary>
internal static class Assertions
{
    public static void CheckPath(string path, string parameterName)
    {
        if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
            throw new ArgumentException("Invalid path", parameterName);
        }
    }

    public static void CheckFileName(string fileName, string parameterName)
    {
        if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new ArgumentException("Invalid file name", parameterName);
        }
    }

    /// <summary>
    /// A segment may not be rooted, because combining would then drop the folder before it.
    /// </summary>
    public static void CheckPathSegment(string path, string parameterName)
    {
        CheckPath(path, parameterName);
        if (Path.IsPathRooted(path))
        {
            throw new ArgumentException("Rooted path segment", parameterName);
        }
    }
}
