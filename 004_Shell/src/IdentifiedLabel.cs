/*
 * Holds an identifier, a suffix and an optional qualifier, and builds a display label from them.
 */
#nullable enable
public sealed class IdentifiedLabel
{
    // Fields
    private readonly string? m_qualifier;

    private readonly string m_identifier;

    private readonly string m_suffix;

    // Constructors
    public IdentifiedLabel(string identifier, string suffix, string? qualifier)
    {
        m_qualifier = qualifier;
        m_identifier = identifier;
        m_suffix = suffix;
    }

    public string Label
    {
        get
        {
            // If the identifier differs from the looked-up string, the label wraps the identifier
            // in table strings and adds the qualifier plus a separator only when one is given.
            // Otherwise the label is a table string followed by the suffix, and the qualifier is
            // ignored.
            if (Identifier != StringTable.Lookup(-274371118))
            {
                return $"{StringTable.Lookup(-274369776)}{(m_qualifier != null ? m_qualifier + StringTable.Lookup(-274345712) : string.Empty)}{StringTable.Lookup(-274362206)}{Identifier}{StringTable.Lookup(-274344335)}";
            }
            return StringTable.Lookup(-274381493) + GetSuffix();
        }
    }

    public string Identifier => m_identifier;

    public string GetSuffix()
    {
        return m_suffix;
    }
}
