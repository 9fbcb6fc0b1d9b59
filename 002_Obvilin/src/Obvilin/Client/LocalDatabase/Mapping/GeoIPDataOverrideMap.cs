/*
 * Maps GeoIPDataOverride entities onto the GeoIPDataOverride table, with a required address range,
 * a required country code and an optional description.
 */
#region Using Directives

using System.Data.Entity.ModelConfiguration;

#endregion

namespace Obvilin.Client.LocalDatabase.Mapping {
  public class GeoIPDataOverrideMap : EntityTypeConfiguration<GeoIPDataOverride> {
    public GeoIPDataOverrideMap() {
      // Primary Key
      this.HasKey(s => s.GeoIPDataOverrideID);

      // Properties
      this.Property(s => s.StartIPAddress).IsRequired().HasMaxLength(50);
      // Address bounds here are capped at 50 characters, far below the 4000 used for firewall ban
      // addresses.
      this.Property(s => s.EndIPAddress).IsRequired().HasMaxLength(50);
      // Two characters fits a code such as "US", and a longer value fails EF validation on save.
      this.Property(s => s.CountryCode).IsRequired().HasMaxLength(2);
      this.Property(s => s.Description).IsOptional();

      // Table & Column Mappings
      this.ToTable("GeoIPDataOverride");
      this.Property(s => s.GeoIPDataOverrideID).HasColumnName("GeoIPDataOverrideID");
      this.Property(s => s.StartIPAddress).HasColumnName("StartIPAddress");
      this.Property(s => s.EndIPAddress).HasColumnName("EndIPAddress");
      this.Property(s => s.CountryCode).HasColumnName("CountryCode");
      this.Property(s => s.Description).HasColumnName("Description");
    }
  }
}
