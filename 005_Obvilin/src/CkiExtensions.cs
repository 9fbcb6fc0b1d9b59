public static class CkiExtensions
{
    /// <summary>
    /// Locale wins whenever it is non-null; Description is used only when Locale is null.
    /// </summary>
    public static string GetPreferredName(this ResourceDescriptor r) => r.Locale ?? r.Description;
}
