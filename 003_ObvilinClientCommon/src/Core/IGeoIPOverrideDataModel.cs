namespace Obvilin.ClientCommon.Core
{
    using System;
    using Obvilin.ProviderInterface;
    using Obvilin.ClientCommon.WPF.RadarModels;

    /// <summary>
    /// The user's country overrides for address ranges and the loaded database's details;
    /// ChangesObservable tells when the overrides changed.
    /// </summary>
    interface IGeoIPOverrideDataModel : ISettingsPanelModel, Obvilin.ClientCommon.WPF.IRadarModel
    {
        RGeoIPOverrideEntryModel[] AllEntries { get; }
        CurrentValue<GeoIPDatabaseInfoModel> GeoIPDatabaseInfoCurrentValue { get; }
        IGeoIPOverrideDataMutation Mutation { get; }

        IObservable<bool> ChangesObservable { get; }
    }

    interface IGeoIPOverrideDataMutation
    {
        void AddEntry(IPRange range, string countryCode, string description);
        void DeleteEntries(Guid[] ids);
        void RenameEntry(Guid id, string newDescription);
    }

    interface IGeoIPOverrideEditorPanelModel : ISettingsPanelModel, Obvilin.ClientCommon.WPF.IRadarModel
    {
        IGeoIPOverrideDataModel DataModel { get; }
    }
}
