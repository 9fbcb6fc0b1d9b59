/*
 * Tells Entity Framework how to store WhitelistIPAddress rows: the key, required and optional
 * fields, the text length cap, and the table and column names.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class WhitelistIPAddressMap : EntityTypeConfiguration<WhitelistIPAddress>
    {
        public WhitelistIPAddressMap()
        {
            this.HasKey(t => t.WhitelistIPAddressID);

            // A null address fails Entity Framework validation on save, and 4000 sets the column's
            // maximum length.
            this.Property(t => t.IPAddress).IsRequired().HasMaxLength(4000);

            this.Property(t => t.Description).IsOptional();

            this.ToTable("WhitelistIPAddress");
            this.Property(t => t.WhitelistIPAddressID).HasColumnName("WhitelistIPAddressID");
            this.Property(t => t.IPAddress).HasColumnName("IPAddress");
            this.Property(t => t.Description).HasColumnName("Description");
        }
    }
}
