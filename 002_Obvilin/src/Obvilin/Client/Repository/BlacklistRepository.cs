/*
 * Interfaces for blacklist storage, split into reading, list editing, clearing and candidate
 * export. IInternalBlacklistRepository combines the first three.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlServerCe;
using System.Data.SQLite;
using Obvilin.Client.LocalDatabase;
using Obvilin.ClientCommon;

namespace Obvilin.Client.Repository
{
    // Common interface so the underlaying repository to Export can be changed.
    internal interface ISelectableBlacklistRepository
    {
        /// <summary>
        /// RepositoryBlacklistBlockProvider reads each entry's IPRange and Description from this to
        /// build its blocks.
        /// </summary>
        ListEntryInfo[] GetBlacklistRangesAndAddresses();
        string[] GetBlacklistedIPAddresses();
        long GetBlacklistCount();

    }

    internal interface IListManagementBlacklistRepository
    {
        void Add(string value, string description, bool sendToAnalysis = true);
        void Remove(string value);
        bool Contains(string value);

        ListModifier Modifier { get; }

        IErrorReporter ErrorReporter { get; }
    }
    
    internal interface IBlacklistRepository : ISelectableBlacklistRepository, IListManagementBlacklistRepository
    {
    }

    internal interface IClearableBlacklist
    {
        void Clear(string reason);
        string Owner { get; }
        string SubOwner { get; }
        string Name { get; }
    }

    /// <summary>
    /// This is the type returned by RepositoryBlacklistBlockProvider subclasses, giving reading,
    /// editing and clearing through one reference.
    /// </summary>
    internal interface IInternalBlacklistRepository : IBlacklistRepository, IClearableBlacklist
    {
    }

    // Exportable version of an ICandidateListRepository
    internal interface ICanExportCandidateBlacklistRepository
    {
        string SourceOwner { get; }
        string SourceSubOwner { get; }
        string SourceName { get; }
        IEnumerable<CandidateRuleAndRange> GetRuleRangeSets();
    }
}
