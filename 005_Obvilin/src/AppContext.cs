/// <summary>
/// Where the service keeps its files: configuration, logs and data under one root folder, and
/// the folder the program runs from.
/// </summary>
internal sealed class AppContext
{
    private readonly FolderPath root;

    public AppContext(FolderPath root)
    {
        this.root = root;
    }

    public FolderPath GetConfigDirectory() => root.Child("config");

    public FolderPath GetLogFolder() => root.Child("logs");

    public FolderPath GetDataFolder() => root.Child("data");

    public FolderPath GetProgramDirectory() => new FolderPath(System.AppContext.BaseDirectory);
}
