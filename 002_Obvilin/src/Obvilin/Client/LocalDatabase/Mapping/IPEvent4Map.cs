using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Maps IPEvent4 to the IPEvent4 table; other columns follow Entity Framework conventions.
    /// </summary>
    public class IPEvent4Map : EntityTypeConfiguration<IPEvent4>
    {
        public IPEvent4Map()
        {
            this.HasKey(t => t.IPEvent4ID);
            this.Property(t => t.CountryCode).HasMaxLength(2);
            this.ToTable("IPEvent4");
        }
    }
}
