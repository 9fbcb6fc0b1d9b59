namespace Shell
{
    /// <summary>
    /// Property names tagged with a registration id, "[id]Name": the name is the text after the tag.
    /// </summary>
    internal static class Common
    {
        internal static string get(string taggedName) => taggedName.Substring(taggedName.IndexOf(']') + 1);
    }
}
