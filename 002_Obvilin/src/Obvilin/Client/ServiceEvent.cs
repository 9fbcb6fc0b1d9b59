/*
 * Base for service events: each subclass supplies an identifier and a type string that tells event
 * kinds apart.
 */
using System;

namespace Obvilin.Client
{
	[Serializable]
	abstract public class ServiceEvent
	{
		#region abstract properties members

		public abstract string EventID { get; }

		public abstract string ServiceEventType { get; }

		#endregion  // abstract properties members
	}
}
