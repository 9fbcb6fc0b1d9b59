using System.Data.Entity.ModelConfiguration;

namespace Obvilin.Client.LocalDatabase.Mapping
{
    /// <summary>
    /// Maps DetectorLog to the DetectorLog table; other columns follow Entity Framework conventions.
    /// </summary>
    public class DetectorLogMap : EntityTypeConfiguration<DetectorLog>
    {
        public DetectorLogMap()
        {
            this.HasKey(t => t.DetectorLogID);
            this.ToTable("DetectorLog");
        }
    }
}
