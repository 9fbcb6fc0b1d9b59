/*
 * Read side of the local blacklist panel: a snapshot array of entries, the mutation interface used
 * for edits, and a stream of change notifications.
 */
namespace Obvilin.ClientCommon.Core
{
    using System;
    using Obvilin.ProviderInterface;
    using Obvilin.ClientCommon.WPF.RadarModels;

    interface ILocalBlacklistDataModel : ISettingsPanelModel, Obvilin.ClientCommon.WPF.IRadarModel
    {
        RBlacklistEntryModel[] AllEntries { get; }
        ILocalBlacklistDataMutation Mutation { get; }

        IObservable<bool> ChangesObservable { get; }
    }
}
