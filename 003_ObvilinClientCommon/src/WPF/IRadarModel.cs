namespace Obvilin.ClientCommon.WPF
{
    /// <summary>
    /// Marks a model the service hands to the settings window.
    /// </summary>
    public interface IRadarModel
    {
    }
}
