/*
 * Migration whose Up lets the IPEvent4 CountryCode column hold nulls while keeping its
 * two-character limit, and whose Down makes the column required again.
 */
namespace Obvilin.Client.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class IPEvent4CountryCodeOptional : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IPEvent4CountryCodeOptional));

        string IMigrationMetadata.Id
        {
            get { return StringResolver.GetString(2036220425); }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // This uses the same StringResolver key as IPEvent4 but reads this class's own
            // resources, so each class needs its own matching resource entry.
            get { return Resources.GetString(StringResolver.GetString(2036221744)); }
        }

        public override void Up()
        {
            AlterColumn("IPEvent4", "CountryCode", c => c.String(nullable: true, maxLength: 2));
        }
        
        public override void Down()
        {
            // Down fails if any row has a null CountryCode at that point, because the column
            // cannot become NOT NULL while nulls remain.
            AlterColumn("IPEvent4", "CountryCode", c => c.String(nullable: false, maxLength: 2));
        }
    }
}
