/*
 * Pairs a zip archive with a directory that holds copies of some of its entries.
 * RemoveDuplicatesFromArchive deletes root entries whose size and SHA-512 hash match a file in the
 * directory, then lists their names in a newline-separated manifest entry. ExtractWithFilter reads
 * that manifest, copies the listed files from a source directory into the target, then extracts
 * the archive there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public static class ZipUtilities
{
	private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(false);

	private static byte[] ComputeHash(Stream stream)
	{
		using (SHA512 sha = new SHA512Managed())
		{
			return sha.ComputeHash(stream);
		}
	}

	public static void ExtractWithFilter(string archivePath, string sourceDirectory, string targetDirectory, bool overwrite)
	{
		using (var archive = ZipFile.OpenRead(archivePath))
		{
			var manifest = archive.Entries.FirstOrDefault(x => x.Name == StringTable.GetPropertyName(-1584591323));
			if (manifest != null)
			{
				HashSet<string> listedNames;

				using (var stream = manifest.Open())
				using (var reader = new StreamReader(stream, Utf8NoBom))
				{
					// StringSplitOptions.None keeps empty pieces. For example "a.dll\nb.dll" gives
					// {a.dll, b.dll}, which matches the '\n' join used when the manifest is
					// written.
					listedNames = new HashSet<string>(reader.ReadToEnd().Split('\n', StringSplitOptions.None));
				}

				// Only top-level files of the source directory are checked, matched by file name
				// alone.
				foreach (var sourceFile in Directory.EnumerateFiles(sourceDirectory))
				{
					var fileName = Path.GetFileName(sourceFile);
					if (!listedNames.Contains(fileName))
						continue;

					var targetFile = Path.Combine(targetDirectory, fileName);
					// File.Copy without the overwrite flag throws if the target exists, so the old
					// file is deleted first.
					if (File.Exists(targetFile))
						File.Delete(targetFile);

					File.Copy(sourceFile, targetFile);
				}
			}

			// Extraction runs whether or not a manifest was found; overwrite decides what happens
			// to files already in the target.
			archive.ExtractToDirectory(targetDirectory, overwrite);
		}
	}

	public static void RemoveDuplicatesFromArchive(string archivePath, string directory)
	{
		using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Update))
		{
			var duplicateNames = new List<string>();
			var duplicateEntries = new List<ZipArchiveEntry>();

			// An archive that already has a manifest is left unchanged, so running this twice does
			// not rewrite it.
			if (archive.Entries.FirstOrDefault(x => x.Name == StringTable.GetPropertyName(-1584591323)) != null)
			{
				Console.WriteLine(StringTable.GetPropertyName(-1584591302));
				return;
			}

			foreach (var entry in archive.Entries)
			{
				Console.WriteLine();
				Console.WriteLine(StringTable.GetPropertyName(-1584591357) + entry.FullName + StringTable.GetPropertyName(-1584591342) + entry.Name);

				// FullName equals Name only for entries at the archive root, so entries in
				// subfolders are never removed.
				if (entry.FullName != entry.Name)
					continue;

				var entryLength = entry.Length;
				Console.WriteLine(string.Format(StringTable.GetPropertyName(-1584594461), entry.Length));

				var filePath = Path.Combine(directory, entry.Name);
				var fileInfo = new FileInfo(filePath);
				Console.WriteLine(string.Format(StringTable.GetPropertyName(-1584594483), filePath, fileInfo.Exists));

				if (!fileInfo.Exists)
					continue;

				Console.WriteLine(string.Format(StringTable.GetPropertyName(-1584594527), fileInfo.Length));

				// Comparing lengths first avoids hashing both streams when the sizes already
				// differ.
				if (fileInfo.Length != entryLength)
					continue;

				byte[] entryHash;
				byte[] fileHash;

				using (var entryStream = entry.Open())
				{
					entryHash = ComputeHash(entryStream);
				}

				using (var fileStream = fileInfo.OpenRead())
				{
					fileHash = ComputeHash(fileStream);
				}

				Console.WriteLine(StringTable.GetPropertyName(-1584594547) + BitConverter.ToString(entryHash));
				Console.WriteLine(StringTable.GetPropertyName(-1584594533) + BitConverter.ToString(fileHash));

				if (fileHash.SequenceEqual(entryHash))
				{
					Console.WriteLine(StringTable.GetPropertyName(-1584594561));
					duplicateNames.Add(entry.Name);
					duplicateEntries.Add(entry);
				}
			}

			// With no duplicates, no manifest is created and the archive is left unchanged.
			if (!duplicateEntries.Any())
				return;

			// Deletion waits until the scan is done, because deleting inside the loop over Entries
			// would change the collection being enumerated.
			foreach (var entry in duplicateEntries)
			{
				Console.WriteLine(string.Format(StringTable.GetPropertyName(-1584594596), entry));
				entry.Delete();
			}

			var manifestText = string.Join('\n', duplicateNames);
			var manifest = archive.CreateEntry(StringTable.GetPropertyName(-1584591323));
			Console.WriteLine(StringTable.GetPropertyName(-1584594641) + manifestText);

			using (var manifestStream = manifest.Open())
			{
				// The manifest is written without a BOM, matching the Utf8NoBom reader in
				// ExtractWithFilter.
				manifestStream.Write(Utf8NoBom.GetBytes(manifestText));
			}
		}
	}
}
