namespace Obvilin.Client.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Model;
    using System.Resources;
    
    /// <summary>
    /// Creates the known geographic IP table. Down drops it again, which loses every row stored
    /// since.
    /// </summary>
    public sealed class KnownGeoIP : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(KnownGeoIP));
        
        public KnownGeoIP() {
        }
        
        public override void Up() {
            // All five columns are required, so every insert must fill each one. The Guid key is
            // not database-generated, so the inserting code must supply it.
            this.CreateTable(
                global::StringResolver.GetString(2036220740), 
                c => new global::GeoIpEntry<ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel>(
                    c.Guid(nullable: false), 
                    c.String(nullable: false, maxLength: 100), 
                    c.String(nullable: false, maxLength: 10), 
                    c.String(nullable: false, maxLength: 100), 
                    c.DateTime(nullable: false))).PrimaryKey(t => t.KnownGeoIPID, null);
        }
        
        public override void Down() {
            this.DropTable(
                global::StringResolver.GetString(2036220740));
        }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get {
                return global::StringResolver.GetString(2036220754);
            }
        }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get {
                return null;
            }
        }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get {
                // Target is read from this class's resource file, under the same key every
                // migration here uses.
                return Resources.GetString(global::StringResolver.GetString(2036221744));
            }
        }
    }
}
