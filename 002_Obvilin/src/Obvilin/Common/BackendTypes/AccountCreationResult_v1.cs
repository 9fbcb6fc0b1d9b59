/*
 * Result of an account creation call, adding a single status value to the Result base type.
 */
namespace Obvilin.Common.BackendTypes {
    public class AccountCreationResult_v1 : Result {
        AccountCreationStatus_v1 _status;

        public AccountCreationResult_v1() {
        }

        public AccountCreationStatus_v1 Status {
            get { return _status; }
            set { _status = value; }
        }
    }
}
