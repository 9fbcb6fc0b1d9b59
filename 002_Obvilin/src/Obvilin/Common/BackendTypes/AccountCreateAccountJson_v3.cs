namespace Obvilin.Common.BackendTypes {
    using System;

    /// <summary>
    /// Body of the version 3 account-creation request; no caller sets a field of it.
    /// </summary>
    public class AccountCreateAccountJson_v3 {
    }
}
