using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Maps License to the License table; other columns follow Entity Framework conventions.
    /// </summary>
    public class LicenseMap : EntityTypeConfiguration<License>
    {
        public LicenseMap()
        {
            this.HasKey(t => t.LicenseID);
            this.ToTable("License");
        }
    }
}
