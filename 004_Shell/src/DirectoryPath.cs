using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Trailing separators are removed so Name is the last folder, for example "C:\\data\\" gives Name
/// "data".
/// </summary>
internal sealed class DirectoryPath
{
	private readonly string FullName;
	private readonly string Name;

	public DirectoryPath(string fullPath)
	{
		Guard.RequirePath(fullPath, "Full path may not be null or empty");
		var trimmed = fullPath;
		if (fullPath.EndsWith(Path.DirectorySeparatorChar) || fullPath.EndsWith(Path.AltDirectorySeparatorChar))
			trimmed = fullPath.TrimEnd(new char[] { '\\', '/' });
		Name = Path.GetFileName(trimmed);
		FullName = trimmed;
	}

	public string GetFullPath()
	{
		return FullName;
	}

	public string GetName()
	{
		return Name;
	}

	/// <summary>
	/// Returns true only when this call created the folder.
	/// </summary>
	public bool EnsureExists()
	{
		if (!Directory.Exists(FullName)) {
			Directory.CreateDirectory(FullName);
			return true;
		}
		return false;
	}

	public bool Exists()
	{
		return Directory.Exists(FullName);
	}

	public DirectoryFile GetFile(string extension)
	{
		Guard.RequireExtension(extension, "Extension may not be null or empty");
		return new DirectoryFile(this, extension);
	}

	/// <summary>
	/// At a root, GetDirectoryName gives null, so no parent is returned.
	/// </summary>
	public DirectoryPath? GetParent()
	{
		var parent = Path.GetDirectoryName(FullName);
		if (parent == null)
			return null;
		return new DirectoryPath(parent);
	}

	public bool IsValid()
	{
		return Regex.IsMatch(FullName, "^\\/[ -~]");
	}

	public DirectoryPath Append(string name)
	{
		Guard.RequireName(name, "Name may not be null or empty");
		return new DirectoryPath(Path.Combine(FullName, name));
	}

	public DirectoryPath Combine(string first, string second)
	{
		Guard.RequireName(first, "Name be null or empty");
		Guard.RequireName(second, "Name1 be null or empty");
		return new DirectoryPath(Path.Combine(FullName, first, second));
	}

	public DirectoryPath Combine(string first, string second, string third)
	{
		Guard.RequireName(first, "Name be null or empty");
		Guard.RequireName(second, "Name1 be null or empty");
		Guard.RequireName(third, "Name2 be null or empty");
		return new DirectoryPath(Path.Combine(FullName, first, second, third));
	}

	public DirectoryPath Combine(string first, string second, string third, string fourth)
	{
		Guard.RequireName(first, "Name be null or empty");
		Guard.RequireName(second, "Name1 be null or empty");
		Guard.RequireName(third, "Name2 be null or empty");
		Guard.RequireName(fourth, "Name3 be null or empty");
		return new DirectoryPath(Path.Combine(FullName, first, second, third, fourth));
	}

	/// <summary>
	/// Every name is checked before any path is built, so one bad entry throws without a result.
	/// </summary>
	public DirectoryPath Combine(string[] names)
	{
		foreach (var name in names) {
			Guard.RequireName(name, "Name be null or empty");
		}
		return new DirectoryPath(Path.Combine(names.Prepend(FullName).ToArray()));
	}
}
