/*
 * Entity Framework code-first migration whose Up creates the IPEvent4 table and whose Down drops
 * it. The explicit IMigrationMetadata members give the migrations runner this migration's
 * identifier and its stored model snapshot.
 */
namespace Obvilin.Client.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class IPEvent4 : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Lookups are scoped to this class's embedded resources, which is where Target reads the
        /// model snapshot from.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(IPEvent4));

        string IMigrationMetadata.Id
        {
            get { return StringResolver.GetString(2036220380); }
        }

        string IMigrationMetadata.Source
        {
            // Returning null means no source model snapshot is supplied for this migration.
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString(StringResolver.GetString(2036221744)); }
        }

        public override void Up()
        {
            // The Guid key has no database-side default, so inserting code must set IPEvent4ID
            // itself. CountryCode and RegionCode accept at most two characters.
            CreateTable(
                "IPEvent4",
                c => new
                    {
                        IPEvent4ID = c.Guid(nullable: false),
                        ConnectionTime = c.DateTime(nullable: false),
                        LocalPort = c.Long(nullable: false),
                        CountryCode = c.String(nullable: false, maxLength: 2),
                        RegionCode = c.String(nullable: false, maxLength: 2),
                        Domain = c.String(nullable: false, maxLength: 4000),
                    })
                .PrimaryKey(t => t.IPEvent4ID);
            
        }
        
        public override void Down()
        {
            DropTable("IPEvent4");
        }
    }
}
