/*
 * Read-only view model describing one node. It holds identity, OS and version text, IP addresses,
 * connection details, license and account grouping, and a machine name. Live lamp, badge and
 * license status are each exposed twice: as an ICurrentValue and as an IObservable of the same
 * type. It implements INotifyPropertyChanged, yet every property shown has only a getter and
 * returns a readonly field or a fixed value.
 */
#nullable enable
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using System.Runtime.CompilerServices;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

public sealed partial class NodeInfoViewModel : global::Endpoint, global::System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Pairs a looked-up label with the value -1; being static, a single instance is shared by all
    /// view models.
    /// </summary>
    private static readonly global::LabeledValue<int> defaultBlockDetail = new global::LabeledValue<int>(global::StringTable.Lookup(-274421161), -1);
    /// <summary>
    /// Lamp and licence fallbacks start in StatusColor.Missing so a lamp reads as unknown, not
    /// healthy, until a status arrives.
    /// </summary>
    private static readonly global::Obvilin.Console.Common.Connections.ILampStatus defaultLampStatus = new global::Obvilin.Console.Common.Connections.WrappedLampStatus(global::Obvilin.Console.Common.Connections.StatusColor.Missing, global::StringTable.Lookup(-274358661));
    /// <summary>
    /// Built the same way as defaultLampStatus, with Missing colour and the same text key, but as a
    /// separate object.
    /// </summary>
    private static readonly global::Obvilin.Console.Common.Connections.ILampStatus defaultEngineStartedLampStatus = new global::Obvilin.Console.Common.Connections.WrappedLampStatus(global::Obvilin.Console.Common.Connections.StatusColor.Missing, global::StringTable.Lookup(-274358661));
    /// <summary>
    /// Wraps Array.Empty, the shared zero-length array, so this empty collection allocates no array
    /// of its own.
    /// </summary>
    private static readonly global::BadgeCollection emptyBadges = new global::BadgeCollection(global::System.Array.Empty<global::Badge>());
    /// <summary>
    /// License fallback: a Missing-colour lamp with the same text key, no (string, double, bool)
    /// tuple, and null as the last argument.
    /// </summary>
    private static readonly global::LicenseStatus defaultLicenseStatus = new global::LicenseStatus(new global::Obvilin.Console.Common.Connections.WrappedLampStatus(global::Obvilin.Console.Common.Connections.StatusColor.Missing, global::StringTable.Lookup(-274358661)), default((string, double, bool)?), null);

    /// <summary>
    /// Node identity, returned by NodeID and printed in DebugIdentity.
    /// </summary>
    private readonly global::System.Guid nodeId;
    private readonly string majorDetail;
    private readonly global::LabeledValue<int> blockDetail;
    /// <summary>
    /// Each status comes as a pair: an ICurrentValue field and an IObservable field of the same
    /// type. The matching properties return both unchanged.
    /// </summary>
    private readonly global::Obvilin.Service.Shared.ICurrentValue<global::Obvilin.Console.Common.Connections.ILampStatus> lampStatus;
    private readonly global::System.IObservable<global::Obvilin.Console.Common.Connections.ILampStatus> lampStatusObservable;
    private readonly global::Obvilin.Service.Shared.ICurrentValue<global::Obvilin.Console.Common.Connections.ILampStatus> engineStartedLampStatus;
    private readonly global::System.IObservable<global::Obvilin.Console.Common.Connections.ILampStatus> engineStartedLampStatusObservable;
    /// <summary>
    /// Badges follow the same pair pattern, with BadgeCollection as the value type.
    /// </summary>
    private readonly global::Obvilin.Service.Shared.ICurrentValue<global::BadgeCollection> engineStartedBadgeModels;
    private readonly global::System.IObservable<global::BadgeCollection> engineStartedBadgeModelsObservable;
    private readonly global::Obvilin.Service.Shared.ICurrentValue<global::LicenseStatus> licenseStatusData;
    private readonly global::System.IObservable<global::LicenseStatus> licenseStatusDataObservable;
    private readonly string osDetail;
    private readonly string versionDetail;
    private readonly string? ipv4Address;
    private readonly string? ipv6Address;
    /// <summary>
    /// Stored as WPF Visibility rather than bool, so the properties return values ready for
    /// binding.
    /// </summary>
    private readonly global::System.Windows.Visibility isRelayVisibility;
    private readonly global::System.Windows.Visibility isUdpVisibility;
    private readonly string connInfo;
    /// <summary>
    /// Nullable, so consumers must allow for a node with no license info.
    /// </summary>
    private readonly global::LicenseInfo? currentAccountAndLicenseGroup;
    /// <summary>
    /// Returned by LicenseGroupIDGroupKey; the type name marks it as nullable, so a node may have
    /// no license group.
    /// </summary>
    private readonly global::Obvilin.Console.Common.Connections.NullableLicenseGroupID licenseGroupIdGroupKey;
    private readonly string machineName;
    private readonly global::Obvilin.Console.Common.Connections.EndpointAccountGroup currentEndpointAccountGroup;
    /// <summary>
    /// Kept apart from nodeId; DebugIdentity prints both, which tells apart objects that share a
    /// NodeID when their instanceId values differ.
    /// </summary>
    private readonly global::System.Guid instanceId;

    public event global::System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public global::System.Guid NodeID
    {
        get
        {
            return this.nodeId;
        }
    }

    /// <summary>
    /// Constant true for every instance of this type.
    /// </summary>
    public bool IsOnlyKnown
    {
        get
        {
            return true;
        }
    }

    public string MajorDetail
    {
        get
        {
            return this.majorDetail;
        }
    }

    public global::LabeledValue<int> BlockDetail
    {
        get
        {
            return this.blockDetail;
        }
    }

    public global::Obvilin.Service.Shared.ICurrentValue<global::Obvilin.Console.Common.Connections.ILampStatus> LampStatus
    {
        get
        {
            return this.lampStatus;
        }
    }

    public global::System.IObservable<global::Obvilin.Console.Common.Connections.ILampStatus> LampStatusObservable
    {
        get
        {
            return this.lampStatusObservable;
        }
    }

    public global::Obvilin.Service.Shared.ICurrentValue<global::Obvilin.Console.Common.Connections.ILampStatus> EngineStartedLampStatus
    {
        get
        {
            return this.engineStartedLampStatus;
        }
    }

    public global::System.IObservable<global::Obvilin.Console.Common.Connections.ILampStatus> EngineStartedLampStatusObservable
    {
        get
        {
            return this.engineStartedLampStatusObservable;
        }
    }

    public global::Obvilin.Service.Shared.ICurrentValue<global::BadgeCollection> EngineStartedBadgeModels
    {
        get
        {
            return this.engineStartedBadgeModels;
        }
    }

    public global::System.IObservable<global::BadgeCollection> EngineStartedBadgeModelsObservable
    {
        get
        {
            return this.engineStartedBadgeModelsObservable;
        }
    }

    public global::Obvilin.Service.Shared.ICurrentValue<global::LicenseStatus> LicenseStatusData
    {
        get
        {
            return this.licenseStatusData;
        }
    }

    public global::System.IObservable<global::LicenseStatus> LicenseStatusDataObservable
    {
        get
        {
            return this.licenseStatusDataObservable;
        }
    }

    public string OSDetail
    {
        get
        {
            return this.osDetail;
        }
    }

    public string VersionDetail
    {
        get
        {
            return this.versionDetail;
        }
    }

    public string? IPv4Address
    {
        get
        {
            return this.ipv4Address;
        }
    }

    public string? IPv6Address
    {
        get
        {
            return this.ipv6Address;
        }
    }

    public global::System.Windows.Visibility IsRelayVisibility
    {
        get
        {
            return this.isRelayVisibility;
        }
    }

    public global::System.Windows.Visibility IsUdpVisibility
    {
        get
        {
            return this.isUdpVisibility;
        }
    }

    public string ConnInfo
    {
        get
        {
            return this.connInfo;
        }
    }

    public global::LicenseInfo? CurrentAccountAndLicenseGroup
    {
        get
        {
            return this.currentAccountAndLicenseGroup;
        }
    }

    public global::Obvilin.Console.Common.Connections.NullableLicenseGroupID LicenseGroupIDGroupKey
    {
        get
        {
            return this.licenseGroupIdGroupKey;
        }
    }

    /// <summary>
    /// Every instance returns the same looked-up string, so sorting by this key puts all these
    /// nodes together.
    /// </summary>
    public string EndpointTypeForSort
    {
        get
        {
            return global::StringTable.Lookup(-274389611);
        }
    }

    public string MachineName
    {
        get
        {
            return this.machineName;
        }
    }

    public global::Obvilin.Console.Common.Connections.EndpointAccountGroup CurrentEndpointAccountGroup
    {
        get
        {
            return this.currentEndpointAccountGroup;
        }
    }

    /// <summary>
    /// Built fresh on each read by interleaving looked-up text with instanceId and then NodeID, in
    /// that order.
    /// </summary>
    public string DebugIdentity
    {
        get
        {
            return $"{(global::StringTable.Lookup(-274418536))}{this.instanceId}{(global::StringTable.Lookup(-274418335))}{this.NodeID}{(global::StringTable.Lookup(-274370737))}";
        }
    }

    [global::RaisesChange]
    protected void RaisePropertyChanged(string propertyName)
    {
        // The handler is read once and invoked only when something has subscribed; the given name
        // is passed through unchanged.
        this.PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
