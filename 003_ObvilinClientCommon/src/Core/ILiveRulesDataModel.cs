namespace Obvilin.ClientCommon.Core
{
    using System;
    using Obvilin.ClientCommon.WPF.RadarModels;

    /// <summary>
    /// The current bans for the live-rules panel; ChangesObservable tells when AllEntries changed.
    /// </summary>
    interface ILiveRulesDataModel : ISettingsPanelModel, Obvilin.ClientCommon.WPF.IRadarModel
    {
        RBanInstruction[] AllEntries { get; }
        ILiveRulesDataMutation Mutation { get; }

        IObservable<bool> ChangesObservable { get; }
    }

    /// <summary>
    /// What the IP information window asks of the program about an address.
    /// </summary>
    public interface IIPInfoContract
    {
    }
}
