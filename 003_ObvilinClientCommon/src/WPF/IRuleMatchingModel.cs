namespace Obvilin.ClientCommon.WPF
{
	using System;
	using System.Net.NetworkInformation;

	/// <summary>
	/// Read-only rule settings used for matching: an enabled flag, a priority and a name, plus the
	/// period, trigger count and block duration thresholds.
	/// </summary>
	public interface IRuleMatchingModel
	{
		#region Properties

		bool Enabled { get; }

		int Priority { get; }

		string Name { get; }

		TimeSpan BlockDuration { get; }
		TimeSpan Period { get; }

		int TriggerCount { get; }

		#endregion
	}
}
