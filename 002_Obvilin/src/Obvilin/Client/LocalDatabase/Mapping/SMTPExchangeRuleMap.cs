/*
 * Configures how Entity Framework stores SMTPExchangeRule entities in the SMTPExchangeRules table,
 * keyed on SMTPExchangeRuleID. Connectors reference these rows through the relationship set up in
 * SMTPExchangeConnectorMap.
 */
using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class SMTPExchangeRuleMap : EntityTypeConfiguration<SMTPExchangeRule>
    {
        public SMTPExchangeRuleMap()
        {
            // Primary Key
            this.HasKey(t => t.SMTPExchangeRuleID);

            // Properties
            this.Property(t => t.RuleName)
                .IsRequired()
                .HasMaxLength(4000);

            // Table & Column Mappings
            this.ToTable("SMTPExchangeRules");
            this.Property(t => t.SMTPExchangeRuleID).HasColumnName("SMTPExchangeRuleID");
            this.Property(t => t.RuleName).HasColumnName("RuleName");
            this.Property(t => t.Enabled).HasColumnName("Enabled");
            this.Property(t => t.LockoutDurationMinutes).HasColumnName("LockoutDurationMinutes");
            this.Property(t => t.TriggerDurationMinutes).HasColumnName("TriggerDurationMinutes");
            // The property and column names differ here, so SQL written against the table must use
            // TriggerThreshold.
            this.Property(t => t.TriggerOccurances).HasColumnName("TriggerThreshold");
            this.Property(t => t.Priority).HasColumnName("Priority");
        }
    }
}
