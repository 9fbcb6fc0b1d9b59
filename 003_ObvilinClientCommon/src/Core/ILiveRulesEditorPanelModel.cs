/*
 * Settings panel model for live rules; `new` hides the inherited DataModel with the narrower
 * live-rules type.
 */
namespace Obvilin.ClientCommon.Core
{
    using Obvilin.ClientCommon.WPF;

    interface ILiveRulesEditorPanelModel : ISettingsPanelModel, IRadarModel
    {
        new ILiveRulesDataModel DataModel { get; }
    }
}
