/// <summary>
/// Stand-in for the hidden-string lookup, whose table is not part of the source. It decodes
/// nothing: for each id it returns a placeholder made from the id alone, "s" and the id in hex.
/// </summary>
internal static class bs
{
    public static string ow(int id)
    {
        return "s" + id.ToString("x");
    }
}
