using System.IO;

/// <summary>
/// A file in a folder.
/// </summary>
internal sealed class AppConfig
{
    private readonly FolderPath folder;
    private readonly string fileName;

    public AppConfig(FolderPath folder, string fileName)
    {
        this.folder = folder;
        this.fileName = fileName;
    }

    public string GetFullPath() => Path.Combine(folder.GetFullPath(), fileName);

    public string GetPath() => GetFullPath();

    public FolderPath GetFolder() => folder;

    public string GetFileName() => fileName;

    public bool Exists() => File.Exists(GetFullPath());
}
