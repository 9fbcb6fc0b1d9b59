/*
 * License number recovery result that adds an email delivery problems report to the plain status
 * result; the report stays null unless assigned.
 */
namespace Obvilin.Common.BackendTypes {
    using MsgPack.Serialization;

    public class RecoverLicenseNumberResult_v1 : PlainResult_v1 {
        EmailDeliveryProblemsReport_v1 _deliveryProblemReport;

        public RecoverLicenseNumberResult_v1() {
        }

        public EmailDeliveryProblemsReport_v1 DeliveryProblemReport {
            get { return _deliveryProblemReport; }
            set { _deliveryProblemReport = value; }
        }
    }
}
