namespace Obvilin.Client.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    public sealed class ResellerLicense : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(ResellerLicense));
        
        public ResellerLicense() {
        }
        
        /// <summary>
        /// Adds three optional text columns to one table, each at most 4000 characters. Existing
        /// rows get null in all three, so readers must accept null.
        /// </summary>
        public override void Up() {
            this.AddColumn(
                global::StringResolver.GetString(2036221767), 
                global::StringResolver.GetString(2036230521), 
                c => c.String(maxLength: 4000));

            this.AddColumn(
                global::StringResolver.GetString(2036221767), 
                global::StringResolver.GetString(2036230538), 
                c => c.String(maxLength: 4000));
            
            this.AddColumn(
                global::StringResolver.GetString(2036221767), 
                global::StringResolver.GetString(2036230567), 
                c => c.String(maxLength: 4000));
        }
        
        /// <summary>
        /// Columns are dropped in reverse order of Up. Any licence values stored in them are lost,
        /// and the table key must match the one used in Up.
        /// </summary>
        public override void Down() {
            this.DropColumn(
                global::StringResolver.GetString(2036221767), 
                global::StringResolver.GetString(2036230567));

            this.DropColumn(
                global::StringResolver.GetString(2036221767), 
                global::StringResolver.GetString(2036230538));
            
            this.DropColumn(
                global::StringResolver.GetString(2036221767), 
                global::StringResolver.GetString(2036230521));
        }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get {
                return global::StringResolver.GetString(2036220897);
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
