/*
 * Maps WinlogonRule entities onto the WinlogonRule table for Entity Framework. It sets the key,
 * the length cap on each text field and the column name of every property, and it marks only
 * RuleName as required.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class WinlogonRuleMap : EntityTypeConfiguration<WinlogonRule>
    {
        public WinlogonRuleMap()
        {
            this.HasKey(t => t.WinlogonRuleID);

            this.Property(t => t.RuleName).IsRequired().HasMaxLength(4000);

            // Accounts, Domains and LogonTypes get a length cap but no IsRequired call, so
            // nullability follows each property's type and a string column stays nullable.
            this.Property(t => t.Accounts).HasMaxLength(4000);

            this.Property(t => t.Domains).HasMaxLength(4000);

            this.Property(t => t.LogonTypes).HasMaxLength(4000);

            this.ToTable("WinlogonRule");
            // Enabled, the minute counts, Priority and the 2008 status columns get only a name
            // here, so their types and nullability come from the entity's property types.
            this.Property(t => t.WinlogonRuleID).HasColumnName("WinlogonRuleID");
            this.Property(t => t.RuleName).HasColumnName("RuleName");
            this.Property(t => t.Enabled).HasColumnName("Enabled");
            this.Property(t => t.Accounts).HasColumnName("Accounts");
            this.Property(t => t.Domains).HasColumnName("Domains");
            this.Property(t => t.LockoutDurationMinutes).HasColumnName("LockoutDurationMinutes");
            this.Property(t => t.LogonTypes).HasColumnName("LogonTypes");
            this.Property(t => t.Status2008).HasColumnName("Status2008");
            this.Property(t => t.SubStatus2008).HasColumnName("SubStatus2008");
            this.Property(t => t.TriggerDurationMinutes).HasColumnName("TriggerDurationMinutes");
            this.Property(t => t.TriggerOccurances).HasColumnName("TriggerOccurances");
            this.Property(t => t.Priority).HasColumnName("Priority");
        }
    }
}
