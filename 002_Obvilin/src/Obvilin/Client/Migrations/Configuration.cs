/*
 * Migrations configuration for ObvilinLocalDBContext that turns off automatic migrations, so the
 * schema changes only through explicit migration classes, and seeds no data.
 */
namespace Obvilin.Client.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using Obvilin.Client.LocalDatabase;

    internal sealed class Configuration : DbMigrationsConfiguration<ObvilinLocalDBContext>
    {
        public Configuration() { AutomaticMigrationsEnabled = false; }

        protected override void Seed(ObvilinLocalDBContext context) { }
    }
}
