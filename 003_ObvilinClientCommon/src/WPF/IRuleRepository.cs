namespace Obvilin.ClientCommon.WPF
{
	using System;

	using Obvilin.Client;

	/// <summary>
	/// Stores rules for one detector type; editing methods apply only when SupportsEditing is true.
	/// </summary>
	public interface IRuleRepository
	{
        /// <summary>
        /// Returns the detector type of this repository toretrieve and parse rules.
        /// </summary>
		string DetectorType { get; }

        /// <summary>
        /// Returns true if any active rules exist in this repository.
        /// </summary>
        bool HasAnyActiveRules { get; }

		/// <summary>
		/// Each rule comes with its ID, which editing methods need.
		/// </summary>
		Tuple<Guid, IDetectorRule>[] GetAllRules();

        /// <summary>
        /// Returns true if editing (CRUD) capabilities are supported; returns false otherwise.
        /// </summary>
        bool SupportsEditing { get; }

        #region Editing capable Server

        /// <summary>
        /// Returns true if a published rule with the specified name input already exists;
        /// otherwise returns false.
        /// </summary>
        /// <param name="nameInput"></param>
        /// <returns></returns>
        bool HasRuleWithName(string nameInput);

        /// <summary>
        /// Retrieves the max priority of the current published rules.
        /// </summary>
        /// <returns>The max priority of the current published rules.</returns>
        int GetCurrentMaxPriority();

        /// <summary>
        /// Returns the ID of the new rule, for later edits or removal.
        /// </summary>
        Guid CreateRule(IDetectorRule update);

        void EditRule(Guid id, IDetectorRule rule);

        /// <summary>
        /// Swaps the places of two rules in the ordering.
        /// </summary>
        void OrderingSwapPlaces(Guid fromID, Guid toID);

		void RemoveRule(Guid id);

		#endregion
	}
}
