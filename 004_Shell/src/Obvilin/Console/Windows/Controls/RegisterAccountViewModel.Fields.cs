namespace Obvilin.Console.Windows.Controls
{
    public partial class RegisterAccountViewModel
    {
        /// <summary>
        /// The sign-up form's fields, as the validation marks them.
        /// </summary>
        public enum ValidationField
        {
            Name,
            Email,
            EmailConfirm,
            Password,
            PasswordConfirm
        }
    }
}
