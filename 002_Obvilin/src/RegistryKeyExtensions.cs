using System;
using Microsoft.Win32;

public static class RegistryKeyExtensions
{
    /// <summary>
    /// Opens a subkey if one exists, or creates a new subkey otherwise.
    /// </summary>
    /// <param name="_writable">Set to true to open the subkey for write access.</param>
    public static RegistryKey GetOrCreateSubKey(this RegistryKey this_, String _parentKey, String _subKey, bool _writable)
    {
        // The path is parent and subkey joined with a backslash, for example "Software" and "App"
        // give "Software\App".
        string path = String.Format(@"{0}\{1}", _parentKey, _subKey);

        RegistryKey existing = this_.OpenSubKey(path, _writable);
        return (existing != null)
            ? existing
            : this_.CreateSubKeyOrThrow(_parentKey, _subKey);
    }

    /// <summary>
    /// Creates or opens a subkey below an existing parent key.
    /// </summary>
    public static RegistryKey CreateSubKeyOrThrow(this RegistryKey this_, String _parentKey, String _subKey)
    {
        // The parent must already exist; only one level is created here.
        RegistryKey parentKey = this_.OpenSubKey(_parentKey, writable: true);
        if (parentKey == null)
        {
            // A missing parent is reported as NullReferenceException, so callers catching that
            // type get this case.
            throw new NullReferenceException(String.Format("The registry key '{0}' does not exist", _parentKey));
        }

        RegistryKey subkey = parentKey.CreateSubKey(_subKey);
        if (subkey == null)
        {
            throw new Exception(String.Format("Unable to create subkey '{0}'", _subKey));
        }

        return subkey;
    }
}
