/*
 * Describes a client-side root data group for basic application information: three string
 * configuration values and a keyed collection of initialization errors. The group reports its
 * names, field names and content types through explicit IBlipDataGroup members. It has no
 * subgroups and is flagged as non-persisted. Traversal goes through
 * ApplicationBasicRootVisitorDispatcher, a single shared instance that finds no subgroup by name
 * and enumerates none.
 */
using System;
using System.Net.Http;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;

namespace Obvilin.BlipData.ObvilinService.Client
{
	// ApplicationBasicRoot
    public class ApplicationBasicRoot : IBlipDataGroup, IBlipRootGroup
	{
		//
		// Properties
		//

		public ConfigurationValue<string> Version { get; }

		public ConfigurationValue<string> Architecture { get; }

		public ConfigurationValue<string> ApplicationID { get; }


		//
		// Client Getter Methods
		//

		public BlipClientKeyedCollection<InitializationError, string> InitializationErrors { get; }

		/// <summary>
		/// Every instance hands out the same static dispatcher object rather than creating its own.
		/// </summary>
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => ApplicationBasicRootVisitorDispatcher.VisitorDispatcher;

		IEnumerable<string> IBlipDataGroup.EnumerateNames()
		{
			// Names come from StringTable lookups by numeric ID. EnumerateFieldNames yields the
			// same four IDs in the same order, so the two lists stay identical only if both are
			// edited together.
			yield return StringTable.GetPropertyName(-1584582524);
			yield return StringTable.GetPropertyName(-1584583634);
			yield return StringTable.GetPropertyName(-1584583621);
			yield return StringTable.GetPropertyName(-1584583673);
		}

		IEnumerable<string> IBlipDataGroup.EnumerateFieldNames()
		{
			yield return StringTable.GetPropertyName(-1584582524);
			yield return StringTable.GetPropertyName(-1584583634);
			yield return StringTable.GetPropertyName(-1584583621);
			yield return StringTable.GetPropertyName(-1584583673);
		}

		IEnumerable<IBlipDataGroup> IBlipDataGroup.EnumerateSubGroups()
		{
			return Array.Empty<IBlipDataGroup>();
		}

		IEnumerable<Type> IBlipDataGroup.EnumerateContentTypes()
		{
			// InitializationError is the only content type, matching the element type of
			// InitializationErrors.
			yield return typeof(InitializationError);
		}

		IBlipDataGroup IBlipDataGroup.CreateBlank()
		{
			// Built with the parameterless constructor, so the blank group carries no values set
			// here.
			return new ApplicationBasicRoot();
		}

		bool IBlipDataGroup.IsNonPersisted => true;
	}



	// ApplicationBasicRootVisitorDispatcher
    [SuppressMessage(
        "Style",
        "IDE1006:Naming rule violation",
        Justification = "IBlipDataGroupVisitorDispatcher does not include type",
        Scope = "type",
        Target = "~T:Obvilin.BlipData.ObvilinService.Client.ApplicationBasicRootVisitorDispatcher")]
	internal class ApplicationBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
        /// <summary>
        /// Created once for the type and shared by every ApplicationBasicRoot through its
        /// VisitorDispatcher property.
        /// </summary>
        public static ApplicationBasicRootVisitorDispatcher VisitorDispatcher { get; } = new ApplicationBasicRootVisitorDispatcher();

        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // Null signals no match for any group name, since the root has no subgroups.
            return null;
        }

        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            if (currentGroup is ApplicationBasicRoot applicationBasicRoot)
            {
            }

            // The sequence is always empty, whatever group is passed, which matches the empty
            // EnumerateSubGroups on the group itself.
            yield break;
        }
	}
}
