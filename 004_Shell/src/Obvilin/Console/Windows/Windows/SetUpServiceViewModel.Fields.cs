namespace Obvilin.Console.Windows.Windows;

public partial class SetUpServiceViewModel
{
    /// <summary>
    /// The pairing form's fields, as the validation marks them.
    /// </summary>
    public enum ValidationParametersAndResults
    {
        PairingKey,
    }
}
