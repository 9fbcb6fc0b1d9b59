/// <summary>
/// The directory's answer to a sign-up, as the sign-up view tells it.
/// </summary>
public enum RegistrationOutcome
{
    Success,
    WeakPassword,
    Conflict,
    NotFound,
    Error
}
