namespace Obvilin.Client.Migrations {
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    public sealed class RemoveIndex : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(RemoveIndex));
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get {
                return global::StringResolver.GetString(2036220870);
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
        /// Both indexes are on the same table. Up and Down must name the same columns, or Down
        /// rebuilds different indexes than Up removed.
        /// </summary>
        public override void Up() {
            this.DropIndex(
                global::StringResolver.GetString(2036231497), new string[] {
                        global::StringResolver.GetString(2036231563)});
            this.DropIndex(
                global::StringResolver.GetString(2036231497), new string[] {
                        global::StringResolver.GetString(2036231591)});
        }
        
        /// <summary>
        /// CreateIndex here sets no name and no uniqueness, so both indexes come back non-unique
        /// under default names.
        /// </summary>
        public override void Down() {
            this.CreateIndex(
                global::StringResolver.GetString(2036231497), global::StringResolver.GetString(2036231563));
            this.CreateIndex(
                global::StringResolver.GetString(2036231497), global::StringResolver.GetString(2036231591));
        }
    }
}
