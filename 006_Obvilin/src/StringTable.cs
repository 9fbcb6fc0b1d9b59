// Stand-in for the hidden-strings table, which the sources call but do not hold. It decodes
// nothing: each id gives a placeholder made from the id alone ("s" and the id in hex), so code
// that uses the text as a name, key or path runs consistently; real text shows as the placeholder.
// Lookup is the form the console (004) calls, GetPropertyName the form the service (005) calls.
public static class StringTable
{
    public static string Lookup(int id)
    {
        return "s" + id.ToString("x");
    }

    public static string GetPropertyName(int id)
    {
        return "s" + id.ToString("x");
    }
}
