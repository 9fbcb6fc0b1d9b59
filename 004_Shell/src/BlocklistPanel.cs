/*
 * Publishes per-IP blocklist commands. The current connection and the read-only flag are merged
 * into one stream. On each change, BlocklistSubscription drops its old entry watch and, unless
 * read-only, watches the entries whose IP text equals the given range. From those entries and the
 * known blocklists it publishes State: remove commands keyed by list, one add command, and the
 * names of lists that could still take the IP. Each command sends its message over the connection
 * that was current when the command was built.
 */
#pragma warning disable


#pragma warning disable
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using ReactiveUI;
using Shell;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Common;
using ActiproSoftware.Windows.Input;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

internal sealed class BlocklistPanel
{
	private readonly ICurrentValue<IServiceConfigurationConnection> _endpoint;

	private readonly ICurrentValue<bool> _isReadOnly;

	private readonly StatusRoot _status;

	private readonly SettingsConfigurationRoot _settings;

	public BlocklistPanel(ICurrentValue<IServiceConfigurationConnection> endpoint, ICurrentValue<bool> isReadOnly, StatusRoot status, SettingsConfigurationRoot settings)
	{
		_endpoint = endpoint;
		_isReadOnly = isReadOnly;
		_status = status;
		_settings = settings;
	}

	public BlocklistSubscription CreateSubscription(IPRange ipRange, Window? owner)
	{
		return new BlocklistSubscription(ObservableEx.CombineLatest((IObservable<IServiceConfigurationConnection>)_endpoint, (IObservable<bool>)_isReadOnly), _status, _settings, ipRange, owner);
	}

	public sealed class BlocklistSubscription : IDisposable
	{
		private readonly IDisposable _subscription;

		private readonly CompositeDisposable _entrySubscriptions = new CompositeDisposable();

		/// <summary>
		/// Holds empty dictionaries and a null AddCommand until the first update, and again
		/// whenever the connection is read-only.
		/// </summary>
		private readonly MutableCurrentValue<(IReadOnlyDictionary<Guid, ICommand> RemoveCommands, DelegateCommand<Guid>? AddCommand, IReadOnlyDictionary<Guid, string> ListNames)> _state = new MutableCurrentValue<(IReadOnlyDictionary<Guid, ICommand> RemoveCommands, DelegateCommand<Guid>? AddCommand, IReadOnlyDictionary<Guid, string> ListNames)>((ImmutableDictionary<Guid, ICommand>.Empty, null, ImmutableDictionary<Guid, string>.Empty), null);

		private readonly SettingsConfigurationRoot _settings;

		private readonly Window? _owner;

		/// <summary>
		/// Compared to each entry's IP by exact string equality, so only entries written the same
		/// way as IPRange.ToString() match.
		/// </summary>
		private readonly string _ipAddress;

		public ICurrentValue<(IReadOnlyDictionary<Guid, ICommand> RemoveCommands, DelegateCommand<Guid>? AddCommand, IReadOnlyDictionary<Guid, string> ListNames)> State => _state.CurrentValue;

		public BlocklistSubscription(IObservable<(IServiceConfigurationConnection Endpoint, bool IsReadOnly)> source, StatusRoot status, SettingsConfigurationRoot settings, IPRange ipRange, Window? owner)
		{
			_settings = settings;
			_owner = owner;
			_ipAddress = ipRange.ToString();
			// Subscribing here means OnStateChanged may run before the constructor returns if the
			// source emits at once, which is why _settings and _ipAddress are set first.
			_subscription = source.Subscribe(OnStateChanged);
		}

		private void OnStateChanged((IServiceConfigurationConnection Endpoint, bool IsReadOnly) state)
		{
			IServiceConfigurationConnection endpoint = state.Endpoint;
			_entrySubscriptions.Clear();
			if (state.IsReadOnly)
			{
				_state.Update((ImmutableDictionary<Guid, ICommand>.Empty, null, ImmutableDictionary<Guid, string>.Empty));
				return;
			}
			// The prepended empty collection makes ApplyEntries run at once, so an add command and
			// list names are published even when no entry matches and the filtered cache emits
			// nothing yet.
			_settings.BlocklistEntries.ObservableCache.Connect(MatchesIp, true)
				.ToCollection()
				.Prepend<IReadOnlyCollection<BlocklistEntry>>(ImmutableArray<BlocklistEntry>.Empty)
				.Subscribe(entries => ApplyEntries(endpoint, entries))
				.DisposeWith(_entrySubscriptions);
		}

		private bool MatchesIp(BlocklistEntry entry)
		{
			return entry.IP == _ipAddress;
		}

		private void ApplyEntries(IServiceConfigurationConnection endpoint, IReadOnlyCollection<BlocklistEntry> collection)
		{
			(Guid ListId, BlocklistEntry Entry)[] entries = collection
				.Select(ToKeyedEntry)
				.Where(x => x.HasValue)
				.Select(x => x.Value)
				.ToArray();
			// Managed is nullable, and a list with no value counts as unmanaged. Only unmanaged
			// lists get remove commands.
			HashSet<Guid> unmanagedListIds = _settings.Blocklists.ObservableCache.Items
				.Where(blocklist => !blocklist.Managed.GetValueOrDefault())
				.Select(blocklist => blocklist.ID)
				.ToHashSet();
			// Offers only unmanaged lists that hold no entry for this IP yet. For example, with
			// unmanaged lists A and B and an entry on A, only B is listed. A nameless list shows a
			// fixed label followed by its ID.
			Dictionary<Guid, string> listNames = _settings.Blocklists.ObservableCache.Items
				.Where(blocklist => !entries.Any(x => x.ListId == blocklist.ID) && !blocklist.Managed.GetValueOrDefault())
				.ToDictionary(blocklist => blocklist.ID, blocklist => blocklist.Name ?? $"{StringTable.Lookup(-274397400)}{blocklist.ID}");
			DelegateCommand<Guid> addCommand = new DelegateCommand<Guid>(listId => AddIpEntry(endpoint, listId));
			if (entries.Length == 0)
			{
				_state.Update((ImmutableDictionary<Guid, ICommand>.Empty, addCommand, listNames));
				return;
			}
			// Two matching entries on the same list share one remove command, bound to the
			// first of them.
			_state.Update((entries.Where(x => unmanagedListIds.Contains(x.ListId)).GroupBy(x => x.ListId).ToDictionary(g => g.Key, g => CreateRemoveCommand(endpoint, g.First())), addCommand, listNames));
		}

		/// <summary>
		/// Entries with no ListID yield null and are dropped by ApplyEntries, so they neither hide
		/// a list from the add choices nor get a remove command.
		/// </summary>
		private static (Guid ListId, BlocklistEntry Entry)? ToKeyedEntry(BlocklistEntry entry)
		{
			if (entry.ListID is Guid listId)
			{
				return (listId, entry);
			}
			return null;
		}

		private void AddIpEntry(IServiceConfigurationConnection endpoint, Guid listId)
		{
			string defaultComment = StringTable.Lookup(-274397353) + DateTime.UtcNow.ToString(StringTable.Lookup(-274359075));
			PromptWindow.ShowPrompt<string>(
				new IPromptSource<string>(StringTable.Lookup(-274397367) + _ipAddress + StringTable.Lookup(-274397322), StringTable.Lookup(-274397334), StringTable.Lookup(-274397301), defaultComment, (_, _) => { }, value => value, StringTable.Lookup(-274397254)),
				result =>
				{
					if (result.HasNoValue())
					{
						return;
					}
					// Each add gets a fresh Guid as the new entry's ID. When the prompt returns no
					// value, nothing is sent.
					endpoint.SendMessage(new BlipAddToIPListMessageToService(listId, Guid.NewGuid(), _ipAddress, result.GetValue(), null));
				},
				_owner);
		}

		/// <summary>
		/// Removes only the one entry it was given, by its ID, from that entry's list.
		/// </summary>
		private static ICommand CreateRemoveCommand(IServiceConfigurationConnection endpoint, (Guid ListId, BlocklistEntry Entry) item)
		{
			return ReactiveCommand.Create(() =>
			{
				endpoint.SendMessage(new BlipRemoveFromIPListMessageToService(item.ListId, new Guid[] { item.Entry.ID }));
			});
		}

		public void Dispose()
		{
			// The outer subscription goes first, so no later state change can start a new entry
			// watch.
			_subscription.Dispose();
			_entrySubscriptions.Dispose();
		}
	}
}
