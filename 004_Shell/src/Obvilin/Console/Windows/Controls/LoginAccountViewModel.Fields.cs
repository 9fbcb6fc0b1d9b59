namespace Obvilin.Console.Windows.Controls
{
    public partial class LoginAccountViewModel
    {
        /// <summary>
        /// The sign-in form's fields.
        /// </summary>
        public enum LoginRequest
        {
            Email,
            Password,
            TwoFactorAuth,
            LoginAlternative
        }
    }
}
