/*
 * Defines the Entity Framework context for the client's local SQL Server Compact database,
 * exposing one set per stored entity and registering a mapping class for each in OnModelCreating.
 * A static constructor turns off database initialization before any context is used. A shared
 * connection factory and a configured connection string let StartKeepAlive open one connection
 * that stays in a static field.
 */
using System.Configuration;
using System.Data.SqlServerCe;
using System.Text;
using System.Data.Entity;
using System.Data.Common;
using System.Data.Entity.ModelConfiguration;


using Obvilin.Client.LocalDatabase.Mapping;
using System.Data.Entity.Infrastructure;
using SqlCeConnectionFactory = System.Data.Entity.Infrastructure.SqlCeConnectionFactory;

namespace Obvilin.Client.LocalDatabase
{
	/// <summary>
	/// Each DbSet has a matching map registered in OnModelCreating, so a new entity needs both a
	/// property here and a map added there.
	/// </summary>
	public class ObvilinLocalDBContext : DbContext
	{
		public DbSet<ArchiveData> ArchiveDatas { get; set; }
		public DbSet<ContinuousBlock> ContinuousBlocks { get; set; }
		public DbSet<DetectorLog> DetectorLogs { get; set; }
		public DbSet<DetectorRule> DetectorRules { get; set; }
		public DbSet<FirewallBanInstruction> FirewallBanInstructions { get; set; }
		public DbSet<GeoIPDataOverride> GeoIPDataOverrides { get; set; }
		public DbSet<GlobalBlacklistIPAddress> GlobalBlacklistIPAddresses { get; set; }
		public DbSet<IPEvent4> IPEvent4s { get; set; }
		public DbSet<KnownGeoIP> KnownGeoIPs { get; set; }
		public DbSet<LargeKeyValueStorage> LargeKeyValueStorages { get; set; }
		public DbSet<LicensedHost> LicensedHosts { get; set; }
		public DbSet<License> Licenses { get; set; }
		public DbSet<LocalBlacklistIPAddress> LocalBlacklistIPAddresses { get; set; }
		public DbSet<LocalBlacklistIPAddressRange> LocalBlacklistIPAddressRanges { get; set; }
		public DbSet<Pardon> Pardons { get; set; }
		public DbSet<Setting> Settings { get; set; }
		public DbSet<SMTPExchangeConnector> SMTPExchangeConnectors { get; set; }
		public DbSet<SMTPExchangeRule> SMTPExchangeRules { get; set; }
		public DbSet<SQLLogonRule> SQLLogonRules { get; set; }
		public DbSet<WhitelistIPAddress> WhitelistIPAddresses { get; set; }
		public DbSet<WhitelistIPAddressRange> WhitelistIPAddressRanges { get; set; }
		public DbSet<WinlogonRule> WinlogonRules { get; set; }
		public DbSet<CompactContinuousBlock> CompactContinuousBlocks { get; set; }

		/// <summary>
		/// SqlCeConnectionFactory takes a provider invariant name, resolved here once at type load
		/// and shared by every call to CreateConnection.
		/// </summary>
		static readonly SqlCeConnectionFactory _connectionFactory = new SqlCeConnectionFactory(StringResolver.GetString(2036221570));

		static ObvilinLocalDBContext()
		{
			// A null initializer stops Entity Framework from creating or changing the schema, so
			// the database file must already match the mappings or queries fail at run time.
			Database.SetInitializer<ObvilinLocalDBContext>(null);
		}

		private static DbConnection CreateConnection()
		{
			// The connection string is read by name from the application configuration, and a
			// missing entry makes the indexer return null and the property access throw.
			return _connectionFactory.CreateConnection(ConfigurationManager.ConnectionStrings[StringResolver.GetString(2036221612)].ConnectionString);
		}


		/// <summary>
		/// Holds the connection opened by StartKeepAlive; nothing in this class closes or disposes
		/// it, so it stays open until the process ends.
		/// </summary>
		private static DbConnection _keepAliveConnection = null;
        /// <summary>
        /// This establishes a minimum lifetime for a connection to the database.
        /// </summary>
		public static void StartKeepAlive()
		{
			_keepAliveConnection = CreateConnection();
			// Opening happens here, so any failure to reach the database file surfaces from
			// StartKeepAlive rather than later.
			_keepAliveConnection.Open();
		}

		/// <summary>
		/// Registration order does not matter to the model builder.
		/// </summary>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			modelBuilder.Configurations.Add(new ArchiveDataMap());
			modelBuilder.Configurations.Add(new ContinuousBlockMap());
			modelBuilder.Configurations.Add(new CompactContinuousBlockMap());
			modelBuilder.Configurations.Add(new DetectorLogMap());
			modelBuilder.Configurations.Add(new DetectorRuleMap());
			modelBuilder.Configurations.Add(new FirewallBanInstructionMap());
			modelBuilder.Configurations.Add(new GeoIPDataOverrideMap());
			modelBuilder.Configurations.Add(new GlobalBlacklistIPAddressMap());
			modelBuilder.Configurations.Add(new IPEvent4Map());
			modelBuilder.Configurations.Add(new KnownGeoIPMap());
			modelBuilder.Configurations.Add(new LargeKeyValueStorageMap());
			modelBuilder.Configurations.Add(new LicensedHostMap());
			modelBuilder.Configurations.Add(new LicenseMap());
			modelBuilder.Configurations.Add(new LocalBlacklistIPAddressMap());
			modelBuilder.Configurations.Add(new LocalBlacklistIPAddressRangeMap());
			modelBuilder.Configurations.Add(new PardonMap());
			modelBuilder.Configurations.Add(new SettingMap());
			modelBuilder.Configurations.Add(new SMTPExchangeConnectorMap());
			modelBuilder.Configurations.Add(new SMTPExchangeRuleMap());
			modelBuilder.Configurations.Add(new WhitelistIPAddressMap());
			modelBuilder.Configurations.Add(new WhitelistIPAddressRangeMap());
			modelBuilder.Configurations.Add(new WinlogonRuleMap());
			modelBuilder.Configurations.Add(new SQLLogonRuleMap());
		}
	}
}
