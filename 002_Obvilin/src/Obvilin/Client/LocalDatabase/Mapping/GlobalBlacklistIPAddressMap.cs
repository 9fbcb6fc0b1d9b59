/*
 * Maps GlobalBlacklistIPAddress entities onto their table, with only IPAddress marked required and
 * the hostname and region text capped at 4000 characters. The counts, Score, Enabled and Timestamp
 * get only column names, so their types and nullability follow EF conventions for the entity's
 * properties.
 */
#region Using Directives

using System.Data.Entity.ModelConfiguration;

#endregion

namespace Obvilin.Client.LocalDatabase.Mapping {
  public class GlobalBlacklistIPAddressMap : EntityTypeConfiguration<GlobalBlacklistIPAddress> {
    public GlobalBlacklistIPAddressMap() {
      // Primary Key
      this.HasKey(s => s.GlobalBlacklistIPAddressID);

      // Properties
      this.Property(s => s.IPAddress).IsRequired().HasMaxLength(4000);
      // These strings have a length cap but no IsRequired, so EF does not demand a value for them.
      this.Property(s => s.ResolvedHostname).HasMaxLength(4000);
      this.Property(s => s.GeographicRegionDescription).HasMaxLength(4000);
      this.Property(s => s.GeographicRegionCode).HasMaxLength(4000);

      // Table & Column Mappings
      this.ToTable("GlobalBlacklistIPAddress");
      this.Property(s => s.GlobalBlacklistIPAddressID).HasColumnName("GlobalBlacklistIPAddressID");
      this.Property(s => s.IPAddress).HasColumnName("IPAddress");
      this.Property(s => s.CustomerCount).HasColumnName("CustomerCount");
      this.Property(s => s.ComputerCount).HasColumnName("ComputerCount");
      this.Property(s => s.BlockCount).HasColumnName("BlockCount");
      this.Property(s => s.Score).HasColumnName("Score");
      this.Property(s => s.Enabled).HasColumnName("Enabled");
      this.Property(s => s.ResolvedHostname).HasColumnName("ResolvedHostname");
      this.Property(s => s.GeographicRegionDescription).HasColumnName("GeographicRegionDescription");
      this.Property(s => s.GeographicRegionCode).HasColumnName("GeographicRegionCode");
      // Only the column name is set, with no IsRowVersion, so this mapping does not make Timestamp
      // a concurrency token.
      this.Property(s => s.Timestamp).HasColumnName("Timestamp");
    }
  }
}
