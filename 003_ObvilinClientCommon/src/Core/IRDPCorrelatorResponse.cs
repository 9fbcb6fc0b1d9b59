/*
 * Callbacks through which RDP correlation reports a login outcome for a timestamp and an address.
 * The outcomes come in three groups: those with no audit event, those with a single matched event,
 * and those with a list of candidate events.
 */
namespace Obvilin.ClientCommon.Core
{
    using Obvilin.Client;
    using System;
    using System.Collections.Generic;
    using System.Net;

    internal interface IRDPCorrelatorResponse
    {
        /// <summary>
        /// The no-event notes return nothing, because there is no event to hand back.
        /// </summary>
        void NoteRejectedPossibleFailed(DateTime timestamp, IPAddress address);
        void NoteKnownFailedLoginWithoutEvent(DateTime timestamp, IPAddress address);
        void NotePossibleSuccessfulLoginWithoutEvent(DateTime timestamp, IPAddress address);

        /// <summary>
        /// Each single-event note receives the matched AuditEvent2008 and returns an AuditEvent2008
        /// to the caller.
        /// </summary>
        AuditEvent2008 NoteConfirmedPossibleFailedLoginWithEvent(DateTime timestamp, IPAddress address, AuditEvent2008 event2008);
        AuditEvent2008 NoteKnownFailedLoginWithEvent(DateTime timestamp, IPAddress address, AuditEvent2008 event2008);
        AuditEvent2008 NoteKnownSuccessfulLoginWithEvent(DateTime timestamp, IPAddress address, AuditEvent2008 event2008);

        /// <summary>
        /// Each too-many-events note receives the candidate list and returns a single
        /// AuditEvent2008, so the implementation decides which event the caller gets back.
        /// </summary>
        AuditEvent2008 NoteConfirmedPossibleFailedLoginWithTooManyEvents(DateTime timestamp, IPAddress address, IList<AuditEvent2008> eventCandidates);
        AuditEvent2008 NoteKnownFailedLoginWithTooManyEvents(DateTime timestamp, IPAddress address, IList<AuditEvent2008> eventCandidates);
        AuditEvent2008 NoteKnownSuccessfulLoginWithTooManyEvents(DateTime timestamp, IPAddress address, IList<AuditEvent2008> eventCandidates);
    }
}
