/*
 * Configures how Entity Framework stores DetectorRule: the key, which columns are non-null, text
 * lengths, and the table and snake_case column names.
 */
using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class DetectorRuleMap : EntityTypeConfiguration<DetectorRule>
    {
        public DetectorRuleMap()
        {
            // DetectorRuleID is the primary key; its column name is set further down.
            HasKey(m => m.DetectorRuleID);

            // Detector type and rule name must be non-null and are capped at 4000 characters.
            Property(m => m.DetectorType)
                .IsRequired()
                .HasMaxLength(4000);

            Property(m => m.RuleName)
                .IsRequired()
                .HasMaxLength(4000);

            Property(m => m.Enabled)
                .IsRequired();

            Property(m => m.LockoutDurationMinutes)
                .IsRequired();

            Property(m => m.TriggerDurationMinutes)
                .IsRequired();

            Property(m => m.TriggerOccurrences)
                .IsRequired();

            Property(m => m.Priority)
                .IsRequired();

            // Scope info gets the provider's maximum length instead of a 4000 cap.
            Property(m => m.ScopeInfo)
                .IsRequired()
                .IsMaxLength();

            ToTable("DetectorRule");
            // These names must match the database's actual column names, or reads and writes will
            // fail.
            Property(m => m.DetectorRuleID).HasColumnName("detector_rule_id");
            Property(m => m.DetectorType).HasColumnName("detector_type");
            Property(m => m.RuleName).HasColumnName("rule_name");
            Property(m => m.Enabled).HasColumnName("enabled");
            Property(m => m.LockoutDurationMinutes).HasColumnName("lockout_duration_minutes");
            Property(m => m.TriggerDurationMinutes).HasColumnName("trigger_duration_minutes");
            Property(m => m.TriggerOccurrences).HasColumnName("trigger_occurrences");
            Property(m => m.Priority).HasColumnName("priority");
            Property(m => m.ScopeInfo).HasColumnName("scope_info");
        }
    }
}
