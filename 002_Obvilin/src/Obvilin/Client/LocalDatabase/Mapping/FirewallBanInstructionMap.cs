/*
 * Tells Entity Framework how FirewallBanInstruction entities map onto the FirewallBanInstruction
 * table: the key, the column names, which values are required and how long they may be, and an
 * optional link to a ContinuousBlock. The constructor only records these settings, and EF applies
 * them once the configuration is added to a model builder.
 */
#region Using Directives

using System.Data.Entity.ModelConfiguration;

#endregion

namespace Obvilin.Client.LocalDatabase.Mapping {
  public class FirewallBanInstructionMap : EntityTypeConfiguration<FirewallBanInstruction> {
    public FirewallBanInstructionMap() {
      // Primary Key
      this.HasKey(s => s.FirewallBanInstructionID);

      // Properties
      this.Property(s => s.StartIPAddress).IsRequired().HasMaxLength(4000);
      // Both ends of the address range are required and capped at 4000 characters, so an
      // instruction always stores a full range.
      this.Property(s => s.EndIPAddress).IsRequired().HasMaxLength(4000);
      // IsMaxLength leaves the conditions text unbounded, unlike the 4000-character cap on the
      // address columns.
      this.Property(s => s.ConditionsXML).IsRequired().IsMaxLength();
      // The nullable foreign key matches the HasOptional relationship below, so an instruction can
      // exist without belonging to any continuous block.
      this.Property(s => s.ContinuousBlockID).IsOptional();

      // Table & Column Mappings
      this.ToTable("FirewallBanInstruction");
      this.Property(s => s.FirewallBanInstructionID).HasColumnName("FirewallBanInstructionID");
      this.Property(s => s.StartIPAddress).HasColumnName("StartIPAddress");
      this.Property(s => s.EndIPAddress).HasColumnName("EndIPAddress");
      this.Property(s => s.BlockEndTimeUTC).HasColumnName("BlockEndTimeUTC");
      this.Property(s => s.GeneratedUTC).HasColumnName("GeneratedUTC");
      this.Property(s => s.Reportable).HasColumnName("Reportable");
      this.Property(s => s.MeansEmptyFirewall).HasColumnName("MeansEmptyFirewall");
      this.Property(s => s.ConditionsXML).HasColumnName("ConditionsXML");
      this.Property(s => s.ContinuousBlockID).HasColumnName("ContinuousBlockID");

      // Relationships
      this
        .HasOptional(t => t.ContinuousBlock)
        .WithMany(t => t.FirewallBanInstructions)
        .HasForeignKey(d => d.ContinuousBlockID);
    }
  }
}
