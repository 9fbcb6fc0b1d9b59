using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Maps LargeKeyValueStorage to the LargeKeyValueStorage table; other columns follow Entity Framework conventions.
    /// </summary>
    public class LargeKeyValueStorageMap : EntityTypeConfiguration<LargeKeyValueStorage>
    {
        public LargeKeyValueStorageMap()
        {
            this.HasKey(t => t.LargeKeyValueStorageID);
            this.Property(t => t.Partition).IsRequired().HasMaxLength(4000);
            this.Property(t => t.Key).IsRequired().HasMaxLength(4000);
            this.ToTable("LargeKeyValueStorage");
        }
    }
}
