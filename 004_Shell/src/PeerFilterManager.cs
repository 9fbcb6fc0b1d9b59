using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Common;
using Obvilin.Service.Shared;
using DynamicData;
using DynamicData.Kernel;
using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.RelayCommunicationCommon;

public sealed partial class PeerFilterManager
{
    /// <summary>
    /// All collaborators are stored as given; access level is read through the delegate on every
    /// check, so changes take effect without rebuilding this manager.
    /// </summary>
    public PeerFilterManager( DetailsViewModel Owner, StatusRoot StatusRoot, SettingsConfigurationRoot SettingsConfigurationRoot, RequirementsConfigurationRoot RequirementsConfigurationRoot, EnvironmentBasicRoot EnvironmentBasicRoot, DetectorNameResolver DetectorNameResolver, ObservationRegistry ObservationRegistry, Func<AuthenticationTicketUserPermission> GetAccessLevel, IMessageSender MessageSender )
    {
        _Owner = Owner;
        _StatusRoot = StatusRoot;
        _SettingsConfigurationRoot = SettingsConfigurationRoot;
        _RequirementsConfigurationRoot = RequirementsConfigurationRoot;
        _EnvironmentBasicRoot = EnvironmentBasicRoot;
        _DetectorNameResolver = DetectorNameResolver;
        _ObservationRegistry = ObservationRegistry;
        _GetAccessLevel = GetAccessLevel;
        _MessageSender = MessageSender;

        _OBVILINServiceMaintenanceIsNeeded = false;
        // Starts empty; the change handlers only ever add entries or flags, never remove them.
        _IPStatus = ImmutableSortedDictionary.Create<IPAddress, PeerFilterManager.IpEntry>();
    }

    readonly DetailsViewModel _Owner;
    readonly StatusRoot _StatusRoot;
    readonly SettingsConfigurationRoot _SettingsConfigurationRoot;
    readonly RequirementsConfigurationRoot _RequirementsConfigurationRoot;
    readonly EnvironmentBasicRoot _EnvironmentBasicRoot;
    readonly DetectorNameResolver _DetectorNameResolver;
    readonly ObservationRegistry _ObservationRegistry;
    readonly Func<AuthenticationTicketUserPermission> _GetAccessLevel;
    readonly IMessageSender _MessageSender;

    bool _OBVILINServiceMaintenanceIsNeeded;
    ImmutableSortedDictionary<IPAddress, IpEntry> _IPStatus;

    public DetailsViewModel Owner
    { get { return _Owner; } }

    /// <summary>
    /// True only after a requirements update reports the maintenance capability at version 3 or
    /// higher.
    /// </summary>
    public bool IsCapabilitiesLoaded()
        => _OBVILINServiceMaintenanceIsNeeded;

    void SetIsCapabilitiesLoaded( bool Value )
    {
        _OBVILINServiceMaintenanceIsNeeded = Value;
    }

    public ImmutableSortedDictionary<IPAddress, IpEntry> GetIpEntries()
        => _IPStatus;

    void SetIpEntries( ImmutableSortedDictionary<IPAddress, IpEntry> Value )
    {
        _IPStatus = Value;
    }

    /// <summary>
    /// Only Admin and Superuser may write; ReadOnly and any other level are refused.
    /// </summary>
    public bool CanWrite()
    {
        var AccessLevel = _GetAccessLevel();
        return AccessLevel == AuthenticationTicketUserPermission.Admin || AccessLevel == AuthenticationTicketUserPermission.Superuser;
    }

    /// <summary>
    /// ReadOnly is readable but not writable; any other level gets neither.
    /// </summary>
    public bool CanRead()
    {
        var AccessLevel = _GetAccessLevel();
        return AccessLevel == AuthenticationTicketUserPermission.Admin || AccessLevel == AuthenticationTicketUserPermission.Superuser || AccessLevel == AuthenticationTicketUserPermission.ReadOnly;
    }

    /// <summary>
    /// Managed lists are excluded and the rest sorted by name; without write access the call
    /// reports failure with an empty list rather than throwing.
    /// </summary>
    public (bool Success, ImmutableList<Blocklist> Lists) GetBlocklists()
    {
        if ( CanWrite() == true )
        {
            var ReturnValue =
                _SettingsConfigurationRoot.Blocklists.ObservableCache.Items.Where( ( Blocklist ) => { return Blocklist.Managed != true; } ).OrderBy( ( Blocklist ) => { return Blocklist.Name; } ).ToImmutableList();

            return (true, ReturnValue);
        }
        else
            return (false, ImmutableList<Blocklist>.Empty);
    }


    public (bool Success, ImmutableList<Safelist> Lists) GetSafelists()
    {
        if ( CanWrite() == true )
        {
            var ReturnValue =
                _SettingsConfigurationRoot.Safelists.ObservableCache.Items.Where( ( Safelist ) => { return Safelist.Managed != true; } ).OrderBy( ( Safelist ) => { return Safelist.Name; } ).ToImmutableList();

            return (true, ReturnValue);
        }
        else
            return (false, ImmutableList<Safelist>.Empty);
    }

    /// <summary>
    /// Returns null when no entry exists or it has no timestamp; a missing description becomes an
    /// empty string.
    /// </summary>
    public (DateTime PardonTimestamp, string Description)? GetPardonInfo( IPRange Range )
    {
        var PardonInfo = _StatusRoot.IPInfo.PardonInfo.ObservableCache.Lookup( Range.ToString() ).ValueOrDefault();
        if ( PardonInfo != null && PardonInfo.PardonTimestamp != null )
            return (PardonInfo.PardonTimestamp.Value, PardonInfo.Description ?? String.Empty);
        else
            return null;
    }

    public IpBlockStatus? GetContinuousBlockInfo( IPRange Range )
    {
        var ContinuousBlock = _StatusRoot.ContinuousBlocks.ContinuousBlocks.ObservableCache.Lookup( Range.ToString() ).ValueOrDefault();
        if ( ContinuousBlock != null )
        {
            var TZID = GetTimeZoneId();
            return new IpBlockStatus( ContinuousBlock, TZID, _ObservationRegistry );
        }
        else
            return null;
    }

    /// <summary>
    /// Only single host addresses are matched; any wider range always yields null.
    /// </summary>
    public string? GetGlobalBlockCountryCode( IPRange Range )
    {
        if ( Range.IsSingle() == true )
        {
            // Candidates are compared by string, so the range text must match the stored address
            // format exactly.
            var Candidate = _StatusRoot.GlobalBlockListInfo.GlobalBlockListCandidates.ObservableCache.Items.FirstOrDefault( ( GlobalBlockListCandidate ) => { return GlobalBlockListCandidate.IPAddress == Range.ToString(); } );
            if ( Candidate != null )
                return Candidate.CountryCode;
        }

        return null;
    }

    /// <summary>
    /// All three parts are null when no observation exists for the range.
    /// </summary>
    public (DateTime? LatestSuccessTimestamp, DateTime? LatestFailTimestamp, string? CountryCode) GetLatestObservation( IPRange Range )
    {
        var LatestIPObservation = _StatusRoot.IPInfo.LatestIPObservations.ObservableCache.Lookup( Range.ToString() ).ValueOrDefault();
        if ( LatestIPObservation != null )
            return (LatestIPObservation.LatestSuccessTimestamp, LatestIPObservation.LatestFailTimestamp, LatestIPObservation.CountryCode);
        else
            return (null, null, null);
    }

    /// <summary>
    /// An unset zone id yields an empty string, not null.
    /// </summary>
    public string GetTimeZoneId()
        => _EnvironmentBasicRoot.TZID.Value ?? String.Empty;

    public void Send<TMessage>( TMessage Message ) where TMessage : BlipMessageToService
        => _MessageSender.Send( Message );

    void __OnCurrentRequirements( IReadOnlyCollection<RequiredCapability> Capabilities )
    {
        // Capability name must match exactly; a missing minimum version counts as 0 and so fails
        // the version-3 test.
        SetIsCapabilitiesLoaded( Capabilities.Any( ( RequiredCapability ) => { return RequiredCapability.Capability == "OBVILINServiceMaintenance" && RequiredCapability.MinimumVersion.GetValueOrDefault() >= 3; } ) );
    }

    /// <summary>
    /// Builds on the current snapshot and publishes a new immutable dictionary once, so readers
    /// never see a half-applied change set.
    /// </summary>
    void __OnLatestIPObservationForBlocklistEntry( IChangeSet<BlocklistEntry, Guid> ChangeSet )
    {
        var NewIPStatus = GetIpEntries().ToBuilder();
        foreach ( var Change in ChangeSet )
        {
            // Removed items can have no current value and are skipped; removals never clear a
            // flag.
            var BlocklistEntry = Change.Current;
            if ( BlocklistEntry != null )
            {
                var IP = IPRange.ParseOrNull( BlocklistEntry.IP );
                if ( IP != null )
                {
                    // Only host addresses are tracked; ranges wider than one address are ignored.
                    if ( IP.IsSingle() == true )
                    {
                        // IpEntry is mutable, so adding a flag here also changes the entry held by
                        // the previous snapshot.
                        if ( NewIPStatus.TryGetValue( IP.StartAddress(), out var StatusForIP ) == true )
                            StatusForIP.AddFlag( PeerFilterManager.AppliedForm.Blocklist );
                        else
                            NewIPStatus.Add( IP.StartAddress(), new PeerFilterManager.IpEntry( IP.StartAddress(), PeerFilterManager.AppliedForm.Blocklist ) );
                    }
                }
            }
        }

        SetIpEntries( NewIPStatus.ToImmutable() );
    }

    void __OnLatestIPObservationForSafelistEntry( IChangeSet<SafelistEntry, Guid> ChangeSet )
    {
        var NewIPStatus = GetIpEntries().ToBuilder();
        foreach ( var Change in ChangeSet )
        {
            var SafelistEntry = Change.Current;
            if ( SafelistEntry != null )
            {
                var IP = IPRange.ParseOrNull( SafelistEntry.IP );
                if ( IP != null )
                {
                    if ( IP.IsSingle() == true )
                    {
                        if ( NewIPStatus.TryGetValue( IP.StartAddress(), out var StatusForIP ) == true )
                            StatusForIP.AddFlag( PeerFilterManager.AppliedForm.Safelist );
                        else
                            NewIPStatus.Add( IP.StartAddress(), new PeerFilterManager.IpEntry( IP.StartAddress(), PeerFilterManager.AppliedForm.Safelist ) );
                    }
                }
            }
        }

        SetIpEntries( NewIPStatus.ToImmutable() );
    }

    /// <summary>
    /// Same merge as the blocklist handler, keyed by the continuous block's range string.
    /// </summary>
    void __OnLatestIPObservationForContinuousBlockInfo( IChangeSet<ContinuousBlockInfo, string> ChangeSet )
    {
        var NewIPStatus = GetIpEntries().ToBuilder();
        foreach ( var Change in ChangeSet )
        {
            var ContinuousBlockInfo = Change.Current;
            if ( ContinuousBlockInfo != null )
            {
                var IP = IPRange.ParseOrNull( ContinuousBlockInfo.Range );
                if ( IP != null )
                {
                    if ( IP.IsSingle() == true )
                    {
                        if ( NewIPStatus.TryGetValue( IP.StartAddress(), out var StatusForIP ) == true )
                            StatusForIP.AddFlag( PeerFilterManager.AppliedForm.CBL );
                        else
                            NewIPStatus.Add( IP.StartAddress(), new PeerFilterManager.IpEntry( IP.StartAddress(), PeerFilterManager.AppliedForm.CBL ) );
                    }
                }
            }
        }

        SetIpEntries( NewIPStatus.ToImmutable() );
    }

    /// <summary>
    /// Candidates carry a plain address, so no host-address check is needed before keying.
    /// </summary>
    void __OnLatestIPObservationForGlobalBlockListCandidate( IChangeSet<GlobalBlockListCandidate, Guid> ChangeSet )
    {
        var NewIPStatus = GetIpEntries().ToBuilder();
        foreach ( var Change in ChangeSet )
        {
            var GlobalBlockListCandidate = Change.Current;
            if ( GlobalBlockListCandidate != null )
            {
                var IP = IpAddressConverter.ParseAddress( GlobalBlockListCandidate.IPAddress );
                if ( IP != null )
                {
                    if ( NewIPStatus.TryGetValue( IP, out var StatusForIP ) == true )
                        StatusForIP.AddFlag( PeerFilterManager.AppliedForm.BlockListCandidate );
                    else
                        NewIPStatus.Add( IP, new PeerFilterManager.IpEntry( IP, PeerFilterManager.AppliedForm.BlockListCandidate ) );
                }
            }
        }

        SetIpEntries( NewIPStatus.ToImmutable() );
    }

    /// <summary>
    /// Flags accumulate with bitwise OR; an address already present gains a flag rather than
    /// getting a second entry.
    /// </summary>
    public sealed class IpEntry
    {
        public IpEntry( IPAddress Address, AppliedForm AppliedForm )
        {
            _Address = Address;
            _AppliedForm = AppliedForm;
        }

        readonly IPAddress _Address;
        AppliedForm _AppliedForm;

        public IPAddress GetAddress()
            => _Address;

        public AppliedForm GetFlags()
            => _AppliedForm;

        void SetFlags( AppliedForm AppliedForm )
        {
            _AppliedForm = AppliedForm;
        }

        /// <summary>
        /// Adding a flag already set leaves the value unchanged.
        /// </summary>
        public void AddFlag( AppliedForm AppliedForm )
        {
            SetFlags( GetFlags() | AppliedForm );
        }

        /// <summary>
        /// The argument is not used; every flag is cleared.
        /// </summary>
        public void ClearFlags( AppliedForm AppliedForm )
        {
            SetFlags( 0 );
        }
    }

    public sealed class IpListView
    {
        public IpListView( IIPList List, DetectorNameResolver DetectorNameResolver )
        {
            _List = List;
            _DetectorNameResolver = DetectorNameResolver;
        }

        readonly IIPList _List;
        readonly DetectorNameResolver _DetectorNameResolver;

        /// <summary>
        /// Managed lists get a resolved display name when one exists; otherwise the raw list name
        /// is shown.
        /// </summary>
        public string GetDisplayName()
        {
            if ( _List.Managed == true )
            {
                var ResolvedName = _DetectorNameResolver.GetValue( StringTable.Lookup( -274380560 ), _List.Name );
                if ( ResolvedName != null )
                    return ResolvedName;
            }

            return _List.Name;
        }
    }

    public interface IMessageSender
    {
        void Send<TMessage>( TMessage Message ) where TMessage : BlipMessageToService;
    }
}
