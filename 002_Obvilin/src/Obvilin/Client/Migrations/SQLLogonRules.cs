namespace Obvilin.Client.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Model;
    using System.Resources;
    
    /// <summary>
    /// WinlogonSQLEnabled adds a column to this same table, so this step must be applied before
    /// that one.
    /// </summary>
    public sealed class SQLLogonRules : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(SQLLogonRules));
        
        public SQLLogonRules() {
        }
        
        public override void Up() {
            // The second column is required and the third optional. All four int columns are
            // required, so every rule row must set them.
            this.CreateTable(
                global::StringResolver.GetString(2036222991), 
                c => new global::LogonRule<ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel>(
                    c.Guid(nullable: false), 
                    c.String(nullable: false, maxLength: 4000), 
                    c.String(maxLength: 4000), 
                    c.Int(nullable: false), 
                    c.Int(nullable: false), 
                    c.Int(nullable: false), 
                    c.Int(nullable: false))).PrimaryKey(t => t.SQLLogonRuleID, null);
        }
        
        /// <summary>
        /// Undo WinlogonSQLEnabled before this, since its Down drops a column from this table.
        /// Dropping the table also discards every stored rule.
        /// </summary>
        public override void Down() {
            this.DropTable(
                global::StringResolver.GetString(2036222991));
        }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get {
                return global::StringResolver.GetString(2036223015);
            }
        }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get {
                return null;
            }
        }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get {
                return Resources.GetString(global::StringResolver.GetString(2036221744));
            }
        }
    }
}
