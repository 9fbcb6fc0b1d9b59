/*
 * Describes the service the detector logic runs against: rule lookup, ban expiry resolution,
 * observation counting and retrieval, state reload, logging, and adding, scheduling, removing or
 * pardoning bans.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using Obvilin.Client;
using Obvilin.Client.Core.ObservationStore;

public interface IDetectorService
{
	Tuple<Guid, IDetectorRule>[] GetDetectorRules();
	DateTime ResolveBlockExpiryTime(IPAddress address);
	CancellationToken GetCancellationToken();
	/// <summary>
	/// Results come through the callback rather than a return value, as a map from each given
	/// observation to its count.
	/// </summary>
	void CountObservations(IDetectorObservation[] observations, Action<IReadOnlyDictionary<IDetectorObservation, int>> callback);
	IDetectorObservation[] GetObservationsByIds(ObservationFilter filter, int[] ruleIndices);
	IEnumerable<IDetectorObservationAndID> GetStoredObservations();
	void ReloadState();
	void TraceMessage(string message);
	void LogError(Exception exception, string message);
	void RecordEvent(string category, string message);
	void AddBan(BanInstruction instruction);
	void RecordObservation(IDetectorObservation observation);
	/// <summary>
	/// Each tuple pairs a ban instruction with the DateTime it is scheduled for.
	/// </summary>
	void ScheduleBans(Tuple<BanInstruction, DateTime>[] instructions);
	void RemoveBan(BanInstruction instruction);
	void ApplyPardon(Obvilin.ClientCommon.WPF.BanPardon pardon);
}
