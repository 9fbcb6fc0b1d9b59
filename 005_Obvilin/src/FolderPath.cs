using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// A file system directory.
/// </summary>
internal sealed class FolderPath {
	private readonly string fullPath;
	private readonly string name;

	/// <summary>
	/// Creates a new directory instance based on the specified path.
	/// </summary>
	/// <param name="path">The directory path.</param>
	public FolderPath(string path) {
		Assertions.CheckPath (path, "Directory.Path");
		string trimmedPath = path;
		// If a directory path ends with a slash or a backslash, remove it.
		if (path.EndsWith ("\\") || path.EndsWith ("/")) {
			trimmedPath = path.TrimEnd ('\\', '/');
			// A root keeps one separator so it stays "C:\" or "/" rather than drive-relative "C:" or "".
			if (trimmedPath.Length == 0 || trimmedPath.EndsWith (":")) {
				trimmedPath = path.Substring (0, trimmedPath.Length + 1);
			}
		}
		// Taken from the trimmed path so a trailing separator does not yield an empty name:
		// "C:\data\" gives "data".
		name = Path.GetFileName (trimmedPath);
		fullPath = trimmedPath;
	}

	/// <summary>
	/// Gets the directory path.
	/// </summary>
	public string GetFullPath() => fullPath;

	/// <summary>
	/// Gets the directory name.
	/// </summary>
	public string GetFileName() => name;

	/// <summary>
	/// Creates the directory if it doesn't exist.
	/// </summary>
	/// <returns>True if the directory was created, otherwise false.</returns>
	public bool EnsureDirectory() {
		if (!Directory.Exists (fullPath)) {
			// CreateDirectory also creates any missing parent directories. The Exists check is
			// what makes the return value report whether this call did the creating.
			Directory.CreateDirectory (fullPath);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns whether the directory exists.
	/// </summary>
	public bool Exists() => Directory.Exists (fullPath);

	/// <summary>
	/// Gets a file inside the folder.
	/// </summary>
	/// <param name="fileName">The file name.</param>
	public AppConfig GetFile(string fileName) {
		Assertions.CheckFileName (fileName, "Directory.GetFile(FileName)");
		return new AppConfig (this, fileName);
	}

	/// <summary>
	/// Gets the parent directory, or null if the directory is a root directory.
	/// </summary>
	public FolderPath GetParent() {
		// Path.GetDirectoryName returns null for a root, which ends the chain of parents.
		// "C:\data" gives "C:\".
		string parentPath = Path.GetDirectoryName (fullPath);
		if (parentPath == null) {
			return null;
		}
		return new FolderPath (parentPath);
	}

	/// <summary>
	/// Returns whether a directory path is the root of a storage device.
	/// </summary>
	public bool IsValidPath() {
		return Regex.IsMatch (fullPath, "^[a-zA-Z]:[\\\\/]+$");
	}

	/// <summary>
	/// Combines the folder with an child item name.
	/// </summary>
	public FolderPath Child(string path) {
		// Path.Combine discards everything before a rooted argument, so each segment is checked
		// before combining.
		Assertions.CheckPathSegment (path, "Directory.Combine(Path)");
		return new FolderPath (Path.Combine (fullPath, path));
	}

	public FolderPath GetChild(string path) => Child(path);

	public FolderPath GetChildDirectory(string path) => Child(path);

	public FolderPath Combine(string path) => Child(path);

	public string ToPathString() => GetFullPath();

	/// <summary>
	/// Combines the folder with two child item names.
	/// </summary>
	public FolderPath Combine(string path1, string path2) {
		// Every segment is validated before any combining happens, so a bad later segment still
		// throws before a path is built.
		Assertions.CheckPathSegment (path1, "Directory.Combine(Path1)");
		Assertions.CheckPathSegment (path2, "Directory.Combine(Path2)");
		return new FolderPath (Path.Combine (fullPath, path1, path2));
	}

	/// <summary>
	/// Combines the folder with three child item names.
	/// </summary>
	public FolderPath Combine(string path1, string path2, string path3) {
		Assertions.CheckPathSegment (path1, "Directory.Combine(Path1)");
		Assertions.CheckPathSegment (path2, "Directory.Combine(Path2)");
		Assertions.CheckPathSegment (path3, "Directory.Combine(Path3)");
		return new FolderPath (Path.Combine (fullPath, path1, path2, path3));
	}

	/// <summary>
	/// Combines the folder with four child item names.
	/// </summary>
	public FolderPath Combine(string path1, string path2, string path3, string path4) {
		Assertions.CheckPathSegment (path1, "Directory.Combine(Path1)");
		Assertions.CheckPathSegment (path2, "Directory.Combine(Path2)");
		Assertions.CheckPathSegment (path3, "Directory.Combine(Path3)");
		Assertions.CheckPathSegment (path4, "Directory.Combine(Path4)");
		return new FolderPath (Path.Combine (fullPath, path1, path2, path3, path4));
	}

	/// <summary>
	/// Combines the folder with multiple child item names.
	/// </summary>
	public FolderPath Combine(string[] paths) {
		// A null array throws here. An empty array passes and yields a FolderPath for this same
		// directory.
		foreach (string path in paths) {
			Assertions.CheckPathSegment (path, "Directory.Combine(PathN)");
		}
		// The folder path is put first so the segments are appended beneath it in their given
		// order.
		return new FolderPath (Path.Combine (paths.Prepend (fullPath).ToArray()));
	}
}
