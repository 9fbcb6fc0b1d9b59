namespace Obvilin.Common.BackendTypes {
    using System;

    /// <summary>
    /// Body of the version 1 account-creation request: the address the account (and its licence key) goes to.
    /// </summary>
    public class AccountCreateAccountJson_v1 {
        public string Email { get; set; }
    }
}
