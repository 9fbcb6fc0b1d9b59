namespace Obvilin.Client.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Model;
    using System.Resources;
    
    public sealed class LargeKeyValueStorage : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(LargeKeyValueStorage));
        
        public LargeKeyValueStorage() {
        }
        
        /// <summary>
        /// Both 4000-character columns are required. The last column is nullable and sets no
        /// maximum length.
        /// </summary>
        public override void Up() {
            this.CreateTable(
                global::StringResolver.GetString(2036220797), 
                c => new global::StorageRecord<ColumnModel, ColumnModel, ColumnModel, ColumnModel>(
                    c.Guid(nullable: false), 
                    c.String(nullable: false, maxLength: 4000), 
                    c.String(nullable: false, maxLength: 4000), 
                    c.String())).PrimaryKey(t => t.LargeKeyValueStorageID, null);
        }
        
        /// <summary>
        /// Dropping the table discards every stored key and value.
        /// </summary>
        public override void Down() {
            this.DropTable(
                global::StringResolver.GetString(2036220797));
        }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get {
                // Keep this Id unchanged once applied. The migration history matches applied steps
                // by Id, so a new Id makes the step run again.
                return global::StringResolver.GetString(2036220829);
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
