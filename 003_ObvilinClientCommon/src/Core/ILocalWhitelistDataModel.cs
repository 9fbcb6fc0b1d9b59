/*
 * Read side of the local whitelist panel: a snapshot array of entries, the mutation interface used
 * for edits, and a stream of change notifications.
 */
namespace Obvilin.ClientCommon.Core
{
    using System;
    using Obvilin.ProviderInterface;
    using Obvilin.ClientCommon.WPF.RadarModels;

    interface ILocalWhitelistDataModel : ISettingsPanelModel, Obvilin.ClientCommon.WPF.IRadarModel
    {
        RWhitelistEntryModel[] AllEntries { get; }
        ILocalWhitelistDataMutation Mutation { get; }

        IObservable<bool> ChangesObservable { get; }
    }
}
