/*
 * Result that adds an email delivery problems report to the Result base; the report stays null
 * until assigned.
 */
namespace Obvilin.Common.BackendTypes {
    using MsgPack.Serialization;

    public class CheckForEmailDeliveryProblemsResult_v1 : Result {
        EmailDeliveryProblemsReport_v1 _report;

        public CheckForEmailDeliveryProblemsResult_v1() {
        }

        public EmailDeliveryProblemsReport_v1 Report {
            get { return _report; }
            set { _report = value; }
        }
    }
}
