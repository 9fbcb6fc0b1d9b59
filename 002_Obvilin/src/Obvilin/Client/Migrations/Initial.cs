/*
 * Defines an Entity Framework schema migration that builds the client's initial database. Up
 * creates fifteen tables, each keyed by a non-nullable Guid, and Down drops the same fifteen. Only
 * one relationship is declared: SMTPExchangeConnector references SMTPExchangeRule, with an index
 * on the referencing column and cascading delete. The explicit IMigrationMetadata members supply
 * the identifier the framework records once the migration is applied, and the target model
 * snapshot, which is read from a resource embedded with this class. The migrator calls Up when
 * moving the database to this migration and Down when rolling it back.
 */
namespace Obvilin.Client.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    /// <summary>
    /// The builder calls in Up and Down add schema operations to the migration. The framework turns
    /// those operations into SQL and runs them, so no method here touches the database directly.
    /// </summary>
    public sealed class Initial : DbMigration, IMigrationMetadata {
        /// <summary>
        /// ResourceManager looks up resources by this type's full name, so the embedded resource
        /// file must match this class's namespace and name. The Target property depends on it
        /// finding a "Target" entry there.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));
        
        /// <summary>
        /// Every string column is capped at 4000 characters. A column declared without nullable:
        /// false, such as LicensedHost._LastOnlineTimestamp or License.ParentLicenseID, accepts
        /// NULL.
        /// </summary>
        public override void Up() {
            // ArchiveDesignParametersSerialized holds raw bytes up to 8000 in length. All four
            // columns are required, so an archived row cannot be inserted without its serialized
            // parameters.
            this.CreateTable(
                "dbo.ArchivedDataRecord",
                c => new {
                    ArchiveDataID = c.Guid(nullable: false),
                    Data = c.String(nullable: false, maxLength: 4000),
                    ArchiveDateTime = c.DateTime(nullable: false),
                    ArchiveDesignParametersSerialized = c.Binary(nullable: false, maxLength: 8000),
                })
                .PrimaryKey(t => t.ArchiveDataID);
            
            this.CreateTable(
                "dbo.DetectorLog",
                c => new {
                    DetectorLogID = c.Guid(nullable: false),
                    DetectorLogType = c.String(maxLength: 4000),
                    DetectorName = c.String(maxLength: 4000),
                    Text = c.String(nullable: false, maxLength: 4000),
                    DateTimeLocal = c.DateTime(nullable: false),
                    IsArchived = c.Boolean(nullable: false),
                    ReferenceNr = c.Int(nullable: false),
                    ArchiveNote = c.String(maxLength: 4000),
                    Image = c.String(nullable: false, maxLength: 4000),
                })
                .PrimaryKey(t => t.DetectorLogID);
            
            this.CreateTable(
                "dbo.FirewallBanInstruction",
                c => new {
                    FirewallBanInstructionID = c.Guid(nullable: false),
                    FirewallIPAddress = c.String(nullable: false, maxLength: 4000),
                    FirewallName = c.String(nullable: false, maxLength: 4000),
                    BanTimestamp = c.DateTime(nullable: false),
                    UnbanTimestamp = c.DateTime(nullable: false),
                    IsOnline = c.Boolean(nullable: false),
                    IsUnbanned = c.Boolean(nullable: false),
                    IsPermanent = c.Boolean(nullable: false),
                    EscalatorName = c.String(nullable: false, maxLength: 4000),
                })
                .PrimaryKey(t => t.FirewallBanInstructionID);
            
            // Column names keep their leading underscores exactly as written, so entity mappings
            // must use the same names. Here _IPHigh is required while _IPLow may be NULL.
            this.CreateTable(
                "dbo.GlobalBlacklistIPAddress",
                c => new {
                    GlobalBlacklistIPAddressID = c.Guid(nullable: false),
                    _IPHigh = c.String(nullable: false, maxLength: 4000),
                    _ReportCount = c.Int(nullable: false),
                    _DetectionCount = c.Int(nullable: false),
                    _BanCount = c.Int(nullable: false),
                    _Score = c.Int(nullable: false),
                    _IsApproved = c.Boolean(nullable: false),
                    Note = c.String(maxLength: 4000),
                    _IPLow = c.String(maxLength: 4000),
                    _ImportSource = c.String(maxLength: 4000),
                    _Timestamp = c.DateTime(nullable: false),
                })
                .PrimaryKey(t => t.GlobalBlacklistIPAddressID);
            
            // _FirstOnlineTimestamp and _LastOnlineTimestamp are nullable, so a host row can exist
            // before any online time is recorded. _RegistrationTimestamp is required.
            this.CreateTable(
                "dbo.LicensedHost",
                c => new {
                    LicensedHostID = c.Guid(nullable: false),
                    _LastOnlineTimestamp = c.DateTime(),
                    _FirstOnlineTimestamp = c.DateTime(),
                    _ID = c.String(nullable: false, maxLength: 4000),
                    _RegistrationTimestamp = c.DateTime(nullable: false),
                    _Pass = c.String(nullable: false, maxLength: 4000),
                    _IsEnabled = c.Boolean(nullable: false),
                    _FirewallName = c.String(maxLength: 4000),
                    _FirewallAddress = c.String(maxLength: 4000),
                })
                .PrimaryKey(t => t.LicensedHostID);
            
            // ValidFrom, ValidUntil, IssueTimestamp, ParentLicenseID and
            // LastLicenseStatusReportTimestamp are nullable. ParentLicenseID is a plain Guid
            // column with no foreign key declared, so the database does not check it against an
            // existing License row.
            this.CreateTable(
                "dbo.License",
                c => new {
                    LicenseID = c.Guid(nullable: false),
                    ValidFrom = c.DateTime(),
                    ValidUntil = c.DateTime(),
                    LicenseeName = c.String(maxLength: 4000),
                    IssueTimestamp = c.DateTime(),
                    ParentLicenseID = c.Guid(),
                    AccountsSenderEmail = c.String(nullable: false, maxLength: 4000),
                    AdditionalHostLicenses = c.Int(nullable: false),
                    AccountsUserLimit = c.Int(nullable: false),
                    AntiBreachAlertsEmailAddresses = c.String(maxLength: 4000),
                    AntiBreachAlertsMessageTemplate = c.String(nullable: false, maxLength: 4000),
                    LastLicenseStatusReportTimestamp = c.DateTime(),
                })
                .PrimaryKey(t => t.LicenseID);
            
            // The single-address tables, here and for the whitelist, carry only a required
            // _IPHigh. The matching range tables require both _IPLow and _IPHigh.
            this.CreateTable(
                "dbo.LocalBlacklistIPAddress",
                c => new {
                    LocalBlacklistIPAddressID = c.Guid(nullable: false),
                    _IPHigh = c.String(nullable: false, maxLength: 4000),
                })
                .PrimaryKey(t => t.LocalBlacklistIPAddressID);
            
            this.CreateTable(
                "dbo.LocalBlacklistIPAddressRange",
                c => new {
                    LocalBlacklistIPAddressRangeID = c.Guid(nullable: false),
                    _IPLow = c.String(nullable: false, maxLength: 4000),
                    _IPHigh = c.String(nullable: false, maxLength: 4000),
                })
                .PrimaryKey(t => t.LocalBlacklistIPAddressRangeID);
            
            this.CreateTable(
                "dbo.Pardon",
                c => new {
                    PardonID = c.Guid(nullable: false),
                    IPAddress = c.String(nullable: false, maxLength: 4000),
                    Timestamp = c.DateTime(nullable: false),
                })
                .PrimaryKey(t => t.PardonID);
            
            this.CreateTable(
                "dbo.Setting",
                c => new {
                    SettingID = c.Guid(nullable: false),
                    Name = c.String(nullable: false, maxLength: 4000),
                    Description = c.String(maxLength: 4000),
                    XML = c.String(nullable: false, maxLength: 4000),
                })
                .PrimaryKey(t => t.SettingID);
            
            // The column SMTPExchangeRule_SMTPExchangeRuleID is required and its foreign key
            // cascades, so deleting a rule row deletes every connector row that points to it. The
            // index covers lookups by that column. LicenseID is a required Guid with no constraint
            // declared.
            this.CreateTable(
                "dbo.SMTPExchangeConnector",
                c => new {
                    SMTPExchangeConnectorID = c.Guid(nullable: false),
                    LicenseID = c.Guid(nullable: false),
                    ServerName = c.String(nullable: false, maxLength: 4000),
                    SMTPExchangeRule_SMTPExchangeRuleID = c.Guid(nullable: false),
                })
                .PrimaryKey(t => t.SMTPExchangeConnectorID)
                .ForeignKey("dbo.SMTPExchangeRule", t => t.SMTPExchangeRule_SMTPExchangeRuleID, cascadeDelete: true)
                .Index(t => t.SMTPExchangeRule_SMTPExchangeRuleID);
            
            // DeliveryNotificationOptions is stored as an int, so any enum value mapped onto it is
            // saved by its numeric value.
            this.CreateTable(
                "dbo.SMTPExchangeRule",
                c => new {
                    SMTPExchangeRuleID = c.Guid(nullable: false),
                    SMTPServerAddress = c.String(nullable: false, maxLength: 4000),
                    Guaranteed = c.Boolean(nullable: false),
                    SMTPServerPort = c.Int(nullable: false),
                    RetryDurationSeconds = c.Int(nullable: false),
                    RetryCount = c.Int(nullable: false),
                    DeliveryNotificationOptions = c.Int(nullable: false),
                })
                .PrimaryKey(t => t.SMTPExchangeRuleID);
            
            this.CreateTable(
                "dbo.WhitelistIPAddress",
                c => new {
                    WhitelistIPAddressID = c.Guid(nullable: false),
                    _IPHigh = c.String(nullable: false, maxLength: 4000),
                })
                .PrimaryKey(t => t.WhitelistIPAddressID);
            
            this.CreateTable(
                "dbo.WhitelistIPAddressRange",
                c => new {
                    WhitelistIPAddressRangeID = c.Guid(nullable: false),
                    _IPLow = c.String(nullable: false, maxLength: 4000),
                    _IPHigh = c.String(nullable: false, maxLength: 4000),
                })
                .PrimaryKey(t => t.WhitelistIPAddressRangeID);
            
            // LogOnAttempt_WindowsEventID and LogOnSuccess_WindowsEventID are nullable ints.
            // LogOff_WindowsEventID, TimerInterval and the two insertion-string index columns are
            // required.
            this.CreateTable(
                "dbo.WindowsEventLogRetriever",
                c => new {
                    WinlogonRuleID = c.Guid(nullable: false),
                    Name = c.String(nullable: false, maxLength: 4000),
                    LogName = c.String(maxLength: 4000),
                    LogOnAttempt_WindowsEventSource = c.String(maxLength: 4000),
                    TimerInterval = c.Int(nullable: false),
                    LogOnAttempt_WindowsEventParserType = c.String(maxLength: 4000),
                    LogOnAttempt_WindowsEventID = c.Int(),
                    LogOnSuccess_WindowsEventID = c.Int(),
                    LogOff_WindowsEventID = c.Int(nullable: false),
                    LogOnAttempt_WindowsEventUsernameInsertionStringIndex = c.Int(nullable: false),
                    LogOnAttempt_WindowsEventIPAddressInsertionStringIndex = c.Int(nullable: false),
                })
                .PrimaryKey(t => t.WinlogonRuleID);
            
        }
        
        /// <summary>
        /// Reverses Up in full, and the rows stored in these tables are lost with them.
        /// </summary>
        public override void Down() {
            // The index and foreign key on SMTPExchangeConnector must be removed first because
            // dbo.SMTPExchangeRule is dropped before dbo.SMTPExchangeConnector below. With the
            // constraint still in place, the database would refuse to drop the referenced table.
            this.DropIndex("dbo.SMTPExchangeConnector", new[] { "SMTPExchangeRule_SMTPExchangeRuleID" });
            this.DropForeignKey("dbo.SMTPExchangeConnector", "SMTPExchangeRule_SMTPExchangeRuleID", "dbo.SMTPExchangeRule");
            // Tables are dropped in exactly the reverse of the order in which Up creates them.
            this.DropTable("dbo.WindowsEventLogRetriever");
            this.DropTable("dbo.WhitelistIPAddressRange");
            this.DropTable("dbo.WhitelistIPAddress");
            this.DropTable("dbo.SMTPExchangeRule");
            this.DropTable("dbo.SMTPExchangeConnector");
            this.DropTable("dbo.Setting");
            this.DropTable("dbo.Pardon");
            this.DropTable("dbo.LocalBlacklistIPAddressRange");
            this.DropTable("dbo.LocalBlacklistIPAddress");
            this.DropTable("dbo.License");
            this.DropTable("dbo.LicensedHost");
            this.DropTable("dbo.GlobalBlacklistIPAddress");
            this.DropTable("dbo.FirewallBanInstruction");
            this.DropTable("dbo.DetectorLog");
            this.DropTable("dbo.ArchivedDataRecord");
        }
        
        /// <summary>
        /// The framework stores this Id in its history table once Up succeeds and checks it there
        /// to decide whether the migration is pending. Changing the string would make an already
        /// migrated database look as if this migration had not run.
        /// </summary>
        string IMigrationMetadata.Id {
            get { return "201811170720533_Initial"; }
        }
        
        /// <summary>
        /// Returns null, so no source model snapshot is supplied with this migration.
        /// </summary>
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        /// <summary>
        /// Returns the serialized model that the database should match after Up, read from the
        /// "Target" resource entry. GetString returns null if that entry name is absent from the
        /// resource file.
        /// </summary>
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
