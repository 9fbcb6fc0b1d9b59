/*
 * Tells Entity Framework's Code First fluent API how CompactContinuousBlock rows are stored: the
 * key, which properties are required or nullable, string lengths, and the table and column names.
 * Every rule is declared in the constructor, and Entity Framework applies them when it builds its
 * model, so a change here changes the schema the model expects. Several property names differ from
 * their column names, so direct queries against the table must use the column names given below.
 */
using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Defines the mapping of the CompactContinuousBlock class to the database. 
    /// </summary>
    public class CompactContinuousBlockMap : EntityTypeConfiguration<CompactContinuousBlock>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompactContinuousBlockMap"/> class.
        /// </summary>
        public CompactContinuousBlockMap()
        {
            // Primary key.

            this.HasKey(x => x.CompactContinuousBlockID);

            // Required properties.

            this.Property(x => x.IPAddressBegin).IsRequired().HasMaxLength(50);
            this.Property(x => x.IPAddressEnd).IsRequired().HasMaxLength(50);
            // Optional, so this column accepts nulls; ContinuedByCompactContinuousBlockID and
            // EndedTimestamp are the only nullable properties in this mapping.
            this.Property(x => x.ContinuedByCompactContinuousBlockID).IsOptional();
            this.Property(x => x.BlockLineage).IsRequired();
            this.Property(x => x.LineageCreatedTimestamp).IsRequired();
            this.Property(x => x.InstanceCreatedTimestamp).IsRequired();
            this.Property(x => x.UpdatedTimestamp).IsRequired();
            this.Property(x => x.EndedTimestamp).IsOptional();
            this.Property(x => x.BlockEndTimestamp).IsRequired();
            this.Property(x => x.IsReportable).IsRequired();
            this.Property(x => x.IsBlacklist).IsRequired();
            // IsMaxLength removes the length limit for this column, unlike the 50-character cap on
            // the two address columns.
            this.Property(x => x.CurrentConditionsXML).IsRequired().IsMaxLength();

            // Table mapping.

            this.ToTable("CompactContinuousBlock");
            this.Property(x => x.CompactContinuousBlockID).HasColumnName("CompactContinuousBlockID");
            this.Property(x => x.IPAddressBegin).HasColumnName("IPAddressBegin");
            this.Property(x => x.IPAddressEnd).HasColumnName("IPAddressEnd");
            this.Property(x => x.ContinuedByCompactContinuousBlockID).HasColumnName("ContinuedByCompactContinuousBlockID");
            this.Property(x => x.BlockLineage).HasColumnName("BlockLineage");
            this.Property(x => x.LineageCreatedTimestamp).HasColumnName("LineageCreatedTimestamp");
            // The names differ here: InstanceCreatedTimestamp is stored in the CreatedTimestamp
            // column, which is the same column name ContinuousBlockMap uses.
            this.Property(x => x.InstanceCreatedTimestamp).HasColumnName("CreatedTimestamp");
            this.Property(x => x.UpdatedTimestamp).HasColumnName("UpdatedTimestamp");
            this.Property(x => x.EndedTimestamp).HasColumnName("EndedTimestamp");
            // The properties from here down have no "Latest" prefix, but their columns do. For
            // example, BlockEndTimestamp reads and writes LatestBlockEndTimestamp, so code that
            // queries the table directly must use the prefixed names.
            this.Property(x => x.BlockEndTimestamp).HasColumnName("LatestBlockEndTimestamp");
            this.Property(x => x.IsReportable).HasColumnName("LatestIsReportable");
            this.Property(x => x.IsBlacklist).HasColumnName("LatestIsBlacklist");
            this.Property(x => x.CurrentConditionsXML).HasColumnName("LatestConditionsXML");
        }
    }
}
