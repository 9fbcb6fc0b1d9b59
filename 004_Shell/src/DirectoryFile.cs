using System.IO;

/// <summary>
/// A file, by its full path, usually inside a <see cref="DirectoryPath"/>.
/// </summary>
internal sealed class DirectoryFile
{
	private readonly string fullPath;

	public DirectoryFile(DirectoryPath directory, string name)
		: this(Path.Combine(directory.GetFullPath(), name))
	{
	}

	public DirectoryFile(string fullPath)
	{
		Guard.RequirePath(fullPath, "Full path may not be null or empty");
		this.fullPath = fullPath;
	}

	public string GetFilePath()
	{
		return fullPath;
	}

	public string GetName()
	{
		return Path.GetFileName(fullPath);
	}
}
