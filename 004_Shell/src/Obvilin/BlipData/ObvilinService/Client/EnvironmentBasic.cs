/*
 * Defines a root data group that holds seven optional text values describing the host operating
 * system and time zone, plus the dispatcher that presents them to property visitors. The group
 * reports its property keys and names. The dispatcher builds a read/write lens for each property,
 * either for all of them or for one picked by name. Neither type has subgroups, so traversal stops
 * at this root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using MessagePack;
using Obvilin.Service.Shared.BlipData;
using static Obvilin.Service.Shared.BlipData.LensPropHelper;

#nullable enable


namespace Obvilin.BlipData.ObvilinService.Client
{
	/// <summary>
	/// A flat root group whose values are all nullable strings. The keys and names it reports come
	/// from StringTable.Lookup with the same seven keys the dispatcher uses.
	/// </summary>
	public class EnvironmentBasicRoot : BlipDataGroup, ICollectionProvider
	{
		public ObservableValue<string?> OSPlatform { get; }

		public ObservableValue<string?> OSVersion { get; }

		public ObservableValue<string?> OSArchitecture { get; }

		public ObservableValue<string?> OSDistributor { get; }

		public ObservableValue<string?> OSRelease { get; }

		public ObservableValue<string?> TZID { get; }

		public ObservableValue<string?> CurrentUTCOffset { get; }

		/// <summary>
		/// Explicit implementation, reachable only through a BlipDataGroup reference; it yields
		/// keys in the same order the dispatcher visits the properties.
		/// </summary>
		IEnumerable<string> BlipDataGroup.GetPropertyKeys()
		{
			yield return StringTable.Lookup(-274342008);
			yield return StringTable.Lookup(-274341953);
			yield return StringTable.Lookup(-274341969);
			yield return StringTable.Lookup(-274341950);
			yield return StringTable.Lookup(-274341898);
			yield return StringTable.Lookup(-274341914);
			yield return StringTable.Lookup(-274342381);
		}

		/// <summary>
		/// Yields exactly the same seven lookups as GetPropertyKeys, so each property's key and
		/// name are the same string.
		/// </summary>
		IEnumerable<string> BlipDataGroup.GetPropertyNames()
		{
			yield return StringTable.Lookup(-274342008);
			yield return StringTable.Lookup(-274341953);
			yield return StringTable.Lookup(-274341969);
			yield return StringTable.Lookup(-274341950);
			yield return StringTable.Lookup(-274341898);
			yield return StringTable.Lookup(-274341914);
			yield return StringTable.Lookup(-274342381);
		}

		IEnumerable<BlipDataGroup> BlipDataGroup.GetSubGroups()
		{
			return Array.Empty<BlipDataGroup>();
		}

		IEnumerable<Type> BlipDataGroup.GetSubGroupTypes()
		{
			return Array.Empty<Type>();
		}

		/// <summary>
		/// Returns a fresh instance rather than a copy; no values are carried over.
		/// </summary>
		BlipDataGroup BlipDataGroup.CreateEmpty()
		{
			return new EnvironmentBasicRoot();
		}

		/// <summary>
		/// Marks this group as a root, matching the dispatcher's empty subgroup enumeration.
		/// </summary>
		bool BlipDataGroup.IsRoot => true;

		/// <summary>
		/// Links the group to its shared dispatcher instance, so visitors reach the properties
		/// without knowing the concrete type.
		/// </summary>
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher;
	}

	internal class EnvironmentBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		public static EnvironmentBasicRootVisitorDispatcher VisitorDispatcher { get; } = new EnvironmentBasicRootVisitorDispatcher();

		/// <summary>
		/// No subgroup name is recognised; callers get null for any name.
		/// </summary>
		public (BlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(BlipDataGroup currentGroup, string group)
		{
			return null;
		}

		public IEnumerable<(BlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(BlipDataGroup currentGroup)
		{
			// A leaf group yields an empty sequence, not null.
			yield break;
		}

		public void VisitProperties(BlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
			// Any other group type is ignored silently; values is passed to the visitor unchanged
			// and may be null.
			if (currentGroup is EnvironmentBasicRoot group)
			{
				// Each lens pairs a getter and a setter that read and assign the ObservableValue
				// directly. Its property name repeats the key used in the match chain of
				// VisitSpecificProperty.
				propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274342008), () => group.OSPlatform.Value, value => group.OSPlatform.Value = value), values);
				propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341953), () => group.OSVersion.Value, value => group.OSVersion.Value = value), values);
				propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341969), () => group.OSArchitecture.Value, value => group.OSArchitecture.Value = value), values);
				propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341950), () => group.OSDistributor.Value, value => group.OSDistributor.Value = value), values);
				propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341898), () => group.OSRelease.Value, value => group.OSRelease.Value = value), values);
				propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341914), () => group.TZID.Value, value => group.TZID.Value = value), values);
				propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274342381), () => group.CurrentUTCOffset.Value, value => group.CurrentUTCOffset.Value = value), values);
			}
		}

		public void VisitSpecificProperty(BlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
			if (currentGroup is EnvironmentBasicRoot group)
			{
				// Names are tested one after another, and the first match visits and returns. For
				// example, a name equal to the lookup of key -274341914 fails five comparisons and
				// then visits TZID. An unknown name fails all seven and visits nothing.
				if (propertyName == StringTable.Lookup(-274342008))
				{
					propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274342008), () => group.OSPlatform.Value, value => group.OSPlatform.Value = value), values);
					return;
				}
				if (propertyName == StringTable.Lookup(-274341953))
				{
					propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341953), () => group.OSVersion.Value, value => group.OSVersion.Value = value), values);
					return;
				}
				if (propertyName == StringTable.Lookup(-274341969))
				{
					propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341969), () => group.OSArchitecture.Value, value => group.OSArchitecture.Value = value), values);
					return;
				}
				if (propertyName == StringTable.Lookup(-274341950))
				{
					propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341950), () => group.OSDistributor.Value, value => group.OSDistributor.Value = value), values);
					return;
				}
				if (propertyName == StringTable.Lookup(-274341898))
				{
					propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341898), () => group.OSRelease.Value, value => group.OSRelease.Value = value), values);
					return;
				}
				if (propertyName == StringTable.Lookup(-274341914))
				{
					propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274341914), () => group.TZID.Value, value => group.TZID.Value = value), values);
					return;
				}
				if (propertyName == StringTable.Lookup(-274342381))
				{
					propertyVisitor.VisitStringProperty<EnvironmentBasicRoot>(currentGroup, group, LensPropString<EnvironmentBasicRoot>.Create(group, StringTable.Lookup(-274342381), () => group.CurrentUTCOffset.Value, value => group.CurrentUTCOffset.Value = value), values);
					// The return ends the call after the first match, so at most one property is
					// visited per call.
					return;
				}
			}
		}
	}
}
