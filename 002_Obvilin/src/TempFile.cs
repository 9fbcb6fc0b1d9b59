using System;
using System.IO;

/// <summary>A temporary file that is deleted when disposed</summary>
internal sealed class TempFile : IDisposable
{
    private readonly string path;

    public TempFile()
    {
        // GetTempFileName already creates an empty file, so the file exists from construction on,
        // not only after WriteText.
        path = Path.GetTempFileName();
    }

    public void WriteText(string text)
    {
        File.WriteAllText(path, text);
    }

    public string GetPath()
    {
        return path;
    }

    public void Dispose()
    {
        // Dispose can be called more than once, because a file that is already gone is skipped.
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
