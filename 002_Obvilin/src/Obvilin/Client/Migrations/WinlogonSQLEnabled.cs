namespace Obvilin.Client.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    public sealed class WinlogonSQLEnabled : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(WinlogonSQLEnabled));
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get {
                return global::StringResolver.GetString(2036223043);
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

        /// <summary>
        /// The same column goes onto two tables, the second being the table SQLLogonRules creates.
        /// The default of true starts existing rows enabled and lets the non-null column be added
        /// to filled tables.
        /// </summary>
        public override void Up() {
            this.AddColumn(
                global::StringResolver.GetString(2036220686), 
                global::StringResolver.GetString(2036231715), 
                c => c.Boolean(nullable: false, defaultValue: true));
            this.AddColumn(
                global::StringResolver.GetString(2036222991), 
                global::StringResolver.GetString(2036231715), 
                c => c.Boolean(nullable: false, defaultValue: true));
        }
        
        /// <summary>
        /// Columns are dropped in reverse order of Up, and the table and column keys must match Up
        /// exactly.
        /// </summary>
        public override void Down() {
            this.DropColumn(
                global::StringResolver.GetString(2036222991), global::StringResolver.GetString(2036231715));
            this.DropColumn(
                global::StringResolver.GetString(2036220686), global::StringResolver.GetString(2036231715));
        }
    }
}
