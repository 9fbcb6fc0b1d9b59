using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Maps LicensedHost to the LicensedHost table; other columns follow Entity Framework conventions.
    /// </summary>
    public class LicensedHostMap : EntityTypeConfiguration<LicensedHost>
    {
        public LicensedHostMap()
        {
            this.HasKey(t => t.LicensedHostID);
            this.ToTable("LicensedHost");
        }
    }
}
