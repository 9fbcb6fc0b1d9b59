/*
 * Tells Entity Framework how to store whitelisted address ranges as rows of the
 * WhitelistIPAddressRange table, each with a key, required start and end strings, and an optional
 * description.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class WhitelistIPAddressRangeMap : EntityTypeConfiguration<WhitelistIPAddressRange>
    {
        public WhitelistIPAddressRangeMap()
        {
            this.HasKey(t => t.WhitelistIPAddressRangeID);

            // Both ends are stored as text of up to 4000 characters, so this mapping does not
            // check that they are valid addresses or that the start comes before the end.
            this.Property(t => t.StartIPAddress).IsRequired().HasMaxLength(4000);

            this.Property(t => t.EndIPAddress).IsRequired().HasMaxLength(4000);

            this.Property(t => t.Description).IsOptional();

            this.ToTable("WhitelistIPAddressRange");
            this.Property(t => t.WhitelistIPAddressRangeID).HasColumnName("WhitelistIPAddressRangeID");
            this.Property(t => t.StartIPAddress).HasColumnName("StartIPAddress");
            this.Property(t => t.EndIPAddress).HasColumnName("EndIPAddress");
            this.Property(t => t.Description).HasColumnName("Description");
        }
    }
}
