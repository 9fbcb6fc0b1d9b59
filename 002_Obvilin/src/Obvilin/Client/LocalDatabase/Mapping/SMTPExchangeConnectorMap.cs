/*
 * Configures how Entity Framework stores SMTPExchangeConnector entities in the
 * SMTPExchangeConnectors table. It links each connector to one SMTPExchangeRule, whose
 * SMTPExchangeConnectors collection gathers every connector that points at it.
 */
using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    public class SMTPExchangeConnectorMap : EntityTypeConfiguration<SMTPExchangeConnector>
    {
        public SMTPExchangeConnectorMap()
        {
            // Primary Key
            this.HasKey(t => t.SMTPExchangeConnectorID);

            // Properties
            this.Property(t => t.ConnectorName)
                .IsRequired()
                .HasMaxLength(4000);

            // Table & Column Mappings
            this.ToTable("SMTPExchangeConnectors");
            this.Property(t => t.SMTPExchangeConnectorID).HasColumnName("SMTPExchangeConnectorID");
            // SMTPExchangeRuleID is mapped as a plain column, and the relationship below does not
            // use it as its foreign key.
            this.Property(t => t.SMTPExchangeRuleID).HasColumnName("SMTPExchangeRuleID");
            this.Property(t => t.ConnectorName).HasColumnName("ConnectorName");
            this.Property(t => t.SMTPExchangeRule_SMTPExchangeRuleID).HasColumnName("SMTPExchangeRule_SMTPExchangeRuleID");

            // Relationships
            this.HasRequired(t => t.SMTPExchangeRule)
                .WithMany(t => t.SMTPExchangeConnectors)
                .HasForeignKey(t => t.SMTPExchangeRule_SMTPExchangeRuleID);

        }
    }
}
