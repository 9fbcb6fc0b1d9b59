/*
 * Defines MetaRoot, a group holding one account ID, and the dispatcher that exposes that ID to
 * property visitors. The group lists AccountID as both serializable and read-only. It has no
 * sub-groups and is not a key-value model. Both visit methods build the same Guid lens, whose
 * getter and setter go through AccountID.Value, and pass it to VisitGuidProperty. VisitProperties
 * does this whenever the group is a MetaRoot; VisitSpecificProperty does it only when AccountID is
 * requested by name.
 */
using System;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace Obvilin.BlipData.Bucket.Client
{
	internal class MetaRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		public static MetaRootVisitorDispatcher VisitorDispatcher { get; } = new MetaRootVisitorDispatcher();
		public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
		{
			return null;
		}
		public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
		{
			if (currentGroup is MetaRoot root)
			{
			}
			yield break;
		}
		public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
			if (currentGroup is MetaRoot g)
			{
				propertyVisitor.VisitGuidProperty<MetaRoot>(currentGroup, g, LensPropGuid<MetaRoot>.Create(g, nameof(MetaRoot.AccountID), () => g.AccountID.Value, v => g.AccountID.Value = v), values: values);
			}
		}
		public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
			// A group that is not a MetaRoot, or any other property name, falls through and visits
			// nothing.
			if (currentGroup is MetaRoot g && propertyName == nameof(MetaRoot.AccountID)) 
			{
				propertyVisitor.VisitGuidProperty<MetaRoot>(currentGroup, g, LensPropGuid<MetaRoot>.Create(g, nameof(MetaRoot.AccountID), () => g.AccountID.Value, v => g.AccountID.Value = v), values: values);
				return;
			}
		}
	}
	public class MetaRoot : IBlipDataGroup, IAccountOwner
	{
		/// <summary>
		/// The property itself has no setter; writes made through the dispatcher's lens go to the
		/// lens's Value, not to this property.
		/// </summary>
		public ILens<Guid?> AccountID { get; }
		IEnumerable<string> IBlipDataGroup.BlipDataSerializableProperties()
		{
			yield return nameof(AccountID);
		}
		IEnumerable<string> IBlipDataGroup.BlipDataReadOnlyProperties()
		{
			yield return nameof(AccountID);
		}
		IEnumerable<IBlipDataGroup> IBlipDataGroup.BlipDataSubGroups()
		{
			return Array.Empty<IBlipDataGroup>();
		}
		IEnumerable<Type> IBlipDataGroup.BlipDataKeyValueSubGroupModels()
		{
			return Array.Empty<Type>();
		}
		IBlipDataGroup IBlipDataGroup.BlipDataCreateInstance()
		{
			return new MetaRoot();
		}
		bool IBlipDataGroup.BlipDataIsKeyValueModel()
		{
			// default(bool) is false, so MetaRoot is reported as an ordinary fixed-property group
			// rather than a key-value model.
			return default(bool);
		}
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => MetaRootVisitorDispatcher.VisitorDispatcher;
	}
}
