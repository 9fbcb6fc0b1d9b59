/*
 * Models one discovered service endpoint as a set of observable current values that consumers
 * subscribe to through the public ICurrentValue properties. Other code writes the internal serial
 * values, such as the latest hello, the permission and the data model. The constructor builds
 * derived values from them using ToCurrentValue and CombineLatest. Most derived values are
 * projections of the Root data model, so they refresh whenever that model is replaced.
 * ParsedTZInfo turns a zone-id and offset-seconds string pair into a NodaTime zone and offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using NodaTime;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;

#nullable enable

namespace Obvilin.Console.Common.Connections
{
    /// <summary>
    /// Holds a time zone and UTC offset parsed from strings. Both stay null when the input tuple is
    /// null or the offset text is not an integer.
    /// </summary>
    public class ParsedTZInfo
    {
        public ParsedTZInfo((string Zone, string Offset)? info)
        {
            this._info = info;
            var t = _info;
            // The offset is taken as whole seconds, so "3600" becomes +01:00. Zone can still be
            // null with a valid offset when the id is not known to TZDB.
            if (t != null && Int32.TryParse(t.Value.Offset, out var offsetSeconds))
            {
                Zone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(t.Value.Zone);
                _offset = NodaTime.Offset.FromSeconds(offsetSeconds);
            }
            else
            {
                Zone = null;
                _offset = null;
            }
        }
        (string Zone, string Offset)? _info;
        public DateTimeZone? Zone { get; }
        readonly Offset? _offset;

        public Offset? Offset => _offset;

        /// <summary>
        /// Returns null when tzid is not in TZDB. Otherwise it pairs the zone id with the offset in
        /// effect right now, written with the invariant culture so the constructor's integer parse
        /// reads it back. The offset is fixed at call time and does not follow later
        /// daylight-saving changes.
        /// </summary>
        public static ParsedTZInfo? FromTzid(string tzid)
        {
            if (DateTimeZoneProviders.Tzdb.GetZoneOrNull(tzid) is { Id: var id } DateTimeZoneObj)
                return new ParsedTZInfo((id, DateTimeZoneObj.GetUtcOffset(Instant.FromDateTimeUtc(DateTime.UtcNow)).Seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            else
                return null;
        }

    }
    /// <summary>
    /// Holds all observable state for one discovered endpoint. Identity fields come from the
    /// endpoint's signed discovery data, and live state is fed in by other code through the
    /// internal serial values.
    /// </summary>
    public class AvailableObvilinService
    {
        private readonly IDiscoveredEndpoint _discoveredEndpoint;
        /// <summary>
        /// Internal serial values are the writable side. The matching public properties hand out
        /// only their CurrentValue views.
        /// </summary>
        internal SerialCurrentValue<string?> _endpointText = new SerialCurrentValue<string?>();
        internal SerialCurrentValue<bool> _isConnected = new SerialCurrentValue<bool>(false);
        internal SerialCurrentValue<bool> _isReadOnly = new SerialCurrentValue<bool>(false);
        internal SerialCurrentValue<bool> _isBarred = new SerialCurrentValue<bool>(false);
        internal ICurrentValue<bool> _isReadyForConfig;
        internal ICurrentValue<bool> _isConfigured;
        internal ICurrentValue<ServiceConfigurationPhase> _serviceConfigurationPhase;
        internal SerialCurrentValue<AuthenticationTicketUserPermission?> _effectiveUserPermission = new SerialCurrentValue<AuthenticationTicketUserPermission?>(null);
        /// <summary>
        /// Public and mutable, unlike the other backing fields, so outside code can set the active
        /// configuration connection directly.
        /// </summary>
        public readonly MutableCurrentValue<IServiceConfigurationConnection?> _currentServiceConfigurationEndpoint = new MutableCurrentValue<IServiceConfigurationConnection?>(null);
        internal SerialCurrentValue<ILampStatus> _readableConnectionStatus = new SerialCurrentValue<ILampStatus>(default(WrappedLampStatus));
        internal SerialCurrentValue<ReconstructedUpgradeStatus?> _latestReconstructedUpgradeStatus = new SerialCurrentValue<ReconstructedUpgradeStatus?>(null);
        internal SerialCurrentValue<string?> _latestState = new SerialCurrentValue<string?>(null);
        internal SerialCurrentValue<IBlipClientAuthenticationIdentity?> _authenticatedIdentity = new SerialCurrentValue<IBlipClientAuthenticationIdentity?>(null);
        internal SerialCurrentValue<BlipHelloFromService?> _latestBlipHello = new SerialCurrentValue<BlipHelloFromService?>(null);
        internal SerialCurrentValue<BlipTransportTypeMessageFromService?> _latestTransportType = new SerialCurrentValue<BlipTransportTypeMessageFromService?>(null);
        internal SerialCurrentValue<(IReadOnlyList<BlipMetric>, DateTime)?> _latestKnownMetrics = new SerialCurrentValue<(IReadOnlyList<BlipMetric>, DateTime)?>(null);
        internal SerialCurrentValue<ImmutableList<string>> _logLines = new SerialCurrentValue<ImmutableList<string>>(ImmutableList<string>.Empty);
        internal ICurrentValue<string?> _machineName;
        internal ICurrentValue<string?> _machineNameRetainingValid;
        internal MutableCurrentValue<Root?> _dataModel;
        internal SerialCurrentValue<X509Certificate2?> _latestSeenAndValidatedCertificate = new SerialCurrentValue<X509Certificate2?>(null);
        private readonly ICurrentValue<DateTime?> _allowRunningUntil;
        private readonly ICurrentValue<ParsedTZInfo> _timeZoneAndOffset;
        private readonly ICurrentValue<LicenseStatus?> _licenseStatus;
        private readonly ICurrentValue<(string Name, bool Effective)> _effectiveAccountWideName;
        private readonly ICurrentValue<bool?> _engineStarted;

        /// <summary>
        /// For relay tunnels, only the text before the first dash of the tunnel id is shown. A GUID
        /// such as 1b2c3d4e-... yields "Relay tunnel 1b2c3d4e", and a missing id yields "Relay
        /// tunnel ?". Every other endpoint type reads "Direct".
        /// </summary>
        public string ConnectionType
            => _discoveredEndpoint.EndpointType switch {
                DiscoveredEndpointType.RelayTunnel => $"Relay tunnel {(_discoveredEndpoint.TunnelID?.ToString() ?? "?").Split('-')[0]}",
                _ => "Direct"
            };

        public Guid NodeID => _discoveredEndpoint.NodeID;

        /// <summary>
        /// The null-forgiving operator assumes the signed discovery data always carries a machine
        /// name.
        /// </summary>
        public string DiscoveredEndpointMachineName => _discoveredEndpoint.SignedData.MachineName!;

        public ICurrentValue<string?> EndpointText => _endpointText.CurrentValue;

        public ICurrentValue<bool> IsConnected => _isConnected.CurrentValue;

        public ICurrentValue<bool> IsReadyForConfig => _isReadyForConfig;

        public ICurrentValue<bool> IsConfigured => _isConfigured;

        public ICurrentValue<bool> IsReadOnly => _isReadOnly.CurrentValue;

        public ICurrentValue<bool> IsBarred => _isBarred.CurrentValue;

        public ICurrentValue<AuthenticationTicketUserPermission?> EffectiveUserPermission => _effectiveUserPermission.CurrentValue;

        public ICurrentValue<ServiceConfigurationPhase> CurrentServiceConfigurationPhase => _serviceConfigurationPhase;

        public ICurrentValue<ILampStatus> ReadableConnectionStatus => _readableConnectionStatus.CurrentValue;

        public ICurrentValue<ReconstructedUpgradeStatus?> LatestReconstructedUpgradeStatus => _latestReconstructedUpgradeStatus.CurrentValue;

        public ICurrentValue<string?> LatestState => _latestState.CurrentValue;

        public ICurrentValue<IBlipClientAuthenticationIdentity?> AuthenticatedIdentity => _authenticatedIdentity.CurrentValue;

        public ICurrentValue<BlipHelloFromService?> LatestBlipHello => _latestBlipHello.CurrentValue;

        public ICurrentValue<BlipTransportTypeMessageFromService?> LatestTransportType => _latestTransportType.CurrentValue;

        public ICurrentValue<(IReadOnlyList<BlipMetric>, DateTime)?> LatestKnownMetrics => _latestKnownMetrics.CurrentValue;

        public ICurrentValue<ImmutableList<string>> LogLines => _logLines.CurrentValue;
        public ICurrentValue<string?> MachineName => _machineName;
        public ICurrentValue<string?> MachineNameRetainingValid => _machineNameRetainingValid;
        public ICurrentValue<Root?> DataModel => _dataModel.CurrentValue;
        public ICurrentValue<X509Certificate2?> LatestSeenAndValidatedCertificate => _latestSeenAndValidatedCertificate.CurrentValue;

        public AvailableObvilinService(IDiscoveredEndpoint discoveredEndpoint, Root? root)
        {
            _discoveredEndpoint = discoveredEndpoint;

            _dataModel = new MutableCurrentValue<Root?>(root);

            // These ids are fixed at construction from the signed discovery data and, unlike the
            // rest of the state, are not observable.
            LinkedAccountID = discoveredEndpoint.SignedData.LinkedAccountID;
            LinkedLicenseGroupID = discoveredEndpoint.SignedData.LinkedLicenseGroupID;

            // Read-only means any permission other than Admin, including null before a permission
            // is known. Barred needs an explicit None. So a null permission counts as read-only
            // but not barred.
            _isReadOnly.Succeed(_effectiveUserPermission.ToCurrentValue(p => p != AuthenticationTicketUserPermission.Admin));
            _isBarred.Succeed(_effectiveUserPermission.ToCurrentValue(p => p == AuthenticationTicketUserPermission.None));

            // Keeps the last real machine name seen. It is updated as a side effect inside the
            // MachineName projection below. When a later hello lacks a name, this keeps the old
            // one, while MachineName falls back to the placeholder.
            var machineNameRetainingValid = new MutableCurrentValue<string?>("<unknown machine name>");
            _machineNameRetainingValid = machineNameRetainingValid;

            _machineName = _latestBlipHello.ToCurrentValue(hello =>
            {
                if (hello?.AnnouncementSignedDataModel?.MachineName is { } mn)
                {
                    machineNameRetainingValid.Update(mn);
                    return mn;
                }
                return "<unknown machine name>";
            });

            // The setup phase string decides both flags. "HasNodeIdentity" makes the service ready
            // for config, and "HasAccount" marks it configured. Any other value, including null,
            // leaves both false.
            var setupPhase = _dataModel.ToSerialCurrentValue(r => r.Basic.Operations.SetupPhase!);
            _isReadyForConfig = setupPhase.ToCurrentValue(m => m == "HasNodeIdentity");
            _isConfigured = setupPhase.ToCurrentValue(m => m == "HasAccount");

            _engineStarted = _dataModel.ToSerialCurrentValue(m => m.Basic.Operations.EngineStarted);
            _licenseStatus = _dataModel.ToSerialCurrentValue(m => m.Basic.License.LicenseStatus!);

            // Precedence is Configured, then ReadyForSetup, then BlankSlate. BlankSlate needs a
            // received hello while the data model reports neither phase. Before any combination is
            // produced, the phase is Unknown.
            _serviceConfigurationPhase = _isReadyForConfig.CombineLatest(_isConfigured, _latestBlipHello, (isReadyForConfig, isConfigured, latestBlipHello) =>
                isConfigured ? ServiceConfigurationPhase.Configured :
                isReadyForConfig ? ServiceConfigurationPhase.ReadyForSetup :
                latestBlipHello != null ? ServiceConfigurationPhase.BlankSlate : ServiceConfigurationPhase.Unknown).ToCurrentValue(ServiceConfigurationPhase.Unknown);

            var utcOffsetString = _dataModel.ToSerialCurrentValue(m => m.Basic.Environment.CurrentUTCOffset);
            var tzIDString = _dataModel.ToSerialCurrentValue(m => m.Basic.Environment.TZID);
            // Both the offset and the TZID strings must be present. If either is missing, or the
            // offset does not parse, the result is an empty ParsedTZInfo with null zone and offset
            // rather than null itself.
            _timeZoneAndOffset = utcOffsetString.CombineLatest(tzIDString, (utc, tz) =>
            {
                if (utc != null && tz != null)
                {
                    return new ParsedTZInfo((tz, utc));
                }
                else
                {
                    return new ParsedTZInfo(null);
                }
            }).ToCurrentValue(new ParsedTZInfo(null));

            _allowRunningUntil = _dataModel.ToSerialCurrentValue(m => m.Basic.License.AllowRunningUntil);

            // The effective name wins and is flagged true. Without it, the desired name, or "?"
            // when that is also null, is returned flagged false. Before the first combination the
            // value is ("?", true).
            _effectiveAccountWideName = _dataModel.ToSerialCurrentValue(r => r.Basic.Operations.DesiredAccountWideName).CombineLatest(_dataModel.ToSerialCurrentValue(r => r.Basic.NodeEnvironment.EffectiveAccountWideName), (desired, effective) =>
            {
                string name;
                if (effective != null)
                    name = effective;
                else
                    return ((desired ?? "?", false));

                return (name: name, effective: true);
            }).ToCurrentValue((name: "?", effective: true));
        }

        internal Guid? LinkedAccountID { get; }
        internal Guid? LinkedLicenseGroupID { get; }
        public ICurrentValue<LicenseStatus?> LicenseStatus => _licenseStatus;


        public ICurrentValue<IServiceConfigurationConnection?> CurrentServiceConfigurationEndpoint => _currentServiceConfigurationEndpoint.CurrentValue;

        public ICurrentValue<DateTime?> AllowRunningUntil => _allowRunningUntil;
        public ICurrentValue<ParsedTZInfo> TimeZoneAndOffset => _timeZoneAndOffset;

        public ICurrentValue<(string Name, bool Effective)> EffectiveAccountWideName => _effectiveAccountWideName;
        /// <summary>
        /// This is not set by the constructor and stays null until outside code assigns it, so
        /// reading it before then yields null despite the non-nullable type.
        /// </summary>
        internal ICurrentValue<EndpointAccountGroup?> EndpointAccountGroups { get; set; } = null!;
        public ICurrentValue<bool?> EngineStarted => _engineStarted;
    }
}
