/*
 * Gathers facts about the machine and the folder the assembly loads from: a lowercase,
 * domain-qualified host name, the size of a data file beside the assembly, and the free space on
 * that folder's drive. The folder is resolved once when the type initializes and is shared by path
 * resolution and the drive lookup. The three queries swallow exceptions and fall back to "unknown"
 * or 0.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

internal sealed class EnvironmentInfo {
	private static string storeFileName = "cert_pwd.enc";

	public static string GetAssemblyDirectory() {
		var assembly = typeof(EnvironmentInfo).Assembly;
		var path = assembly.Location;
		
		var result = Path.GetDirectoryName(path);
		return result;
	}

	static readonly string assemblyDirectory = GetAssemblyDirectory();
	public static string ResolveAssemblyPath(string fileName) {
		var result = Path.Combine(assemblyDirectory, fileName);
		return result;
	}

	public static string GetFullHostName() {
		string domainName = string.Empty;
		try {
			domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
		} catch (Exception) {
		}

		string result = "unknown";
		try {
			result = System.Net.Dns.GetHostName();
			if (!string.IsNullOrEmpty(domainName)) {
				// Appends the domain only if the host name does not already end with it, compared
				// case-insensitively; e.g. "PC1" with domain "corp.local" becomes
				// "pc1.corp.local".
				if (!result.ToLowerInvariant().EndsWith("." + domainName.ToLowerInvariant())) {
					result = result + "." + domainName;
				}
			}
		} catch (Exception) {
		}

		result = result.ToLower();

		return result;
	}

	public static long GetStoreFileSize() {
		string dataFilePath = ResolveAssemblyPath(storeFileName);
		try {
			FileInfo fileInfo = new FileInfo(dataFilePath);
			if (fileInfo.Exists) {
				long result = fileInfo.Length;
				return result;
			}
		} catch {
		}
		return 0;
	}

	public static long GetFreeSpaceOnAssemblyDrive() {
		try {
			string pathRoot = System.IO.Path.GetPathRoot(assemblyDirectory);
			System.IO.DriveInfo[] driveInfos = System.IO.DriveInfo.GetDrives();
			foreach (System.IO.DriveInfo driveInfo in driveInfos) {
				string driveRoot = driveInfo.RootDirectory.FullName;
				// Roots are compared with exact string equality; if no ready drive matches, the
				// loop ends and 0 is returned.
				if (driveInfo.IsReady && pathRoot == driveRoot) {
					long result = driveInfo.TotalFreeSpace;
					return result;
				}
			}
		} catch {
		}

		return 0;
	}
}
