/*
 * Models a root data group holding two string-keyed collections, one of latest IP observations and
 * one of pardon records. The explicit interface members report both property names to the blip
 * data machinery and list both element types. Visiting goes through one shared static dispatcher.
 */
namespace Obvilin.BlipData.ObvilinService.Client;

using System;
using System.Collections.Generic;

using Common;
using Obvilin.Service.Shared.BlipData;

public class IPInfoStatusRoot : IBlipDataGroup, IBlipDataRoot
{
	public BlipClientKeyedCollection<LatestIPObservation, string> LatestIPObservations { get; }

	public BlipClientKeyedCollection<PardonInfo, string> PardonInfo { get; }

	#region Machinery

	IEnumerable<string> IBlipDataGroup.GetSubGroupNames()
	{
		// Names come from integer keys through StringTable, in the same order as in
		// GetDynamicPropertyNames below.
		yield return StringTable.GetPropertyName(-1584586571);
		yield return StringTable.GetPropertyName(-1584584634);
	}

	IEnumerable<string> IBlipDataGroup.GetDynamicPropertyNames()
	{
		yield return StringTable.GetPropertyName(-1584586571);
		yield return StringTable.GetPropertyName(-1584584634);
	}

	/// <summary>
	/// Yields no group instances, so the two collections are not returned here.
	/// </summary>
	IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroupsForSerializationPurposesOnly() => Array.Empty<IBlipDataGroup>();

	IEnumerable<Type> IBlipDataGroup.GetImmediateSubGroupTypes()
	{
		yield return typeof(LatestIPObservation);
		yield return typeof(PardonInfo);
	}

	IBlipDataGroup IBlipDataGroup.NewEmptyInstance() => new IPInfoStatusRoot();

	bool IBlipDataGroup.IsDynamic => false;

	public IBlipDataGroupVisitorDispatcher VisitorDispatcher => IPInfoStatusRootVisitorDispatcher.VisitorDispatcher;

	#endregion
}
