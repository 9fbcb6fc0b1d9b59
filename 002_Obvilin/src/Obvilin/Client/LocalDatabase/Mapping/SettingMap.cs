/*
 * Configures how Entity Framework stores Setting entities as rows in the Settings table, keyed on
 * SettingID. Each row holds a Key, a Value and a Type column.
 */
using System;
using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class SettingMap : EntityTypeConfiguration<Setting>
    {
        public SettingMap()
        {
            // Primary Key
            this.HasKey(t => t.SettingID);

            // Properties
            this.Property(t => t.Key)
                .IsRequired()
                .HasMaxLength(4000);

            // Value may be null, while Key and Type are required, and all three are capped at 4000
            // characters.
            this.Property(t => t.Value)
                .HasMaxLength(4000);

            this.Property(t => t.Type)
                .IsRequired()
                .HasMaxLength(4000);

            // Table & Column Mappings
            this.ToTable("Settings");
            this.Property(t => t.SettingID).HasColumnName("SettingID");
            this.Property(t => t.Key).HasColumnName("Key");
            this.Property(t => t.Value).HasColumnName("Value");
            this.Property(t => t.Type).HasColumnName("Type");
        }
    }
}
