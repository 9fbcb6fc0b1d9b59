namespace Obvilin.Console.Windows.Windows;

public partial class AccountEmailValidateViewModel
{
    /// <summary>
    /// The e-mail confirmation form's fields, as the validation marks them.
    /// </summary>
    public enum ValidationTarget
    {
        Email,
        AccountValidationCode,
    }
}
