namespace Obvilin.ClientCommon.Core
{
    using System;
    using Obvilin.ClientCommon.WPF.RadarModels;

    /// <summary>
    /// The global blacklist entries and how many days an entry stays active after its last
    /// update; ChangesObservable tells when they changed.
    /// </summary>
    interface IGlobalBlacklistDataModel : ISettingsPanelModel, Obvilin.ClientCommon.WPF.IRadarModel
    {
        RGlobalBlacklistEntryModel[] AllEntries { get; }
        int Days { get; }
        IGlobalBlacklistDataMutation Mutation { get; }

        IObservable<bool> ChangesObservable { get; }
    }

    interface IGlobalBlacklistDataMutation
    {
        void SetDays(int days);
    }

    interface IGlobalBlacklistEditorPanelModel : ISettingsPanelModel, Obvilin.ClientCommon.WPF.IRadarModel
    {
        IGlobalBlacklistDataModel DataModel { get; }
    }
}
