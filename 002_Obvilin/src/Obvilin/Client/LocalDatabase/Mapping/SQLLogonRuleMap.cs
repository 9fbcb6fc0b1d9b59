/*
 * Configures how Entity Framework stores SQLLogonRule entities in the SQLLogonRules table, keyed
 * on SQLLogonRuleID. It has the same rule columns as SMTPExchangeRules, plus an Accounts column.
 */
using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class SQLLogonRuleMap : EntityTypeConfiguration<SQLLogonRule>
    {
        public SQLLogonRuleMap()
        {
            // Primary Key
            this.HasKey(t => t.SQLLogonRuleID);

            // Properties
            this.Property(t => t.RuleName)
                .IsRequired()
                .HasMaxLength(4000);

            // Accounts is limited to 4000 characters but, unlike RuleName, is not required, so it
            // may be null.
            this.Property(t => t.Accounts)
                .HasMaxLength(4000);

            // Table & Column Mappings
            this.ToTable("SQLLogonRules");
            this.Property(t => t.SQLLogonRuleID).HasColumnName("SQLLogonRuleID");
            this.Property(t => t.RuleName).HasColumnName("RuleName");
            this.Property(t => t.Enabled).HasColumnName("Enabled");
            this.Property(t => t.Accounts).HasColumnName("Accounts");
            this.Property(t => t.LockoutDurationMinutes).HasColumnName("LockoutDurationMinutes");
            this.Property(t => t.TriggerDurationMinutes).HasColumnName("TriggerDurationMinutes");
            // As in SMTPExchangeRuleMap, TriggerOccurances is stored under the column name
            // TriggerThreshold.
            this.Property(t => t.TriggerOccurances).HasColumnName("TriggerThreshold");
            this.Property(t => t.Priority).HasColumnName("Priority");
        }
    }
}
