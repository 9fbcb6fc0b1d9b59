/*
 * An Entity Framework initializer that creates the ObvilinLocalDBContext database only when it
 * does not exist yet.
 */
using System.Data.Entity;

namespace Obvilin.Client.LocalDatabase
{
    sealed class Initializer : CreateDatabaseIfNotExists<ObvilinLocalDBContext>
    {
        public Initializer()
        {
        }

        protected override void Seed(ObvilinLocalDBContext context)
        {
            base.Seed(context);
        }
    }
}
