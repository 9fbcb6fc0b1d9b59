using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Maps LocalBlacklistIPAddress to the LocalBlacklistIPAddress table; other columns follow Entity Framework conventions.
    /// </summary>
    public class LocalBlacklistIPAddressMap : EntityTypeConfiguration<LocalBlacklistIPAddress>
    {
        public LocalBlacklistIPAddressMap()
        {
            this.HasKey(t => t.LocalBlacklistIPAddressID);
            this.Property(t => t.IPAddress).IsRequired().HasMaxLength(4000);
            this.ToTable("LocalBlacklistIPAddress");
        }
    }
}
