using System;
using System.ComponentModel;
using System.Windows;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;

/// <summary>
/// One row of the endpoint list: a node the console is connected to (NodeConnectionViewModel) or
/// one it only knows from its accounts (NodeInfoViewModel), shown alike.
/// </summary>
public interface Endpoint : INotifyPropertyChanged
{
    Guid NodeID { get; }
    bool IsOnlyKnown { get; }
    string MajorDetail { get; }
    LabeledValue<int> BlockDetail { get; }
    ICurrentValue<ILampStatus> LampStatus { get; }
    ICurrentValue<ILampStatus> EngineStartedLampStatus { get; }
    ICurrentValue<BadgeCollection> EngineStartedBadgeModels { get; }
    ICurrentValue<LicenseStatus> LicenseStatusData { get; }
    string OSDetail { get; }
    string VersionDetail { get; }
    string? IPv4Address { get; }
    string? IPv6Address { get; }
    Visibility IsRelayVisibility { get; }
    Visibility IsUdpVisibility { get; }
    string ConnInfo { get; }
    LicenseInfo? CurrentAccountAndLicenseGroup { get; }
    NullableLicenseGroupID LicenseGroupIDGroupKey { get; }
    string? EndpointTypeForSort { get; }
    string MachineName { get; }
    EndpointAccountGroup CurrentEndpointAccountGroup { get; }
    string DebugIdentity { get; }
}

