/*
 * Tells Entity Framework's Code First fluent API how ContinuousBlock rows are stored: the key,
 * required and nullable properties, the 50-character limit on both address strings, and the table
 * and column names. All rules are declared in the constructor and applied when the model is built.
 * Here each property name matches its column name, unlike in CompactContinuousBlockMap, where
 * several properties are stored under different column names.
 */
using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Defines the mapping of the ContinuousBlock class to the database. 
    /// </summary>
    public class ContinuousBlockMap : EntityTypeConfiguration<ContinuousBlock>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContinuousBlockMap"/> class.
        /// </summary>
        public ContinuousBlockMap()
        {
            // Primary key.

            this.HasKey(x => x.ContinuousBlockID);

            // Required properties.

            this.Property(x => x.IPAddressBegin).IsRequired().HasMaxLength(50);
            this.Property(x => x.IPAddressEnd).IsRequired().HasMaxLength(50);
            this.Property(x => x.CreatedTimestamp).IsRequired();
            this.Property(x => x.UpdatedTimestamp).IsRequired();
            // Optional, so EndedTimestamp is the only nullable column in this table; every other
            // mapped property is required.
            this.Property(x => x.EndedTimestamp).IsOptional();
            this.Property(x => x.LatestBlockEndTimestamp).IsRequired();
            this.Property(x => x.LatestIsReportable).IsRequired();
            this.Property(x => x.LatestIsBlacklist).IsRequired();

            // Table mapping.

            this.ToTable("ContinuousBlock");
            // Each column is named explicitly even though the names match the properties, so
            // renaming a property in code leaves its column name unchanged.
            this.Property(x => x.ContinuousBlockID).HasColumnName("ContinuousBlockID");
            this.Property(x => x.IPAddressBegin).HasColumnName("IPAddressBegin");
            this.Property(x => x.IPAddressEnd).HasColumnName("IPAddressEnd");
            this.Property(x => x.CreatedTimestamp).HasColumnName("CreatedTimestamp");
            this.Property(x => x.UpdatedTimestamp).HasColumnName("UpdatedTimestamp");
            this.Property(x => x.EndedTimestamp).HasColumnName("EndedTimestamp");
            this.Property(x => x.LatestBlockEndTimestamp).HasColumnName("LatestBlockEndTimestamp");
            this.Property(x => x.LatestIsReportable).HasColumnName("LatestIsReportable");
            this.Property(x => x.LatestIsBlacklist).HasColumnName("LatestIsBlacklist");
        }
    }
}
