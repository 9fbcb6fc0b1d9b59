/*
 * Stands in for the stored authentication token source until the real one is supplied, then
 * forwards to it. Before SetActualSource is called, each account gets a placeholder current value
 * that starts empty, and invalidated ticket IDs are collected. SetActualSource points every
 * placeholder at the real source's value for that account and replays the collected invalidations.
 * After that, new requests and invalidations go straight to the real source. All state is read and
 * changed under one lock, and the calls into the real source are made while holding it.
 */
using NodaTime;
using Sodium;
using Obvilin.Console.Common;
using Obvilin.Password;
using Obvilin.RelayCommunicationCommon;
using Obvilin.RelayNode.NodeClientCommon;
using Obvilin.Service.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Net.WebSockets;
using Microsoft.AspNetCore.SignalR.Client;
using Obvilin.Backend.Client;
using System.Security.Cryptography.X509Certificates;
using Obvilin.BlipData.Common;
using DynamicData;
using Obvilin.BlipData.ObvilinService.Client;
using LogRouting;
using System.Security.Cryptography;
using Obvilin.Service.Shared.Protocol;
using System.Net.Http;

namespace Obvilin.Console.Common.Connections
{
    internal class PlaceholderStoredAuthenticationTokenPerAccountIDSource : IStoredAuthenticationTokenPerAccountIDSource
    {
        readonly object _lock = new object();
        /// <summary>
        /// Null until SetActualSource is called; this decides whether calls are forwarded or
        /// buffered.
        /// </summary>
        private IStoredAuthenticationTokenPerAccountIDSource _source;
        readonly Dictionary<Guid, SerialCurrentValue<(AuthenticationTicketInformation, IBlipClientAuthenticationIdentity)?>> _authenticationTicketCurrentValuesPerAccountID = new Dictionary<Guid, SerialCurrentValue<(AuthenticationTicketInformation, IBlipClientAuthenticationIdentity)?>>();
        /// <summary>
        /// Kept as an immutable set, so a ticket noted twice before the real source exists is
        /// replayed only once.
        /// </summary>
        ImmutableHashSet<Guid> _invalidatedTicketIDs = ImmutableHashSet<Guid>.Empty;

        public PlaceholderStoredAuthenticationTokenPerAccountIDSource()
        {
        }

        public void SetActualSource(IStoredAuthenticationTokenPerAccountIDSource source)
        {
            lock (_lock)
            {
                // Assigned before the replay loops, so any later call already forwards. The
                // placeholder entries and collected IDs are never cleared, so a second
                // SetActualSource redirects the same placeholders again and replays the
                // invalidations again.
                _source = source;
                foreach (var (accountID, values) in _authenticationTicketCurrentValuesPerAccountID)
                {
                    // One value is kept per account and shared by every caller for that account,
                    // so each value handed out is redirected.
                    values.Succeed(source.GetAuthTicketForAccount(accountID));
                }
                foreach (var ticketID in _invalidatedTicketIDs)
                {
                    _source.NoteInvalidatedTicket(ticketID);
                }
            }
        }

        public ICurrentValue<(AuthenticationTicketInformation, IBlipClientAuthenticationIdentity)?> GetAuthTicketForAccount(Guid accountID)
        {
            ICurrentValue<(AuthenticationTicketInformation, IBlipClientAuthenticationIdentity)?> currentValue;
            lock (_lock)
            {
                var actualSource = _source;
                if (actualSource != null)
                {
                    currentValue = actualSource.GetAuthTicketForAccount(accountID);
                }
                else
                {
                    // Starts empty (default) until SetActualSource redirects it; a repeat call for
                    // the same account reuses the stored entry.
                    if (!_authenticationTicketCurrentValuesPerAccountID.TryGetValue(accountID, out var serialCurrentValue))
                    {
                        serialCurrentValue = new SerialCurrentValue<(AuthenticationTicketInformation, IBlipClientAuthenticationIdentity)?>(default, null);
                        _authenticationTicketCurrentValuesPerAccountID[accountID] = serialCurrentValue;
                    }
                    currentValue = serialCurrentValue;
                }
            }

            return currentValue;
        }

        /// <summary>
        /// While no source is set, the ID is only stored and later replayed by SetActualSource;
        /// once a source exists, the call passes straight through.
        /// </summary>
        public void NoteInvalidatedTicket(Guid ticketID)
        {
            lock (_lock)
            {
                var actualSource = _source;
                if (actualSource != null)
                {
                    actualSource.NoteInvalidatedTicket(ticketID);
                }
                else
                {
                    _invalidatedTicketIDs = _invalidatedTicketIDs.Add(ticketID);
                }
            }
        }
    }
}
