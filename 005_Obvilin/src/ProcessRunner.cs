using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Each runner blocks the calling thread until the external tool exits, and none sets a timeout.
/// </summary>
internal sealed class ProcessRunner
{
	/// <summary>
	/// The script goes in through standard input rather than the command line, so its length is not
	/// limited by argument size.
	/// </summary>
	public static void RunCommand(string args, ToolKind tool, Action<string> outAction)
	{
		ProcessStartInfo start = new ProcessStartInfo(
			ToolLocator.Resolve(tool, StringTable.GetPropertyName(-1584627968), StringTable.GetPropertyName(-1584627991)),
			StringTable.GetPropertyName(-1584627983)) {
			RedirectStandardOutput = true,
			RedirectStandardInput = true,
			RedirectStandardError = true,
		};

		Process process = new Process() { StartInfo = start, EnableRaisingEvents = true };

		StringBuilder outputBuilder = new StringBuilder(2048);
		StringBuilder errorBuilder = new StringBuilder(2048);

		process.ErrorDataReceived += (_, e) => errorBuilder.AppendLine(e.Data);
		process.OutputDataReceived += (_, e) => outputBuilder.AppendLine(e.Data);
		process.Start();
		// Both streams are read asynchronously before anything is written, so a full pipe buffer
		// cannot stall the tool while it waits for input.
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();

		process.StandardInput.Write(args);
		// Closing standard input marks the end of the script, and without it the tool would wait
		// for more input and never exit.
		process.StandardInput.Close();

		process.WaitForExit();
		outAction?.Invoke(string.Format(StringTable.GetPropertyName(-1584628024), process.ExitCode));
		outAction?.Invoke(StringTable.GetPropertyName(-1584628064) + outputBuilder.ToString());
		outAction?.Invoke(StringTable.GetPropertyName(-1584628093) + errorBuilder.ToString());
	}

	public static void RunWithArguments(string code, ToolKind tool, Action<string> outAction)
	{
		// Any code without the expected prefix is ignored silently, and no process is started.
		if (!code.StartsWith(StringTable.GetPropertyName(-1584628126)))
			return;

		// Substring(2) assumes the checked prefix is exactly two characters long, and it replaces
		// that prefix with a different leading argument.
		string args = StringTable.GetPropertyName(-1584628109) + code.Substring(2);

		ProcessStartInfo start = new ProcessStartInfo(
			ToolLocator.Resolve(tool, StringTable.GetPropertyName(-1584627760), StringTable.GetPropertyName(-1584628150)),
			args)
		{
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};

		Process process = new Process() { StartInfo = start, EnableRaisingEvents = true };

		StringBuilder outputBuilder = new StringBuilder(128);
		StringBuilder errorBuilder = new StringBuilder(128);

		process.ErrorDataReceived += (_, e) => errorBuilder.AppendLine(e.Data);
		process.OutputDataReceived += (_, e) => outputBuilder.AppendLine(e.Data);
		process.Start();
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();

		process.WaitForExit();
		outAction?.Invoke(string.Format(StringTable.GetPropertyName(-1584628134), args, process.ExitCode));
		outAction?.Invoke(StringTable.GetPropertyName(-1584628224) + outputBuilder.ToString());
		outAction?.Invoke(StringTable.GetPropertyName(-1584631328) + errorBuilder.ToString());
	}

	public static string BuildReport(string target, IReadOnlyList<(CidrBlock ip, string port)> range)
	{
		// Only a target with the expected prefix is accepted, and any other target throws
		// ArgumentException before output is built.
		if (!target.StartsWith(StringTable.GetPropertyName(-1584631360)))
			throw new ArgumentException(StringTable.GetPropertyName(-1584631338), StringTable.GetPropertyName(-1584631450));

		StringBuilder builder = new StringBuilder(2048);
		builder.Append(StringTable.GetPropertyName(-1584631429));
		builder.Append(StringTable.GetPropertyName(-1584631512));
		builder.Append(target);
		builder.Append('\n');
		foreach (var r in range)
		{
			var ip = r.ip;
			// A block with scope 0 is rebuilt from its first address, so that it is written as a
			// single-address entry.
			if (ip.Scope() == 0)
				ip = CidrBlock.FromAddress(ip.FirstAddress());

			// IPv4 and IPv6 entries use different line formats, chosen by the address family.
			if (ip.AddressFamily() == AddressFamily.InterNetwork)
				builder.Append(string.Format(StringTable.GetPropertyName(-1584631495), ip, r.port));
			else
				builder.Append(string.Format(StringTable.GetPropertyName(-1584631559), ip, r.port));
		}
		builder.Append(StringTable.GetPropertyName(-1584631623));
		return builder.ToString();
	}

	public static ProbeResult QueryDefault()
	{
		return ParseOutput(StringTable.GetPropertyName(-1584631654)).Item1;
	}

	/// <summary>
	/// The query is tried at most twice, and between the two tries two helper commands run in
	/// sequence.
	/// </summary>
	public static ProbeResult QueryWithRetry(ToolKind tool)
	{
		bool retried = false;
		(ProbeResult, bool) result;
		while (true)
		{
			ProcessStartInfo start = new ProcessStartInfo(
				ToolLocator.Resolve(tool, StringTable.GetPropertyName(-1584630966), StringTable.GetPropertyName(-1584630954)),
				StringTable.GetPropertyName(-1584630979)) {
				RedirectStandardOutput = true,
			};

			StringBuilder outputBuilder = new StringBuilder(2048);

			Process process = new Process() { StartInfo = start, EnableRaisingEvents = true };
			process.OutputDataReceived += (_, e) => outputBuilder.AppendLine(e.Data);
			process.Start();
			process.BeginOutputReadLine();
			process.WaitForExit();

			result = ParseOutput(outputBuilder.ToString());
			// The retry happens only when the parse reports the end marker but no version. A
			// second miss returns null.
			if (!result.Item2 || retried)
				break;

			retried = true;

			ProcessStartInfo firstStart = new ProcessStartInfo(
				ToolLocator.Resolve(tool, StringTable.GetPropertyName(-1584627760), StringTable.GetPropertyName(-1584628150)),
				StringTable.GetPropertyName(-1584631027));
			// The helper processes run without redirection, so their output is neither captured
			// nor checked.
			Process first = new Process() { StartInfo = firstStart };
			first.Start();
			first.WaitForExit();

			ProcessStartInfo secondStart = new ProcessStartInfo(
				ToolLocator.Resolve(tool, StringTable.GetPropertyName(-1584627760), StringTable.GetPropertyName(-1584628150)),
				StringTable.GetPropertyName(-1584631019));
			Process second = new Process() { StartInfo = secondStart };
			second.Start();
			second.WaitForExit();
		}
		return result.Item1;
	}

	/// <summary>
	/// Item2 is true only when the end marker was seen but no version line matched, and that is the
	/// case that asks for a retry.
	/// </summary>
	public static (ProbeResult, bool) ParseOutput(string output)
	{
		StringReader reader = new StringReader(output);
		string line = null;
		bool inSection = false;
		bool finished = false;
		string version = null;
		Regex versionRegex = new Regex(StringTable.GetPropertyName(-1584631043));
		Regex fallbackRegex = new Regex(StringTable.GetPropertyName(-1584631084));
		Regex entryRegex = new Regex(StringTable.GetPropertyName(-1584631120));
		Dictionary<string, string> entries = new Dictionary<string, string>();

		while ((line = reader.ReadLine()) != null)
		{
			// Lines after the end marker are never read.
			if (line == StringTable.GetPropertyName(-1584631192))
			{
				finished = true;
				break;
			}

			if (!inSection && line == StringTable.GetPropertyName(-1584631169))
			{
				inSection = true;
			}
			else if (line.StartsWith(StringTable.GetPropertyName(-1584545142)) && line != StringTable.GetPropertyName(-1584631169))
			{
				inSection = false;
			}
			else
			{
				if (line.StartsWith(StringTable.GetPropertyName(-1584631360)))
				{
					Match m = versionRegex.Match(line);
					if (m.Success)
						version = m.Groups[StringTable.GetPropertyName(-1584631219)].Value;
				}

				if (line.StartsWith(StringTable.GetPropertyName(-1584628126)))
				{
					Match m = entryRegex.Match(line);
					if (m.Success)
					{
						string key = m.Groups[StringTable.GetPropertyName(-1584631232)].Value;
						// When a key repeats, the later line replaces the earlier one.
						entries[key] = line;
					}
					else
					{
						Match fallback = fallbackRegex.Match(line);
						if (fallback.Success)
						{
							string key = fallback.Groups[StringTable.GetPropertyName(-1584631232)].Value;
							entries[key] = line;
						}
					}
				}
			}
		}

		// When the end marker is missing, both the result and the retry flag are null and false.
		if (finished && version == null)
			return (null, true);
		if (finished && version != null)
			return (new ProbeResult(version, entries), false);
		return (null, false);
	}
}
