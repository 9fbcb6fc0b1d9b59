/// <summary>
/// What PairMessage reports beside its AuthenticationTicket (key 0), as the directory's outcome and
/// ticket replies do; no code of the part reads one, so it names no value.
/// </summary>
public enum TicketOutcome
{
}
