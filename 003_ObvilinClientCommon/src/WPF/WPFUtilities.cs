/*
 * Two UI contracts: a converter from an object to its radar model, and a handler that supplies
 * info rows, commands and a blocked-or-banned tracker for an IP range in a given link context.
 */
namespace Obvilin.ClientCommon.WPF
{
    using System.Collections.Concurrent;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Reactive.Linq;

    using Obvilin.ProviderInterface;
	using Obvilin.ClientCommon.Core;
    using Obvilin.Client;
    using System.Windows.Automation;
    using Obvilin.ClientCommon.WPF.RadarModels;

    /// <summary>
    /// TModel is constrained to IRadarModel, so whatever ToRadarModel returns can be used anywhere
    /// a radar model is expected.
    /// </summary>
    public interface IHasRadarModel<TModel>
        where TModel : IRadarModel
    {
        TModel ToRadarModel();
    }

    public interface IIPLinkHandler
	{
		IPLinkInfoRow[] InfoRowsForIPRange(IPRange range, IPLinkContext context);

        IPLinkHandlerCommands CommandsForIPRange(IPRange range, IPLinkContext context);

        Obvilin.ClientCommon.Core.IIPInfoContract IPInfoContract { get; }

        IPStatusTracker GetIsBlockedOrBannedTracker(IPRange range);
	}

}
