/*
 * A migration that removes the 4000-character limit from one required string column and keeps it
 * non-nullable; rollback puts that limit back.
 */
namespace Obvilin.Client.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    public sealed class ConditionsXMLWider : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        ResourceManager Resources = new ResourceManager(typeof(ConditionsXMLWider));

        public ConditionsXMLWider() { }

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id { get { return StringResolver.GetString(2036220028); } }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source { get { return null; } }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target { get { return Resources.GetString(StringResolver.GetString(2036221744)); } }

        public override void Up()
        {
            AlterColumn(StringResolver.GetString(2036220071), StringResolver.GetString(2036232027), c => c.String(nullable: false));
        }

        public override void Down()
        {
            // Values longer than 4000 characters stored after Up will not fit the restored limit,
            // so a rollback depends on how the database treats those rows.
            AlterColumn(StringResolver.GetString(2036220071), StringResolver.GetString(2036232027), c => c.String(nullable: false, maxLength: 4000));
        }
    }
}
