/*
 * Configures with Entity Framework how ArchiveData entities map to the ArchiveData table.
 * ArchiveDataID is the key, Type and Payload are required with maximum lengths of 4000 and 8000,
 * and each property maps to a column of the same name.
 */
using Obvilin.ClientCommon.Core;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class ArchiveDataMap : EntityTypeConfiguration<ArchiveData>
    {
        public ArchiveDataMap()
        {
            // Primary Key
            this.HasKey(t => t.ArchiveDataID);

            // Properties
            this.Property(t => t.Type)
                .IsRequired()
                .HasMaxLength(4000);

            // Entity Framework validation rejects a null Payload, or one over 8000 characters,
            // when saving.
            this.Property(t => t.Payload)
                .IsRequired()
                .HasMaxLength(8000);

            // Table & Column Mappings
            this.ToTable("ArchiveData");
            this.Property(t => t.ArchiveDataID).HasColumnName("ArchiveDataID");
            this.Property(t => t.Type).HasColumnName("Type");
            this.Property(t => t.Timestamp ).HasColumnName("Timestamp");
            this.Property(t => t.Payload).HasColumnName("Payload");
        }
    }
}
