using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Maps KnownGeoIP to the KnownGeoIP table; other columns follow Entity Framework conventions.
    /// </summary>
    public class KnownGeoIPMap : EntityTypeConfiguration<KnownGeoIP>
    {
        public KnownGeoIPMap()
        {
            this.HasKey(t => t.KnownGeoIPID);
            this.Property(t => t.IPAddress).IsRequired().HasMaxLength(100);
            this.Property(t => t.CountryCode).IsRequired().HasMaxLength(10);
            this.Property(t => t.CountryName).IsRequired().HasMaxLength(100);
            this.ToTable("KnownGeoIP");
        }
    }
}
