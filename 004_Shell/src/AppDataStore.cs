#nullable enable
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Obvilin.Core.Common.LocalDatabase;
using Obvilin.Console.Common;
using System;
using System.ComponentModel;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

[DatabaseAccessorsMustUseLock("_lock")]
sealed class AppDataStore: LocalDatabase
{
	SimpleSettings _settings;
	readonly object _lock;

	static readonly SqliteTableColumnDef<string> KeyColumn;
	static readonly SqliteTableColumnDef<string> ValueTypeColumn;
	static readonly SqliteTableColumnDef<string> ValueColumn;
	public static readonly SqliteTableDef SettingsTable;

	//  This is placed here because they be using it to set defaults and never return.
	static readonly DateTime _Epoch;

	#region Database access 

	public AppDataStore(FolderPath directory, string fileName, ILogger logger) 
		: base(directory, fileName, logger) 
	{
		_lock = new ();
	}

	static AppDataStore()
	{
		KeyColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274352739), StringTable.Lookup(-274351590), false, null);
		ValueTypeColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274352757), StringTable.Lookup(-274351590), false, null);
		ValueColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274352720), StringTable.Lookup(-274351590), true, null);
		var table = new SqliteTableDef(StringTable.Lookup(-274352708), StringTable.Lookup(-274351161));
		table.Add(KeyColumn);
		table.Add(ValueTypeColumn);
		table.Add(ValueColumn);
		SettingsTable = table;
		// Fixed 2020-01-01 UTC origin for every stored tick value; changing it shifts all existing
		// created and updated times.
		_Epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}

	public SimpleSettings GetSettings() =>
		_settings;

	void SetSettings(SimpleSettings settings) =>
		_settings = settings;

	/// <summary>
	/// Settings are created only after initialization, so GetSettings returns null before then.
	/// </summary>
	protected override void AfterInitialized()
	{
		SetSettings(new SimpleSettings(this));
	}

	/// <summary>
	/// Builds the ordered list of schema operations run against the database; each group is a flag
	/// plus its operations.
	/// </summary>
	protected override IReadOnlyList<ILocalDatabaseOperation<LocalDatabase>>
	GetAllOperations() =>
		new (bool, ILocalDatabaseOperation<LocalDatabase>[])[] 
		{
			CreateEnabledOperationGroup
			(
				new ILocalDatabaseOperation<LocalDatabase>[]
				{
					new CreateNodeIdentityTableOperation(),
					new CreateSettingsTableOperation(),
					new CreateAccountsTableOperation(),
					new CreateKnownInfoTablesOperation()
				}
			),
			CreateOperationGroup
			(
				FeatureFlags.ListSigningKeysEnabled(),
				new ILocalDatabaseOperation<LocalDatabase>[]
				{
					new CreateListSigningKeysOperation()
				}
			)
		}
		.Select(a => a.Item1 ? a.Item2 : Array.Empty<ILocalDatabaseOperation<LocalDatabase>>())
		.SelectMany(a => a)
		.ToArray();

	/// <summary>
	/// Writes the identity as the table's single row; GUIDs are stored as their string form, which
	/// LoadNodeIdentity parses back.
	/// </summary>
	public void SaveNodeIdentity(NodeIdentityValuesWithID d) =>
		NodeIdentityTable.GetTable().UpdateOnlyRow
		(
			_sqliteConnection,
			NodeIdentityTable.NodeID.Value(d.NodeID.ToString()),
			NodeIdentityTable.GetPrivateKeyColumn().Value(d.PrivateKey),
			NodeIdentityTable.GetNodeCertificateColumn().Value(d.NodeCertificate),
			NodeIdentityTable.GetIntermediateCertificateColumn().Value(d.IntermediateCertificate),
			NodeIdentityTable.GetRootCertificateColumn().Value(d.RootCertificate),
			NodeIdentityTable.GetEnvironmentIdColumn().Value(d.EnvironmentID.ToString())
		);

	/// <summary>
	/// Returns the first identity row, or null when the table is empty or its node or environment
	/// ID is not a parseable GUID.
	/// </summary>
	public NodeIdentityValuesWithID? LoadNodeIdentity()
	{
		var reader = NodeIdentityTable.GetTable().SelectAllFields().Execute(_sqliteConnection);
		if (reader.HasRows)
		{
			var values = reader.Parse<NodeIdentityValues>().FirstOrDefault();
			if 
			(
				values is {} &&
				Guid.TryParse(values.nodeID, out var nodeID) &&
				Guid.TryParse(values.environmentID, out var environmentID)
			)
			{
				return new
				(
					nodeID,
					values.privateKey,
					values.nodeCertificate,
					values.intermediateCertificate,
					values.rootCertificate,
					environmentID
				);
			}
		}

		return null;
	}

	/// <summary>
	/// Inserts a signing key and returns the newest stored key for the same node and account pair,
	/// or null if none is found.
	/// </summary>
	public ListSigningKeyValues? InsertListSigningKey
	(
		Guid submitListSigningKeyID,
		Guid nodeID,
		Guid accountID,
		byte[] privateKey,
		byte[] publicKey,
		DateTime createdTime,
		long listBucketID
	)
	{
		var inserter = ListSigningKeyTable.GetInserter6(_sqliteConnection);
		inserter.Set
		(
			ListSigningKeyTable.GetSubmitKeyIdColumn().Value(submitListSigningKeyID.ToString()),
			ListSigningKeyTable.NodeID.Value(nodeID.ToString()),
			ListSigningKeyTable.GetAccountIdColumn().Value(accountID.ToString()),
			ListSigningKeyTable.GetPrivateKeyColumn().Value(privateKey),
			ListSigningKeyTable.GetPublicKeyColumn().Value(publicKey),
			ListSigningKeyTable.GetCreatedColumn().Value(ToTicksSinceEpoch(createdTime)),
			ListSigningKeyTable.GetListBucketIdColumn().Value(listBucketID)
		);
		inserter.Insert();

		// The key is read back by node and account, newest created first, so if two keys share a
		// created time the returned row may not be the one just inserted.
		return LoadListSigningKey(nodeID, accountID);
	}

	public ListSigningKeyValues? LoadListSigningKey(Guid nodeID, Guid accountID)
	{
		// Taken around the read; the insert and the settings and account methods run without this
		// lock.
		lock (_lock)
		{
			return ListSigningKeyTable.GetTable()
				.SelectAllFields()
				.Where
				(
					ListSigningKeyTable.NodeID.Eq(nodeID.ToString()) &
					ListSigningKeyTable.GetAccountIdColumn().Eq(accountID.ToString())
				)
				.OrderBy(ListSigningKeyTable.GetCreatedColumn().Descending(), true)
				.Execute(_sqliteConnection)
				.Parse<ListSigningKeyValues>()
				.FirstOrDefault();
		}
	}

	public void SetStringSetting
	(
		string a,
		string? b
	)
	{
		var keyValue = KeyColumn.Value(a);
		var valueTypeValue = ValueTypeColumn.Value(SettingValueType.String.ToString());
		var valueValue = ValueColumn.Value(b);

		// Writes the value as type String; a later GetBoolSetting or GetBytesSetting for the same
		// key will not find it, because reads filter on type.
		var updater = SettingsTable.GetUpdater(_sqliteConnection);
		updater.SetCondition(keyValue);
		updater.SetUpdateValues(valueTypeValue, valueValue);
		// Update-then-insert: when no row matches the key, a new row is added; the type column is
		// overwritten too, so a key keeps only its latest type.
		var updated = updater.Update();

		if (updated  ==  0)
		{
			var inserter = SettingsTable.GetInserter(_sqliteConnection);
			inserter.Set(keyValue, valueTypeValue, valueValue);
			inserter.Insert();
		}
	}

	public void SetBoolSetting
	(
		string a,
		bool b
	)
	{
		var keyValue = KeyColumn.Value(a);
		var valueTypeValue = ValueTypeColumn.Value(SettingValueType.Bool.ToString());
		// Booleans are stored as one of two fixed strings that GetBoolSetting compares against;
		// changing either breaks reading existing rows.
		var valueValue = ValueColumn.Value(b ? StringTable.Lookup(-274352683) : StringTable.Lookup(-274352723));

		var updater = SettingsTable.GetUpdater(_sqliteConnection);
		updater.SetCondition(keyValue);
		updater.SetUpdateValues(valueTypeValue, valueValue);
		var updated = updater.Update();

		if (updated  ==  0)
		{
			var inserter = SettingsTable.GetInserter(_sqliteConnection);
			inserter.Set(keyValue, valueTypeValue, valueValue);
			inserter.Insert();
		}
	}

	/// <summary>
	/// Hex-encodes each byte with the shared format string; an empty array yields an empty string,
	/// which FromHexString reads back as null.
	/// </summary>
	static string ToHexString(byte[] bytes)
	{
		//  https://stackoverflow.com/questions/13152380/best-way-to-convert-byte-array-to-hexadecimal-string-and-vice-versa
		var hex = new StringBuilder(bytes.Length * 2);
		foreach (byte b in bytes)
			hex.AppendFormat(StringTable.Lookup(-274352675), b);
		return hex.ToString();
	}

	static byte[]? FromHexString(string? hex)
	{
		// Null or empty text means no bytes, so GetBytesSetting falls back to its default.
		if (string.IsNullOrEmpty(hex))
			return null;

		try
		{
			var NumberChars = hex.Length;
			// An odd length drops the last character: "ABC" gives one byte from "AB".
			var bytes = new byte[NumberChars / 2];
			for (int i = 0; i < NumberChars; i += 2)
				bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
			return bytes;
		}
		catch {}
		return null;
	}

	public void SetBytesSetting
	(
		string a,
		byte[]? b
	)
	{
		var keyValue = KeyColumn.Value(a);
		var valueTypeValue = ValueTypeColumn.Value(SettingValueType.Bytes.ToString());
		// Bytes are stored as hex text, two characters per byte; a null array stores a SQL null,
		// which reads back as the caller's default.
		var valueValue = ValueColumn.Value(b == null ? null : ToHexString(b));

		var updater = SettingsTable.GetUpdater(_sqliteConnection);
		updater.SetCondition(keyValue);
		updater.SetUpdateValues(valueTypeValue, valueValue);
		var updated = updater.Update();

		if (updated  ==  0)
		{
			var inserter = SettingsTable.GetInserter(_sqliteConnection);
			inserter.Set(keyValue, valueTypeValue, valueValue);
			inserter.Insert();
		}
	}

	/// <summary>
	/// Returns the stored string, or the default b when the key is missing, stored under another
	/// type, or null.
	/// </summary>
	public string? GetStringSetting
	(
		string a,
		string? b
	)
	{
		var reader = 
			SettingsTable.Select(KeyColumn, ValueTypeColumn, ValueColumn).Where
			(
				KeyColumn.Eq(a) &
				ValueTypeColumn.Eq(SettingValueType.String.ToString())
			)
			.Execute(_sqliteConnection);
		if (reader.HasRows)
		{
			var fromDatabase = reader.Parse<SettingsValues>().FirstOrDefault();
			if (fromDatabase is {})
			{
				// A stored null value counts as unset, so the default is returned.
				return fromDatabase.value ?? b;
			}
		}
		return b;
	}


	/// <summary>
	/// Returns true or false only for the two exact stored strings; any other text, a missing key
	/// or a different stored type yields the default b.
	/// </summary>
	public bool GetBoolSetting
	(
		string a,
		bool b
	)
	{
		var reader =
			SettingsTable.Select(KeyColumn, ValueTypeColumn, ValueColumn).Where
			(
				KeyColumn.Eq(a) &
				ValueTypeColumn.Eq(SettingValueType.Bool.ToString())
			)
			.Execute(_sqliteConnection);
		if (reader.HasRows)
		{
			var fromDatabase = reader.Parse<SettingsValues>().FirstOrDefault();
			if (fromDatabase is {})
			{
				if (fromDatabase.value  ==  StringTable.Lookup(-274352683))
				{
					return true;
				}
				if (fromDatabase.value  ==  StringTable.Lookup(-274352723))
				{
					return false;
				}
				return b;
			}
		}
		return b;
	}


	/// <summary>
	/// Returns decoded bytes, or the default b when the key is missing, typed differently, null or
	/// empty, or not valid hex.
	/// </summary>
	public byte[]? GetBytesSetting
	(
		string a,
		byte[]? b
	)
	{
		var reader =
			SettingsTable.Select(KeyColumn, ValueTypeColumn, ValueColumn).Where
			(
				KeyColumn.Eq(a) &
				ValueTypeColumn.Eq(SettingValueType.Bytes.ToString())
			)
			.Execute(_sqliteConnection);
		if (reader.HasRows)
		{
			var fromDatabase = reader.Parse<SettingsValues>().FirstOrDefault();
			if (fromDatabase  is {})
			{
				var bytes = FromHexString(fromDatabase.value);
				if (bytes  is {})
					return bytes;

				return b;
			}
		}
		return b;
	}

	public IReadOnlyList<AccountsValues> LoadAccounts() =>
		AccountsTable.GetTable().SelectAllFields().Execute(_sqliteConnection)
			.Parse<AccountsValues>().ToArray();

	/// <summary>
	/// Replaces the data blob of the account row with this id; an unknown id changes nothing.
	/// </summary>
	public void UpdateAccountData(long id, byte[] data)
	{
		var updater = AccountsTable.GetUpdater2(_sqliteConnection);
		updater.SetCondition(AccountsTable.GetIdColumn().Value(id));
		updater.SetUpdateValues(AccountsTable.GetDataColumn().Value(data));
		updater.Update();
	}

	/// <summary>
	/// Returns the value from Insert, which is the new row's id used by UpdateAccountData and
	/// DeleteAccount.
	/// </summary>
	public long InsertAccountData(byte[] data)
	{
		var inserter = AccountsTable.GetInserter2(_sqliteConnection);
		inserter.Set(AccountsTable.GetDataColumn().Value(data));
		return inserter.Insert();
	}

	public void DeleteAccount(in long id) =>
		AccountsTable.GetTable().DeleteWhere(_sqliteConnection, AccountsTable.GetIdColumn().Eq(id));

	/// <summary>
	/// Converts a UTC time to the signed tick count stored in the created and updated columns.
	/// </summary>
	public static long ToTicksSinceEpoch(DateTime dateTime)
	{
		// Only UTC values are accepted, so a Local or Unspecified DateTime is rejected rather than
		// shifted by the machine's offset.
		if (dateTime.Kind  !=  DateTimeKind.Utc)
		{
			throw new ArgumentException
			(
				StringTable.Lookup(-274352696)
			);
		}
		// Ticks are 100 ns units counted from 2020-01-01 UTC, so one second after the epoch gives
		// 10,000,000 and any time before the epoch gives a negative value.
		return (dateTime - _Epoch).Ticks;
	}

	/// <summary>
	/// Inverse of ToTicksSinceEpoch; the result carries the epoch's Utc kind, so a round trip
	/// preserves the instant.
	/// </summary>
	public static DateTime FromTicksSinceEpoch(long ticks) =>
		_Epoch.AddTicks(ticks);

	/// <summary>
	/// Upserts each account keyed by its account ID and stamps every row in the batch with the same
	/// updated time; rows absent from the list are kept.
	/// </summary>
	public void SaveKnownAccounts(IReadOnlyList<AccountInfo> knownAccounts)
	{
		// Read once so all rows from one save share a single timestamp.
		var updated = ToTicksSinceEpoch(DateTime.UtcNow);

		foreach (var account in knownAccounts)
		{
			AccountInfoTable.GetTable().InsertOrUpdateIfAlreadyExists
			(
				_sqliteConnection,
				AccountInfoTable.GetAccountIdColumn().Eq(account.GetAccountId().ToString()),
				AccountInfoTable.Name.Value(account.Name),
				AccountInfoTable.GetEmailColumn().Value(account.GetEmail()),
				AccountInfoTable.GetNeutralIdentifierColumn().Value(account.GetNeutralIdentifier()),
				AccountInfoTable.GetUpdatedColumn().Value(updated)
			);
		}
	}

	public IReadOnlyList<AccountInfo> LoadKnownAccounts()
	{
		var entries = AccountInfoTable.GetTable().SelectAllFields().Execute(_sqliteConnection)
			.Parse<KnownAccountInfoValues>();

		var result = new List<AccountInfo>();
		foreach (var entry in entries)
		{
			// Rows with an account ID that is not a GUID are skipped instead of failing the whole
			// load.
			if (!Guid.TryParse(entry.accountID, out var accountID))
				continue;
			AccountInfo account = new
			(
				accountID,
				entry.name,
				entry.email,
				entry.neutralIdentifier
			);

			result.Add(account);
		}
		return result;
	}

	/// <summary>
	/// Upserts each group keyed by its license group ID, stamping all with one updated time; groups
	/// not in the list are kept.
	/// </summary>
	public void SaveKnownLicenseGroups(IReadOnlyList<LicenseGroupInfo> knownGroups)
	{
		var updated = ToTicksSinceEpoch(DateTime.UtcNow);

		foreach (var group in knownGroups)
		{
			LicenseGroupTable.GetTable().InsertOrUpdateIfAlreadyExists
			(
				_sqliteConnection,
				LicenseGroupTable.LicenseGroupID.Eq(group.LicenseGroupID.ToString()),
				LicenseGroupTable.Name.Value(group.Name),
				LicenseGroupTable.GetAccountIdColumn().Value(group.GetAccountId().ToString()),
				LicenseGroupTable.GetUpdatedColumn().Value(updated)
			);
		}
	}

	public IReadOnlyList<LicenseGroupInfo> LoadKnownLicenseGroups()
	{
		var entries = LicenseGroupTable.GetTable().SelectAllFields().Execute(_sqliteConnection)
			.Parse<KnownLicenseGroupInfoValues>();

		var result = new List<LicenseGroupInfo>();
		foreach (var entry in entries)
		{
			// A row is skipped when either its account ID or its license group ID fails to parse.
			if (!Guid.TryParse(entry.accountID, out var accountID))
				continue;
			if (!Guid.TryParse(entry.licenseGroupID, out var licenseGroupID))
				continue;
			LicenseGroupInfo licenseGroup = new
			(
				licenseGroupID,
				accountID,
				entry.name
			);

			result.Add(licenseGroup);
		}
		return result;
	}

	/// <summary>
	/// Pairs a flag with its operations; GetAllOperations drops the operations when the flag is
	/// false.
	/// </summary>
	internal static (bool, ILocalDatabaseOperation<LocalDatabase>[]) CreateOperationGroup
	(
		bool enabled,
		ILocalDatabaseOperation<LocalDatabase>[] operations
	) =>
		(enabled, operations);

	internal static (bool, ILocalDatabaseOperation<LocalDatabase>[]) CreateEnabledOperationGroup
	(
		ILocalDatabaseOperation<LocalDatabase>[] operations
	) =>
		(true, operations);

	#endregion 
	#region Schema information

	#region AccountsTable

	private static class AccountsTable
	{
		static readonly SqliteTableDef _table = AccountsTableDef.Table;
		static readonly SqliteTableColumnDef<long> _idColumn = GetTable().IDColumn;
		static readonly SqliteTableColumnDef<byte[]> _dataColumn = AccountsTableDef.DataColumn;

		public static SqliteTableDef GetTable() =>
			_table;

		public static SqliteTableColumnDef<long> GetIdColumn() =>
			_idColumn;

		public static SqliteTableColumnDef<byte[]> GetDataColumn() =>
			_dataColumn;

		public static SqliteTableDef.IInserter GetInserter2(SqliteConnection connection) =>
			GetTable().GetInserter(connection);

		public static SqliteTableDef.IUpdater GetUpdater2(SqliteConnection connection) =>
			GetTable().GetUpdater(connection);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	private static class AccountsTableDef
	{
		internal static readonly SqliteTableColumnDef<byte[]> DataColumn;
		internal static readonly SqliteTableDef Table;

		static AccountsTableDef()
		{
			DataColumn = new SqliteTableColumnDef<byte[]>(StringTable.Lookup(-274351172), StringTable.Lookup(-274351191), false, null);
			var table = new SqliteTableDef(StringTable.Lookup(-274351146), StringTable.Lookup(-274351161));
			table.Add(DataColumn);
			Table = table;
		}
	}

	public class AccountsValues : IValuesType, IValuesWithID
	{
		public long id
		{ get; set; }

		public byte[] data
		{ get; set; }

		/// <summary>
		/// Byte estimate of a row: the id plus the blob length; data must not be null here or this
		/// throws.
		/// </summary>
		int IValuesType.MeasureBytes() =>
			sizeof(long) +
			data.Length;
	}

	#endregion 
	#region SubmitListSigningKeyTable

	[EditorBrowsable(EditorBrowsableState.Never)]
	private static class ListSigningKeyTableDef
	{
		internal static readonly SqliteTableColumnDef<string> SubmitKeyIdColumn;
		internal static readonly SqliteTableColumnDef<byte[]> PrivateKeyColumn;
		internal static readonly SqliteTableColumnDef<byte[]> PublicKeyColumn;
		internal static readonly SqliteTableColumnDef<string> NodeIdColumn;
		internal static readonly SqliteTableColumnDef<string> AccountIdColumn;
		internal static readonly SqliteTableColumnDef<long> CreatedColumn;
		internal static readonly SqliteTableColumnDef<long?> RegisteredColumn;
		internal static readonly SqliteTableColumnDef<long> ListBucketIdColumn;
		internal static readonly SqliteTableDef Table;

		static ListSigningKeyTableDef()
		{
			SubmitKeyIdColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351464), StringTable.Lookup(-274351590), false, null);
			PrivateKeyColumn = new SqliteTableColumnDef<byte[]>(StringTable.Lookup(-274351429), StringTable.Lookup(-274351191), false, null);
			PublicKeyColumn = new SqliteTableColumnDef<byte[]>(StringTable.Lookup(-274351446), StringTable.Lookup(-274351191), false, null);
			NodeIdColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351398), StringTable.Lookup(-274351590), false, null);
			AccountIdColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351126), StringTable.Lookup(-274351590), false, null);
			CreatedColumn = new SqliteTableColumnDef<long>(StringTable.Lookup(-274351419), StringTable.Lookup(-274351112), false, null);
			RegisteredColumn = new SqliteTableColumnDef<long?>(StringTable.Lookup(-274351369), StringTable.Lookup(-274351112), true, null);
			ListBucketIdColumn = new SqliteTableColumnDef<long>(StringTable.Lookup(-274351386), StringTable.Lookup(-274351112), false, null);
			var table = new SqliteTableDef(StringTable.Lookup(-274352869), StringTable.Lookup(-274351161));
			table.Add(SubmitKeyIdColumn);
			table.Add(PrivateKeyColumn);
			table.Add(PublicKeyColumn);
			table.Add(NodeIdColumn);
			table.Add(AccountIdColumn);
			table.Add(CreatedColumn);
			table.Add(RegisteredColumn);
			table.Add(ListBucketIdColumn);
			Table = table;
		}
	}

	private static class ListSigningKeyTable
	{
		static readonly SqliteTableDef _table = ListSigningKeyTableDef.Table;
		static readonly SqliteTableColumnDef<long> _idColumn = GetTable().IDColumn;
		static readonly SqliteTableColumnDef<string> _submitKeyIdColumn = ListSigningKeyTableDef.SubmitKeyIdColumn;
		static readonly SqliteTableColumnDef<byte[]> _privateKeyColumn = ListSigningKeyTableDef.PrivateKeyColumn;
		static readonly SqliteTableColumnDef<byte[]> _publicKeyColumn = ListSigningKeyTableDef.PublicKeyColumn;
		static readonly SqliteTableColumnDef<string> _nodeIdColumn = ListSigningKeyTableDef.NodeIdColumn;
		static readonly SqliteTableColumnDef<string> _accountIdColumn = ListSigningKeyTableDef.AccountIdColumn;
		static readonly SqliteTableColumnDef<long> _createdColumn = ListSigningKeyTableDef.CreatedColumn;
		static readonly SqliteTableColumnDef<long?> _registeredColumn = ListSigningKeyTableDef.RegisteredColumn;
		static readonly SqliteTableColumnDef<long> _listBucketIdColumn = ListSigningKeyTableDef.ListBucketIdColumn;

		public static SqliteTableDef GetTable() =>
			_table;

		public static SqliteTableColumnDef<long> GetIdColumn() =>
			_idColumn;

		public static SqliteTableColumnDef<string> GetSubmitKeyIdColumn() =>
			_submitKeyIdColumn;

		public static SqliteTableColumnDef<byte[]> GetPrivateKeyColumn() =>
			_privateKeyColumn;

		public static SqliteTableColumnDef<byte[]> GetPublicKeyColumn() =>
			_publicKeyColumn;

		public static SqliteTableColumnDef<string> NodeID =>
			_nodeIdColumn;

		public static SqliteTableColumnDef<string> GetAccountIdColumn() =>
			_accountIdColumn;

		public static SqliteTableColumnDef<long> GetCreatedColumn() =>
			_createdColumn;

		public static SqliteTableColumnDef<long?> GetRegisteredColumn() =>
			_registeredColumn;

		public static SqliteTableColumnDef<long> GetListBucketIdColumn() =>
			_listBucketIdColumn;

		public static SqliteTableDef.IInserter GetInserter6(SqliteConnection connection) =>
			GetTable().GetInserter(connection);

		public static SqliteTableDef.IUpdater GetUpdater6(SqliteConnection connection) =>
			GetTable().GetUpdater(connection);
	}

	public class ListSigningKeyValues : IValuesType, IValuesWithID
	{
		public long id
		{ get; set; }

		public string submitListSigningKeyID
		{ get; set; }

		public byte[] privateKey
		{ get; set; }

		public byte[] publicKey
		{ get; set; }

		public string nodeID
		{ get; set; }

		public string accountID
		{ get; set; }

		public long created
		{ get; set; }

		public long? registered
		{ get; set; }

		public long listBucketID
		{ get; set; }

		//  Genuine estimate, could be a bit larger
		int IValuesType.MeasureBytes() =>
			sizeof(long) +
			(submitListSigningKeyID is {} submitKeyID ? Encoding.UTF8.GetByteCount(submitKeyID) : 1) + privateKey.Length + publicKey.Length +
			(nodeID is {} node ? Encoding.UTF8.GetByteCount(node) : 1) +
			(accountID is {} account ? Encoding.UTF8.GetByteCount(account) : 1) + sizeof(int) + sizeof(int) + sizeof(int);
	}

	#endregion 
	#region KnownLicenseGroupsTable

	[EditorBrowsable(EditorBrowsableState.Never)]
	private static class LicenseGroupTableDef
	{
		internal static readonly SqliteTableColumnDef<long> UpdatedColumn;
		internal static readonly SqliteTableColumnDef<string> LicenseGroupIdColumn;
		internal static readonly SqliteTableColumnDef<string> AccountIdColumn;
		internal static readonly SqliteTableColumnDef<string> NameColumn;
		internal static readonly SqliteTableDef Table;

		static LicenseGroupTableDef()
		{
			UpdatedColumn = new SqliteTableColumnDef<long>(StringTable.Lookup(-274351154), StringTable.Lookup(-274351112), false, null);
			LicenseGroupIdColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351543), StringTable.Lookup(-274351590), false, null);
			AccountIdColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351126), StringTable.Lookup(-274351590), false, null);
			NameColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351609), StringTable.Lookup(-274351590), false, null);
			var table = new SqliteTableDef(StringTable.Lookup(-274351492), StringTable.Lookup(-274351161));
			table.Add(UpdatedColumn);
			table.Add(LicenseGroupIdColumn);
			table.Add(AccountIdColumn);
			table.Add(NameColumn);
			Table = table;
		}
	}

	private static class LicenseGroupTable
	{
		static readonly SqliteTableDef _table = LicenseGroupTableDef.Table;
		static readonly SqliteTableColumnDef<long> _idColumn = GetTable().IDColumn;
		static readonly SqliteTableColumnDef<long> _updatedColumn = LicenseGroupTableDef.UpdatedColumn;
		static readonly SqliteTableColumnDef<string> _licenseGroupIdColumn = LicenseGroupTableDef.LicenseGroupIdColumn;
		static readonly SqliteTableColumnDef<string> _accountIdColumn = LicenseGroupTableDef.AccountIdColumn;
		static readonly SqliteTableColumnDef<string> _nameColumn = LicenseGroupTableDef.NameColumn;

		public static SqliteTableDef GetTable() =>
			_table;

		public static SqliteTableColumnDef<long> GetIdColumn() =>
			_idColumn;

		public static SqliteTableColumnDef<long> GetUpdatedColumn() =>
			_updatedColumn;

		public static SqliteTableColumnDef<string> LicenseGroupID =>
			_licenseGroupIdColumn;

		public static SqliteTableColumnDef<string> GetAccountIdColumn() =>
			_accountIdColumn;

		public static SqliteTableColumnDef<string> Name =>
			_nameColumn;

		public static SqliteTableDef.IInserter GetInserter4(SqliteConnection connection) =>
			GetTable().GetInserter(connection);

		public static SqliteTableDef.IUpdater GetUpdater4(SqliteConnection connection) =>
			GetTable().GetUpdater(connection);
	}

	public class KnownLicenseGroupInfoValues : IValuesType, IValuesWithID
	{
		public long id
		{ get; set; }

		public long updated
		{ get; set; }

		public string licenseGroupID
		{ get; set; }

		public string accountID
		{ get; set; }

		public string name
		{ get; set; }

		//  Genuine estimate, could be a bit larger
		int IValuesType.MeasureBytes() =>
			sizeof(long) + sizeof(int) +
			(licenseGroupID is {} group ? Encoding.UTF8.GetByteCount(group) : 1) +
			(accountID is {} account ? Encoding.UTF8.GetByteCount(account) : 1) +
			(name is {} groupName ? Encoding.UTF8.GetByteCount(groupName) : 1);
	}

	/// <summary>
	/// Equality compares the fields, including the mutable account ID, so changing it with
	/// SetAccountId changes equality and hash.
	/// </summary>
	public sealed record LicenseGroupInfo
	{
		readonly Guid _licenseGroupId;
		Guid _accountId;
		readonly string _name;

		public LicenseGroupInfo(Guid licenseGroupId, Guid accountId, string name)
		{
			_licenseGroupId = licenseGroupId;
			_accountId = accountId;
			_name = name;
		}

		public Guid LicenseGroupID
		{
			get => _licenseGroupId;
			init => _licenseGroupId = value;
		}

		public Guid GetAccountId() =>
			_accountId;

		public void SetAccountId(Guid accountId) =>
			_accountId = accountId;

		public string Name
		{
			get => _name;
			init => _name = value;
		}

		public void Deconstruct(out Guid licenseGroupId, out Guid accountId, out string name)
		{
			licenseGroupId = LicenseGroupID;
			accountId = GetAccountId();
			name = Name;
		}
	}

	#endregion 
	#region KnownAccountsTable

	[EditorBrowsable(EditorBrowsableState.Never)]
	private static class AccountInfoTableDef
	{
		internal static readonly SqliteTableColumnDef<long> UpdatedColumn;
		internal static readonly SqliteTableColumnDef<string> AccountIdColumn;
		internal static readonly SqliteTableColumnDef<string> NameColumn;
		internal static readonly SqliteTableColumnDef<string> EmailColumn;
		internal static readonly SqliteTableColumnDef<string> NeutralIdentifierColumn;
		internal static readonly SqliteTableDef Table;

		static AccountInfoTableDef()
		{
			UpdatedColumn = new SqliteTableColumnDef<long>(StringTable.Lookup(-274351154), StringTable.Lookup(-274351112), false, null);
			AccountIdColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351126), StringTable.Lookup(-274351590), false, null);
			NameColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351609), StringTable.Lookup(-274351590), false, null);
			EmailColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351604), StringTable.Lookup(-274351590), false, null);
			NeutralIdentifierColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351560), StringTable.Lookup(-274351590), false, null);
			var table = new SqliteTableDef(StringTable.Lookup(-274351536), StringTable.Lookup(-274351161));
			table.Add(UpdatedColumn);
			table.Add(AccountIdColumn);
			table.Add(NameColumn);
			table.Add(EmailColumn);
			table.Add(NeutralIdentifierColumn);
			Table = table;
		}
	}

	private static class AccountInfoTable
	{
		static readonly SqliteTableDef _table = AccountInfoTableDef.Table;
		static readonly SqliteTableColumnDef<long> _idColumn = GetTable().IDColumn;
		static readonly SqliteTableColumnDef<long> _updatedColumn = AccountInfoTableDef.UpdatedColumn;
		static readonly SqliteTableColumnDef<string> _accountIdColumn = AccountInfoTableDef.AccountIdColumn;
		static readonly SqliteTableColumnDef<string> _nameColumn = AccountInfoTableDef.NameColumn;
		static readonly SqliteTableColumnDef<string> _emailColumn = AccountInfoTableDef.EmailColumn;
		static readonly SqliteTableColumnDef<string> _neutralIdentifierColumn = AccountInfoTableDef.NeutralIdentifierColumn;

		public static SqliteTableDef GetTable() =>
			_table;

		public static SqliteTableColumnDef<long> GetIdColumn() =>
			_idColumn;

		public static SqliteTableColumnDef<long> GetUpdatedColumn() =>
			_updatedColumn;

		public static SqliteTableColumnDef<string> GetAccountIdColumn() =>
			_accountIdColumn;

		public static SqliteTableColumnDef<string> Name =>
			_nameColumn;

		public static SqliteTableColumnDef<string> GetEmailColumn() =>
			_emailColumn;

		public static SqliteTableColumnDef<string> GetNeutralIdentifierColumn() =>
			_neutralIdentifierColumn;

		public static SqliteTableDef.IInserter GetInserter3(SqliteConnection connection) =>
			GetTable().GetInserter(connection);

		public static SqliteTableDef.IUpdater GetUpdater3(SqliteConnection connection) =>
			GetTable().GetUpdater(connection);
	}

	public class KnownAccountInfoValues : IValuesType, IValuesWithID
	{
		public long id
		{ get; set; }

		public long updated
		{ get; set; }

		public string accountID
		{ get; set; }

		public string name
		{ get; set; }

		public string email
		{ get; set; }

		public string neutralIdentifier
		{ get; set; }

		//  Genuine estimate, could be a bit larger
		int IValuesType.MeasureBytes() =>
			sizeof(long) + sizeof(int) +
			(accountID is {} account ? Encoding.UTF8.GetByteCount(account) : 1) +
			(name is {} accountName ? Encoding.UTF8.GetByteCount(accountName) : 1) +
			(email is {} address ? Encoding.UTF8.GetByteCount(address) : 1) +
			(neutralIdentifier is {} identifier ? Encoding.UTF8.GetByteCount(identifier) : 1);
	}

	/// <summary>
	/// Equality covers the mutable ID, email and identifier fields, so mutating them while the
	/// record sits in a set or dictionary key breaks lookups.
	/// </summary>
	public sealed record AccountInfo
	{
		Guid _accountId;
		readonly string _name;
		string _email;
		string _neutralIdentifier;

		public AccountInfo(Guid accountId, string name, string email, string neutralIdentifier)
		{
			_accountId = accountId;
			_name = name;
			_email = email;
			_neutralIdentifier = neutralIdentifier;
		}

		public Guid GetAccountId() =>
			_accountId;

		public void SetAccountId(Guid accountId) =>
			_accountId = accountId;

		public string Name
		{
			get => _name;
			init => _name = value;
		}

		public string GetEmail() =>
			_email;

		public void SetEmail(string email) =>
			_email = email;

		public string GetNeutralIdentifier() =>
			_neutralIdentifier;

		public void SetNeutralIdentifier(string neutralIdentifier) =>
			_neutralIdentifier = neutralIdentifier;

		/// <summary>
		/// The account as the console shows it: its name and address.
		/// </summary>
		public string ToDisplayText() =>
			Name + " (" + _email + ")";

		public void Deconstruct(out Guid accountId, out string name, out string email, out string neutralIdentifier)
		{
			accountId = GetAccountId();
			name = Name;
			email = GetEmail();
			neutralIdentifier = GetNeutralIdentifier();
		}
	}

	#endregion
	#region NodeIdentityTable

	[EditorBrowsable(EditorBrowsableState.Never)]
	private static class NodeIdentityTableDef
	{
		internal static readonly SqliteTableColumnDef<string> NodeIdColumn;
		internal static readonly SqliteTableColumnDef<byte[]> PrivateKeyColumn;
		internal static readonly SqliteTableColumnDef<byte[]> NodeCertificateColumn;
		internal static readonly SqliteTableColumnDef<byte[]> IntermediateCertificateColumn;
		internal static readonly SqliteTableColumnDef<byte[]> RootCertificateColumn;
		internal static readonly SqliteTableColumnDef<string> EnvironmentIdColumn;
		internal static readonly SqliteTableDef Table;

		static NodeIdentityTableDef()
		{
			NodeIdColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274351398), StringTable.Lookup(-274351590), false, null);
			PrivateKeyColumn = new SqliteTableColumnDef<byte[]>(StringTable.Lookup(-274351429), StringTable.Lookup(-274351191), false, null);
			NodeCertificateColumn = new SqliteTableColumnDef<byte[]>(StringTable.Lookup(-274352882), StringTable.Lookup(-274351191), false, null);
			IntermediateCertificateColumn = new SqliteTableColumnDef<byte[]>(StringTable.Lookup(-274352864), StringTable.Lookup(-274351191), false, null);
			RootCertificateColumn = new SqliteTableColumnDef<byte[]>(StringTable.Lookup(-274352830), StringTable.Lookup(-274351191), false, null);
			EnvironmentIdColumn = new SqliteTableColumnDef<string>(StringTable.Lookup(-274352780), StringTable.Lookup(-274351590), false, null);
			var table = new SqliteTableDef(StringTable.Lookup(-274352792), StringTable.Lookup(-274351161));
			table.Add(NodeIdColumn);
			table.Add(PrivateKeyColumn);
			table.Add(NodeCertificateColumn);
			table.Add(IntermediateCertificateColumn);
			table.Add(RootCertificateColumn);
			table.Add(EnvironmentIdColumn);
			Table = table;
		}
	}

	private static class NodeIdentityTable
	{
		static readonly SqliteTableDef _table = NodeIdentityTableDef.Table;
		static readonly SqliteTableColumnDef<long> _idColumn = GetTable().IDColumn;
		static readonly SqliteTableColumnDef<string> _nodeIdColumn = NodeIdentityTableDef.NodeIdColumn;
		static readonly SqliteTableColumnDef<byte[]> _privateKeyColumn = NodeIdentityTableDef.PrivateKeyColumn;
		static readonly SqliteTableColumnDef<byte[]> _nodeCertificateColumn = NodeIdentityTableDef.NodeCertificateColumn;
		static readonly SqliteTableColumnDef<byte[]> _intermediateCertificateColumn = NodeIdentityTableDef.IntermediateCertificateColumn;
		static readonly SqliteTableColumnDef<byte[]> _rootCertificateColumn = NodeIdentityTableDef.RootCertificateColumn;
		static readonly SqliteTableColumnDef<string> _environmentIdColumn = NodeIdentityTableDef.EnvironmentIdColumn;

		public static SqliteTableDef GetTable() =>
			_table;

		public static SqliteTableColumnDef<long> GetIdColumn() =>
			_idColumn;

		public static SqliteTableColumnDef<string> NodeID =>
			_nodeIdColumn;

		public static SqliteTableColumnDef<byte[]> GetPrivateKeyColumn() =>
			_privateKeyColumn;

		public static SqliteTableColumnDef<byte[]> GetNodeCertificateColumn() =>
			_nodeCertificateColumn;

		public static SqliteTableColumnDef<byte[]> GetIntermediateCertificateColumn() =>
			_intermediateCertificateColumn;

		public static SqliteTableColumnDef<byte[]> GetRootCertificateColumn() =>
			_rootCertificateColumn;

		public static SqliteTableColumnDef<string> GetEnvironmentIdColumn() =>
			_environmentIdColumn;

		public static SqliteTableDef.IInserter GetInserter5(SqliteConnection connection) =>
			GetTable().GetInserter(connection);

		public static SqliteTableDef.IUpdater GetUpdater5(SqliteConnection connection) =>
			GetTable().GetUpdater(connection);
	}

	public class NodeIdentityValues : IValuesType, IValuesWithID
	{
		public long id
		{ get; set; }

		public string nodeID
		{ get; set; }

		public byte[] privateKey
		{ get; set; }

		public byte[] nodeCertificate
		{ get; set; }

		public byte[] intermediateCertificate
		{ get; set; }

		public byte[] rootCertificate
		{ get; set; }

		public string environmentID
		{ get; set; }

		//  Genuine estimate, could be a bit larger
		int IValuesType.MeasureBytes() =>
			sizeof(long) +
				(nodeID is {} node ? Encoding.UTF8.GetByteCount(node) : 1) +
				privateKey.Length +
				nodeCertificate.Length +
				intermediateCertificate.Length +
				rootCertificate.Length +
				(environmentID is {} environment ? Encoding.UTF8.GetByteCount(environment) : 1);
	}


	[KeepNames]
	public class NodeIdentityValuesWithID
	{
		public NodeIdentityValuesWithID
		(
			Guid nodeID,
			byte[] privateKey,
			byte[] nodeCertificate,
			byte[] intermediateCertificate,
			byte[] rootCertificate,
			Guid environmentID
		) {
			NodeID = nodeID;
			PrivateKey = privateKey;
			NodeCertificate = nodeCertificate;
			IntermediateCertificate = intermediateCertificate;
			RootCertificate = rootCertificate;
			EnvironmentID = environmentID;
		}

		public Guid NodeID
		{ get; }

		public byte[] PrivateKey
		{ get; }

		public byte[] NodeCertificate
		{ get; }

		public byte[] IntermediateCertificate
		{ get; }

		public byte[] RootCertificate
		{ get; }

		public Guid EnvironmentID
		{ get; }
	}

	#endregion 
	#region SettingsTable

	[KeepNames]
	private class SettingsValues
	{
		public string? key
		{
			get; set;
		}

		public string? type
		{
			get; set;
		}

		public string? value
		{
			get; set;
		}
	}

	/// <summary>
	/// The member names are stored as text in the type column; renaming one orphans settings
	/// already saved under the old name.
	/// </summary>
	public enum SettingValueType
	{
		String,
		Bool,
		Bytes
	}

	#endregion 
	#region Operations

	private abstract class LocalDatabaseOperationBase :
		ILocalDatabaseOperation<AppDataStore>,
		ILocalDatabaseOperation<LocalDatabase>
	{
		public abstract string OperationName
		{ get; }

		public abstract Task<bool> Perform(AppDataStore database, SqliteConnection connection, Action<string> log);

		/// <summary>
		/// Lets the base database run these operations; any database other than AppDataStore
		/// reports failure instead of throwing.
		/// </summary>
		public async Task<bool> Perform(LocalDatabase database, SqliteConnection connection, Action<string> log)
		{
			if (database is not AppDataStore appDataStore)
				return false;
			return await Perform(appDataStore, connection, log);
		}
	}

	private sealed class CreateNodeIdentityTableOperation : LocalDatabaseOperationBase
	{
		public override string OperationName =>
			StringTable.Lookup(-274351337);

		public override async Task<bool> Perform(AppDataStore database, SqliteConnection connection, Action<string> log)
		{
			// Idempotent, so running the operations on an existing database leaves its tables and
			// data in place.
			NodeIdentityTable.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class CreateSettingsTableOperation : LocalDatabaseOperationBase
	{
		public override string OperationName =>
			StringTable.Lookup(-274351307);

		public override async Task<bool> Perform(AppDataStore database, SqliteConnection connection, Action<string> log)
		{
			SettingsTable.CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class CreateAccountsTableOperation : LocalDatabaseOperationBase
	{
		public override string OperationName =>
			StringTable.Lookup(-274351950);

		public override async Task<bool> Perform(AppDataStore database, SqliteConnection connection, Action<string> log)
		{
			AccountsTable.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class CreateKnownInfoTablesOperation : LocalDatabaseOperationBase
	{
		public override string OperationName =>
			StringTable.Lookup(-274351956);

		public override async Task<bool> Perform(AppDataStore database, SqliteConnection connection, Action<string> log)
		{
			AccountInfoTable.GetTable().CreateTableIfNotExists(connection);
			// Both known-info tables are created in one operation, so they appear or fail
			// together.
			LicenseGroupTable.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	private sealed class CreateListSigningKeysOperation : LocalDatabaseOperationBase
	{
		public override string OperationName =>
			StringTable.Lookup(-274351924);

		public override async Task<bool> Perform(AppDataStore database, SqliteConnection connection, Action<string> log)
		{
			ListSigningKeyTable.GetTable().CreateTableIfNotExists(connection);
			return true;
		}
	}

	#endregion 

	#endregion
}
