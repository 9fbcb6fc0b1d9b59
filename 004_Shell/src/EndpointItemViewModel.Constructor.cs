using System.Reactive.Disposables;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;

public sealed partial class EndpointItemViewModel
{
	/// <summary>
	/// A row of the endpoint list around its first endpoint; ReplaceEndpoint swaps it later.
	/// </summary>
	public EndpointItemViewModel(Endpoint a)
	{
		this.activeNodeID_ = a.NodeID;
		this.internalForNextRelease = a;
		this.LampStatusSubject_ = new SerialCurrentValue<ILampStatus>(a.LampStatus);
		this.EngineStartedLampStatusSubject_ = new SerialCurrentValue<ILampStatus>(a.EngineStartedLampStatus);
		this.EngineStartedBadgeModelInfosSubject_ = new SerialCurrentValue<BadgeCollection>(a.EngineStartedBadgeModels);
		this.LicenseStatusDataSubject_ = new SerialCurrentValue<LicenseStatus>(a.LicenseStatusData);
		this.LampStatusObservable = this.LampStatusSubject_.CurrentValue;
		this.EngineStartedLampStatusObservable = this.EngineStartedLampStatusSubject_.CurrentValue;
		this.EngineStartedBadgeModelsObservable = this.EngineStartedBadgeModelInfosSubject_.CurrentValue;
		this.LicenseStatusDataObservable = this.LicenseStatusDataSubject_.CurrentValue;
		this.availableServicesSubject_ = new SerialCurrentValue<AvailableObvilinService?>(default(AvailableObvilinService));
		this.discoveredEndpointViewModelsOverTime_ = new MutableCurrentValue<NodeConnectionViewModel?>(null);
		this.SupportsUpgrading = this.availableServicesSubject_.ToSerialCurrentValue(s => s is null ? CurrentValue.Unchanging(false) : s.DataModel.ToSerialCurrentValue(r => r is null ? CurrentValue.Unchanging(false) : r.Basic.Operations.SupportsUpgrading.ToCurrentValue(v => v == true)));
		this.serialDisposable_ = new SerialDisposable();
		this.ReplaceEndpoint(a);
	}
}
