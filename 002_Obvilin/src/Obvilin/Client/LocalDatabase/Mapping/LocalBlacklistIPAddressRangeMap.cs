using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Maps LocalBlacklistIPAddressRange to the LocalBlacklistIPAddressRange table; other columns follow Entity Framework conventions.
    /// </summary>
    public class LocalBlacklistIPAddressRangeMap : EntityTypeConfiguration<LocalBlacklistIPAddressRange>
    {
        public LocalBlacklistIPAddressRangeMap()
        {
            this.HasKey(t => t.LocalBlacklistIPAddressRangeID);
            this.Property(t => t.StartIPAddress).IsRequired().HasMaxLength(4000);
            this.Property(t => t.EndIPAddress).IsRequired().HasMaxLength(4000);
            this.ToTable("LocalBlacklistIPAddressRange");
        }
    }
}
