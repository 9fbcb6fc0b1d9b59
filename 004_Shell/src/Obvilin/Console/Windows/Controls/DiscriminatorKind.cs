namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// What the access report's top rows are told apart by (the report's view: IP group first, or
    /// account name first).
    /// </summary>
    public enum DiscriminatorKind
    {
        IPGroup,
        AccountName,
    }
}
