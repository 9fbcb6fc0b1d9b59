namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// A type which is suitable for a panel in the settings editing panels section.
    /// </summary>
    internal interface ISettingsPanelModel : Obvilin.ClientCommon.WPF.IRadarModel
    {
        /// <summary>
        /// True represents manual mode.
        /// False represents GUI mode.
        /// </summary>
        CurrentValue<bool> IsManualModeCurrentValue { get; }
    }
}
