/*
 * Settings panel model for the local whitelist; `new` hides the inherited DataModel with the
 * whitelist type.
 */
namespace Obvilin.ClientCommon.Core
{
    using Obvilin.ClientCommon.WPF;

    interface ILocalWhitelistEditorPanelModel : ISettingsPanelModel, IRadarModel
    {
        new ILocalWhitelistDataModel DataModel { get; }
    }
}
