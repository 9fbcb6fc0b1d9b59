namespace Obvilin.ClientCommon.WPF
{
    /// <summary>
    /// Where an IP link is shown, handed to the link handler with the range.
    /// </summary>
    public class IPLinkContext
    {
    }
}
