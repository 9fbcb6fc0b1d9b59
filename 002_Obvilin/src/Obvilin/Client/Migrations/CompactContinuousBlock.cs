/*
 * A migration that creates one thirteen-column table keyed on its CompactContinuousBlockID member,
 * and drops it on rollback. Thirteen ColumnModel values are gathered into a CompactBlockRecord
 * instance, aliased as CompactBlockColumns, and the PrimaryKey lambda selects the key member from
 * that record. As in the other migrations, the runner reads Id and Target before calling Up or
 * Down.
 */
namespace Obvilin.Client.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Resources;
    using CompactBlockColumns = global::CompactBlockRecord<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>;

    public sealed class CompactContinuousBlock : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        ResourceManager Resources = new ResourceManager(typeof(CompactContinuousBlock));

        public CompactContinuousBlock() { }

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id { get { return StringResolver.GetString(2036219951); } }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source { get { return null; } }
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target { get { return Resources.GetString(StringResolver.GetString(2036221744)); } }

        public override void Up()
        {
            // Columns are passed by position, so their order must match the parameter order of
            // CompactBlockRecord's constructor. Only the fourth column (a Guid) and the ninth (a
            // DateTime) accept nulls. The two 50-character strings and the final string are all
            // required, and the final string has no length cap.
            CreateTable(StringResolver.GetString(2036219986), c => new CompactBlockColumns(
                c.Guid(nullable: false),
                c.String(nullable: false, maxLength: 50),
                c.String(nullable: false, maxLength: 50),
                c.Guid(),
                c.Guid(nullable: false),
                c.DateTime(nullable: false),
                c.DateTime(nullable: false),
                c.DateTime(nullable: false),
                c.DateTime(),
                c.DateTime(nullable: false),
                c.Boolean(nullable: false),
                c.Boolean(nullable: false),
                c.String(nullable: false))).PrimaryKey(t => t.CompactContinuousBlockID);
        }

        public override void Down()
        {
            // Dropping the table removes its rows along with it, so rolling back loses any data
            // stored since Up.
            DropTable(StringResolver.GetString(2036219986));
        }
    }
}
