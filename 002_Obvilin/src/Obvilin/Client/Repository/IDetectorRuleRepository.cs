/*
 * Generic store contract for one detector type's rules, keyed by Guid, covering priority ordering,
 * creation, editing, swapping and removal.
 */
using System;

namespace Obvilin.Client.Repository
{
	interface IDetectorRuleRepository<TRule, TObservation>
	{
		string DetectorType { get; }

		bool HasAnyActiveRules { get; }

		Tuple<Guid, TRule>[] GetAllRules();

		bool SupportsEditing { get; }
		bool HasRuleWithName(string nameInput);

		int GetCurrentMaxPriority();

		Guid CreateRule(TRule update);

		void EditRule(Guid id, TRule rule);

		void OrderingSwapPlaces(Guid fromID, Guid toID);

		void RemoveRule(Guid id);
	}
}
