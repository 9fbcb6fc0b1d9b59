/*
 * Wraps a temporary file that Path.GetTempFileName creates as soon as the object is constructed.
 * Callers fill it through WriteContents and pass its FullPath on, and disposing deletes the file
 * if it still exists.
 */
using System;
using System.IO;

namespace Obvilin.Client
{
    internal class TemporaryFile : IDisposable
    {
        private readonly String _fullPath;

        public TemporaryFile()
        {
            _fullPath = Path.GetTempFileName();
        }

        public void WriteContents(String contents)
        {
            File.WriteAllText(_fullPath, contents);
        }

        public String FullPath { get { return _fullPath; } }

        public void Dispose()
        {
            if (File.Exists(_fullPath))
                File.Delete(_fullPath);
        }
    }
}
