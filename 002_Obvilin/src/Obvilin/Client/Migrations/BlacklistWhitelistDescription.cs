/*
 * An Entity Framework migration that adds a nullable string column, capped at 4000 characters,
 * under one shared column name to four tables, and drops those columns again on rollback. The
 * migration runner reads the identifier and target model through the explicit IMigrationMetadata
 * members, then calls Up to apply the change or Down to revert it.
 */
namespace Obvilin.Client.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Resources;


    public sealed class BlacklistWhitelistDescription : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        /// <summary>
        /// Bound to this class's embedded resources; the Target getter reads the stored model
        /// snapshot through it.
        /// </summary>
        ResourceManager Resources = new ResourceManager(typeof(BlacklistWhitelistDescription));

        public BlacklistWhitelistDescription() { }

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id { get { return StringResolver.GetString(2036221805); } }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source { get { return null; } }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target { get { return Resources.GetString(StringResolver.GetString(2036221744)); } }

        public override void Up()
        {
            // No nullable argument is given, so the columns allow nulls and existing rows need no
            // default value.
            AddColumn(StringResolver.GetString(2036221849), StringResolver.GetString(2036258995), c => c.String(maxLength: 4000));
            AddColumn(StringResolver.GetString(2036221893), StringResolver.GetString(2036258995), c => c.String(maxLength: 4000));
            AddColumn(StringResolver.GetString(2036221933), StringResolver.GetString(2036258995), c => c.String(maxLength: 4000));
            AddColumn(StringResolver.GetString(2036219906), StringResolver.GetString(2036258995), c => c.String(maxLength: 4000));
        }

        public override void Down()
        {
            // Columns are dropped in the reverse order of Up, from the last table added back to
            // the first.
            DropColumn(StringResolver.GetString(2036219906), StringResolver.GetString(2036258995));
            DropColumn(StringResolver.GetString(2036221933), StringResolver.GetString(2036258995));
            DropColumn(StringResolver.GetString(2036221893), StringResolver.GetString(2036258995));
            DropColumn(StringResolver.GetString(2036221849), StringResolver.GetString(2036258995));
        }
    }
}
