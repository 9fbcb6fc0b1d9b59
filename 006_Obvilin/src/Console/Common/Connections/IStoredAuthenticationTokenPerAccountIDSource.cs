/*
 * Gives, for each account ID, a current value holding the stored ticket and identity, which may be
 * null. It also records invalidated ticket IDs.
 */
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using System;
using System.Reactive.Linq;

namespace Obvilin.Console.Common.Connections
{
	internal interface IStoredAuthenticationTokenPerAccountIDSource
	{
		ICurrentValue<(AuthenticationTicketInformation ticketInformation, IBlipClientAuthenticationIdentity identity)?> GetAuthTicketForAccount(Guid accountID);
		void NoteInvalidatedTicket(Guid ticketID);
	}
}
