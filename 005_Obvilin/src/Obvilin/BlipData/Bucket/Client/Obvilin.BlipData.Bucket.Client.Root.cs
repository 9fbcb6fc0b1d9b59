/*
 * Defines Root, the top of this group tree, and its dispatcher, which links Root to its two
 * children. When a walker asks for "Meta" or "Blocks", the dispatcher returns the matching child
 * together with that child's own shared dispatcher, so traversal can keep descending. Any other
 * name, or a group that is not a Root, yields null. Root has no properties of its own, so both
 * property-visit methods do nothing.
 */
using System;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace Obvilin.BlipData.Bucket.Client
{
	internal class RootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		public static RootVisitorDispatcher VisitorDispatcher { get; } = new RootVisitorDispatcher();
		public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
		{
			if (currentGroup is Root root)
			{
				if (group == nameof(Root.Meta)) return (root.Meta, MetaRootVisitorDispatcher.VisitorDispatcher);
				if (group == nameof(Root.Blocks)) return (root.Blocks, BlocksRootVisitorDispatcher.VisitorDispatcher);
			}
			return null;
		}
		public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
		{
			if (currentGroup is Root root)
			{
				// Meta is yielded before Blocks, the same order used by
				// BlipDataSerializableProperties and BlipDataSubGroups.
				yield return (root.Meta, MetaRootVisitorDispatcher.VisitorDispatcher);
				yield return (root.Blocks, BlocksRootVisitorDispatcher.VisitorDispatcher);
			}
		}
		public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
		}
		public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
		}
	}
	public class Root : IBlipDataGroup
	{
		public MetaRoot Meta { get; }
		public BlocksRoot Blocks { get; }
		IEnumerable<string> IBlipDataGroup.BlipDataSerializableProperties()
		{
			yield return nameof(Meta);
			yield return nameof(Blocks);
		}
		IEnumerable<string> IBlipDataGroup.BlipDataReadOnlyProperties()
		{
			return Array.Empty<string>();
		}
		IEnumerable<IBlipDataGroup> IBlipDataGroup.BlipDataSubGroups()
		{
			yield return Meta;
			yield return Blocks;
		}
		IEnumerable<Type> IBlipDataGroup.BlipDataKeyValueSubGroupModels()
		{
			return Array.Empty<Type>();
		}
		IBlipDataGroup IBlipDataGroup.BlipDataCreateInstance()
		{
			return new Root();
		}
		bool IBlipDataGroup.BlipDataIsKeyValueModel()
		{
			// This returns false, so Root is not treated as a key-value model.
			return default(bool);
		}
		/// <summary>
		/// Every Root shares one static dispatcher instance. The dispatcher therefore keeps no
		/// per-group state and reads everything from the group passed to it.
		/// </summary>
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => RootVisitorDispatcher.VisitorDispatcher;
	}
}
