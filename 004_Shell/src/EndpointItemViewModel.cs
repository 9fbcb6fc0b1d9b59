using System;
using System.ComponentModel;
using ActiproSoftware.Windows;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;

public sealed partial class EndpointItemViewModel : Endpoint, INotifyPropertyChanged
{
	private Endpoint internalForNextRelease;
	private MutableCurrentValue<AvailableObvilinService>? servicesOverTimeNotNull_;
	private ICurrentValue<Obvilin.BlipData.Common.StartedUpgradeOption> startedUpgradeOption_;
	private ReactiveValue<Obvilin.BlipData.Common.StartedUpgradeOption> startedUpgradeOptionMirror_;
	private readonly bool isLoggingEnabled_;
	private readonly SerialCurrentValue<AvailableObvilinService?> availableServicesSubject_;
	private readonly MutableCurrentValue<NodeConnectionViewModel?> discoveredEndpointViewModelsOverTime_;
	private readonly Guid activeNodeID_;

	public ICurrentValue<AvailableObvilinService?> AvailableObvilinServicesOverTime => this.availableServicesSubject_.CurrentValue;
	public ICurrentValue<AvailableObvilinService>? AvailableObvilinServicesOverTimeNotNull => this.servicesOverTimeNotNull_?.CurrentValue;
	public AvailableObvilinService? AvailableObvilinServiceOverTimeForBinding => this.servicesOverTimeNotNull_?.Value;
	public ICurrentValue<bool> SupportsUpgrading { get; }

	public ReactiveValue<Obvilin.BlipData.Common.StartedUpgradeOption> StartedUpgradeOptionMirror => this.startedUpgradeOptionMirror_;

	public ICurrentValue<NodeConnectionViewModel?> DiscoveredEndpointViewModelsOverTime => this.discoveredEndpointViewModelsOverTime_.CurrentValue;
	/// <summary>
	/// Each of these is null unless the wrapped endpoint has that runtime type.
	/// </summary>
	public NodeConnectionViewModel? DiscoveredEndpointViewModel => this.internalForNextRelease as NodeConnectionViewModel;
	public NodeInfoViewModel? KnownEndpointViewModel => this.internalForNextRelease as NodeInfoViewModel;

	public bool KnownToBeLoopbackOrInSetupPhase
	{
		get
		{
			// False whenever the wrapped endpoint is not a discovered one.
			var discovered = this.DiscoveredEndpointViewModel;
			return discovered != null && discovered.KnownToBeLoopbackOrInSetupPhase;
		}
	}

	private static readonly InAppLogger Logger_ = InAppLog.MakeLogger("WindowViewModel");

	/// <summary>
	/// Swaps the wrapped endpoint in place so bindings to this item survive. The four status
	/// streams get the new endpoint's values without subscribers having to resubscribe.
	/// </summary>
	public void ReplaceEndpoint(Endpoint a)
	{
		var o = this.internalForNextRelease;
		if(o != a)
		{
			Logger_.Log("AgentID " + this.NodeID + ": Endpoint change: " + o + " => " + a);
			// Drops the old endpoint's property-change subscription right away, before the new
			// values are pushed, so a late event from the outgoing endpoint is not handled.
			this.serialDisposable_.Disposable = null;
		}
		else if(isLoggingEnabled_)
		{
			Logger_.Log("AgentID " + this.NodeID + ": Endpoint is identical: " + o + " = " + a);
		}

		// Pushed even when the endpoint is identical, so re-sending the same instance still
		// refreshes these streams.
		this.LampStatusSubject_.Succeed(a.LampStatus);
		this.EngineStartedLampStatusSubject_.Succeed(a.EngineStartedLampStatus);
		this.LicenseStatusDataSubject_.Succeed(a.LicenseStatusData);
		this.EngineStartedBadgeModelInfosSubject_.Succeed(a.EngineStartedBadgeModels);

		// The log lines above read NodeID through the old endpoint; from here on every forwarded
		// getter reads the new one.
		this.internalForNextRelease = a;

		// Only discovered endpoints feed these two streams. For a known-only endpoint both keep
		// their last value.
		if(a is NodeConnectionViewModel m)
		{
			this.discoveredEndpointViewModelsOverTime_.Update(m);
			this.availableServicesSubject_.Succeed(m.ConnectionSource);
		}

		// Throttle collapses a burst of property changes into one call after 0.12 s (120 ms) with
		// no further change. Assigning to the SerialDisposable disposes any earlier subscription,
		// so only the current endpoint is watched.
		this.serialDisposable_.Disposable = this.internalForNextRelease.WhenAnyPropertyChanged().Throttle(TimeSpan.FromSeconds(0.12)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(this.HandleWhenAnyPropertyChangedForInternalData_);

		this.RaisePropertyChanged(nameof(this.PropertyChanged));
	}

	public Guid NodeID => this.internalForNextRelease.NodeID;
	public bool IsOnlyKnown => this.internalForNextRelease.IsOnlyKnown;
	public string MajorDetail => this.internalForNextRelease.MajorDetail;
	public LabeledValue<int> BlockDetail => this.internalForNextRelease.BlockDetail;

	public ICurrentValue<ILampStatus> LampStatus => this.LampStatusSubject_.CurrentValue;
	public IObservable<ILampStatus> LampStatusObservable { get; }
	public ICurrentValue<ILampStatus> EngineStartedLampStatus => this.EngineStartedLampStatusSubject_.CurrentValue;
	public IObservable<ILampStatus> EngineStartedLampStatusObservable { get; }
	public ICurrentValue<BadgeCollection> EngineStartedBadgeModels => this.EngineStartedBadgeModelInfosSubject_.CurrentValue;
	public IObservable<BadgeCollection> EngineStartedBadgeModelsObservable { get; }
	public ICurrentValue<LicenseStatus> LicenseStatusData => this.LicenseStatusDataSubject_.CurrentValue;
	public IObservable<LicenseStatus> LicenseStatusDataObservable { get; }

	public string OSDetail => this.internalForNextRelease.OSDetail;
	public string VersionDetail => this.internalForNextRelease.VersionDetail;
	public string? IPv4Address => this.internalForNextRelease.IPv4Address;
	public string? IPv6Address => this.internalForNextRelease.IPv6Address;
	public Visibility IsRelayVisibility => this.internalForNextRelease.IsRelayVisibility;
	public Visibility IsUdpVisibility => this.internalForNextRelease.IsUdpVisibility;
	public string ConnInfo => this.internalForNextRelease.ConnInfo;
	public LicenseInfo? CurrentAccountAndLicenseGroup => this.internalForNextRelease.CurrentAccountAndLicenseGroup;
	public NullableLicenseGroupID LicenseGroupIDGroupKey => this.internalForNextRelease.LicenseGroupIDGroupKey;
	public string EndpointTypeForSort => this.internalForNextRelease.EndpointTypeForSort;
	public string MachineName => this.internalForNextRelease.MachineName;
	public EndpointAccountGroup CurrentEndpointAccountGroup => this.internalForNextRelease.CurrentEndpointAccountGroup;
	public string DebugIdentity =>
		"AgentID " + this.activeNodeID_ + " Internal: " + this.internalForNextRelease.DebugIdentity + "; Window ConnInfo: ";

	public string? EffectiveNameForSortingAndCopying { get; private set; }
	private readonly SerialCurrentValue<ILampStatus> LampStatusSubject_;
	private readonly SerialCurrentValue<ILampStatus> EngineStartedLampStatusSubject_;
	private readonly SerialCurrentValue<BadgeCollection> EngineStartedBadgeModelInfosSubject_;
	private readonly SerialCurrentValue<LicenseStatus> LicenseStatusDataSubject_;
	private readonly SerialDisposable serialDisposable_;

	public event PropertyChangedEventHandler? PropertyChanged;
	[RaisesChange]
	protected void RaisePropertyChanged(string value) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(value));

	/// <summary>
	/// The handler receives the endpoint that raised the change. It is compared with the current
	/// one only to choose which log line to write; both paths end by raising PropertyChanged.
	/// </summary>
	private void HandleWhenAnyPropertyChangedForInternalData_(Endpoint? inner)
	{
		Endpoint? ep1 = inner;
		Endpoint ep2 = this.internalForNextRelease;
		if(ep2 == ep1)
		{
			Logger_.Log("AgentID " + this.NodeID + ": Endpoint PropertyChanged for same instance: " + ep2 + " Service ConnInfo: " + ep2.DebugIdentity + " Endpoint ConnInfo: " + ep2.ConnInfo + " New endpoint: " + this.ConnInfo);
		}
		else
		{
			Logger_.Log("AgentID " + this.NodeID + ": Endpoint PropertyChanged for different instance: PreviousValue: " + ep1 + " Service ConnInfo: " + ep1?.DebugIdentity + ", " + ep2.ConnInfo + "; NewValue: " + ep2 + " Service ConnInfo: " + ep2.DebugIdentity + " Endpoint ConnInfo: " + ep2.ConnInfo + " New endpoint: " + this.ConnInfo);
		}

		this.RaisePropertyChanged(nameof(this.PropertyChanged));
	}
}
