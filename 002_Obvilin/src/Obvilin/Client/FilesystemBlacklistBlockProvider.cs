/*
 * Reads blacklist entries from numerically named ".entries" files in a folder and pushes them to
 * the blacklist listener. NewFilesWatcher reacts to file events and parses any file whose number
 * is higher than all earlier ones on a background task. It publishes each file's entries through a
 * subject. The provider stores those entries and calls UpdateBlacklistBlocks, which sends them
 * while the provider is enabled and an empty array while it is disabled. UpdateBlacklistBlocks
 * calls _listener directly, so it relies on Start having set the listener before either
 * subscription delivers a value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NodaTime;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.Client
{
	internal class FilesystemBlacklistBlockProvider : IBlacklistBlockProvider, IUniverseActivated
	{
		private readonly BlacklistProviderInfoModel _blacklistProviderInfoModel;
		private readonly string _folderPath;
		private IBlacklistListener _listener;
		private readonly NewFilesWatcher _newFilesWatcher;
		private bool _currentlyEnabled;
		private Universe _universe;
		/// <summary>
		/// Stays null until the first file is parsed; a null sent to the listener becomes an empty
		/// ban set in BlacklistDetector.
		/// </summary>
		private BlacklistProviderBlockEntry[] _entries;

		public FilesystemBlacklistBlockProvider([NotNull] BlacklistProviderInfoModel blacklistProviderInfoModel, string folderPath, bool initialEnabledState, IObservable<bool> enabledObservable)
		{
			if (blacklistProviderInfoModel == null) throw new ArgumentNullException("blacklistProviderInfoModel");

			_blacklistProviderInfoModel = blacklistProviderInfoModel;
			_folderPath = folderPath;
			_currentlyEnabled = initialEnabledState;
			_newFilesWatcher = new NewFilesWatcher(this, folderPath);
			// The initial state is applied before the subscriptions, so the watcher raises events
			// only if the provider starts enabled.
			_newFilesWatcher.SetEnabled(initialEnabledState);
			// Each toggle stores the flag, turns watcher events on or off and resends the list.
			// Disabling sends an empty array, and re-enabling resends the last parsed entries.
			enabledObservable.Subscribe(e =>
			{
				_currentlyEnabled = e;
				_newFilesWatcher.SetEnabled(e);
				UpdateBlacklistBlocks();
			});
			_newFilesWatcher.EntriesObservable.Subscribe(entries =>
			{
				_entries = entries;
				UpdateBlacklistBlocks();
			});
		}

		public string ProviderName { get { return _blacklistProviderInfoModel.IdentifierName; } }
		public bool CanRunInEnvironment { get { return true; } }

		public string FriendlyProviderName { get { return _blacklistProviderInfoModel.FriendlyName; } }
		public void Start(IBlacklistListener listener)
		{
			_listener = listener;
			UpdateBlacklistBlocks();
		}

		private static readonly BlacklistProviderBlockEntry[] _noEntries = new BlacklistProviderBlockEntry[0];

		private void UpdateBlacklistBlocks()
		{
			_listener.SetBlacklist(_currentlyEnabled ? _entries : _noEntries);
		}

		public void SetUniverse(Universe universe)
		{
			_universe = universe;
		}

		private class NewFilesWatcher
		{
			private const string _fileSuffix = ".entries";


			private readonly FilesystemBlacklistBlockProvider _bp;
			private string _folderPath;
			private readonly FileSystemWatcher _fileSystemWatcher;
			public IObservable<BlacklistProviderBlockEntry[]> EntriesObservable { get { return _newEntriesSubject.AsObservable(); } }
			private readonly Subject<BlacklistProviderBlockEntry[]> _newEntriesSubject = new Subject<BlacklistProviderBlockEntry[]>();

			public NewFilesWatcher(FilesystemBlacklistBlockProvider bp, string folderPath)
			{
				_bp = bp;
				_folderPath = folderPath;
				// Only names ending in ".entries" match the filter.
				var fileSystemWatcher = new FileSystemWatcher(folderPath, "*" + _fileSuffix);
				fileSystemWatcher.Created += FileOnCreated;
				fileSystemWatcher.Renamed += FileOnRenamed;
				fileSystemWatcher.Changed += FileOnChanged;
				_fileSystemWatcher = fileSystemWatcher;
			}

			public void SetEnabled(bool e)
			{
				_fileSystemWatcher.EnableRaisingEvents = e;
			}

			/// <summary>
			/// Changed, Created and Renamed events all lead to NewFile, where the number check
			/// drops files already read.
			/// </summary>
			private void FileOnChanged(object sender, FileSystemEventArgs e)
			{
				NewFile(e.FullPath);
			}

			private void FileOnRenamed(object sender, RenamedEventArgs e)
			{
				var newFileName = e.FullPath;
				NewFile(newFileName);
			}

			private void FileOnCreated(object sender, FileSystemEventArgs fileSystemEventArgs)
			{
				if (fileSystemEventArgs.ChangeType != WatcherChangeTypes.Created) return;
				var newFileName = fileSystemEventArgs.FullPath;
				NewFile(newFileName);
			}

			/// <summary>
			/// The highest file number accepted so far. It starts at -1 so that "0.entries"
			/// qualifies, and BigInteger lets names of any digit length parse.
			/// </summary>
			private BigInteger _latest = BigInteger.MinusOne;
			private readonly object _latestLock = new object();

			private void NewFile(string newFileName)
			{
				var fn = Path.GetFileNameWithoutExtension(newFileName);
				BigInteger v;
				// The name without its extension must be an integer, for example "12.entries"
				// gives 12; names like "backup.entries" are ignored.
				if (!BigInteger.TryParse(fn, out v)) return;
				// _latest advances before the background read and is set back if the read fails,
				// so a later event for the same number reads the file again.
				BigInteger previous;
				lock (_latestLock)
				{
					// After 12 is accepted, events for 12 and for 11 both stop here.
					if (v <= _latest) return;
					previous = _latest;
					_latest = v;
				}
				// File reading and parsing run on a task, off the watcher's event thread.
				Task.Factory.StartNew(() =>
				{
					string[] text;
					try
					{
						text = File.ReadAllLines(newFileName, Encoding.UTF8);
					}
					catch (IOException)
					{
						lock (_latestLock)
						{
							// The number is restored only if no newer number was claimed in the
							// meantime: if 13 arrived while reading 12 failed, _latest stays 13.
							if (_latest == v) _latest = previous;
						}
						return;
					}
					var bpbes = new List<BlacklistProviderBlockEntry>();
					foreach (var line in text)
					{
						var match = _ipAndDescriptionPattern.Match(line);
						if (!match.Success) continue;
						var ipString = match.Groups["ip"].Value;
						var description = match.Groups["description"].Value;
						// A blank description becomes null, so BlacklistDetector attaches no
						// description dictionary to that entry.
						description = string.IsNullOrWhiteSpace(description) ? null : description.Trim();

						var range = IPRange.TryParse(ipString);
						bpbes.Add(new BlacklistProviderBlockEntry(range, description));
					}
					// The whole file is published as one array, which replaces the provider's
					// previous entry set.
					_newEntriesSubject.OnNext(bpbes.ToArray());
				});
			}

			private static readonly Regex _ipAndDescriptionPattern = new Regex(@"^(?<ip>(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5]))(\s+(?<description>.*))?$", RegexOptions.Compiled);
		}
	}
}
