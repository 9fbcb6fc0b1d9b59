/*
 * Read-only view of a detector rule: the observation type it applies to, how it is identified and
 * ordered, its thresholds, and its criteria bag.
 */
namespace Obvilin.ClientCommon.Core
{
	using System;

	using Obvilin.Client;

	internal interface IXDetectorRule
	{
		string ObservationType { get; }

		string Name { get; }
		int Priority { get; }
		bool IsEnabled { get; }

		/// <summary>
		/// TriggerWindow, OccurrencesCount and LockoutDuration together hold the rule's counting
		/// window, its count and the length of the resulting lockout.
		/// </summary>
		TimeSpan TriggerWindow { get; }
		int OccurrencesCount { get; }
		TimeSpan LockoutDuration { get; }

		IDetectorExtraDataBag Criteria { get; }
	}
}
