namespace Obvilin.Common.BackendTypes {
    using System;

    /// <summary>
    /// The backend's report on mail it could not deliver to an address; a new report has a new generation time.
    /// </summary>
    public class EmailDeliveryProblemsReport_v1 {
        DateTime _reportGeneratedUtc;

        public DateTime ReportGeneratedUtc {
            get { return _reportGeneratedUtc; }
            set { _reportGeneratedUtc = value; }
        }
    }
}
