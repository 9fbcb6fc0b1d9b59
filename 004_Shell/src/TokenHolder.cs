/// <summary>
/// Holds one string fixed at construction; GetToken returns it unchanged.
/// </summary>
internal sealed class TokenHolder
{
    private readonly string token;

    public TokenHolder(string a)
    {
        token = a;
    }

    public string GetToken()
    {
        return token;
    }
}
