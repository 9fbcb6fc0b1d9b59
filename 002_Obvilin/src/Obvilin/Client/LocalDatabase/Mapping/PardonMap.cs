/*
 * Configures how Entity Framework stores Pardon entities in the Pardons table, keyed on PardonID.
 * Each property maps to a column of the same name.
 */
using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class PardonMap : EntityTypeConfiguration<Pardon>
    {
        public PardonMap()
        {
            // Primary Key
            this.HasKey(t => t.PardonID);

            // Properties
            this.Property(t => t.IPAddress)
                .IsRequired()
                .HasMaxLength(4000);

            // Table & Column Mappings
            this.ToTable("Pardons");
            this.Property(t => t.PardonID).HasColumnName("PardonID");
            this.Property(t => t.IPAddress).HasColumnName("IPAddress");
            this.Property(t => t.Timestamp).HasColumnName("Timestamp");
        }
    }
}
