/*
 * Settings panel model for the local blacklist; `new` hides the inherited DataModel with the
 * blacklist type.
 */
namespace Obvilin.ClientCommon.Core
{
    using Obvilin.ClientCommon.WPF;

    interface ILocalBlacklistEditorPanelModel : ISettingsPanelModel, IRadarModel
    {
        new ILocalBlacklistDataModel DataModel { get; }
    }
}
