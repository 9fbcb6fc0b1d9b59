namespace Obvilin.Common.BackendTypes {
    using System;

    /// <summary>
    /// Asks the backend whether mail to this address bounced.
    /// </summary>
    public class AccountCheckForEmailDeliveryProblemsJson_v1 {
        string _email;

        public string Email {
            get { return _email; }
            set { _email = value; }
        }
    }
}
