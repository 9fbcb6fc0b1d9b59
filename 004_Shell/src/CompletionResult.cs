/// <summary>
/// What the user chose to do once the e-mail of a new account was confirmed: both go on to the
/// sign-in.
/// </summary>
public enum CompletionResult
{
    ChangePassword,
    ContinueKeyholderSetup,
}
