using System.IO;

/// <summary>
/// Reads and appends the text of small files.
/// </summary>
internal static class FileReader
{
    /// <summary>
    /// Returns null when the file is missing or cannot be read.
    /// </summary>
    public static string ReadText(AppConfig file)
    {
        try
        {
            return File.ReadAllText(file.GetFullPath());
        }
        catch (IOException)
        {
            return null;
        }
        catch (System.UnauthorizedAccessException)
        {
            return null;
        }
    }

    public static void Append(AppConfig file, string text)
    {
        File.AppendAllText(file.GetFullPath(), text);
    }
}

/// <summary>
/// Derives file names from other file names.
/// </summary>
internal static class ConfigPaths
{
    public static AppConfig AppendSuffix(AppConfig file, string suffix) => new AppConfig(file.GetFolder(), file.GetFileName() + suffix);
}
