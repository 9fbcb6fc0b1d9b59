/*
 * Describes one group in a tree. It exposes its path, names its sub-items and properties, and
 * yields its child groups and related shape types. It also hands out the dispatcher that visits
 * it.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.Service.Shared
{
	public interface IHasGroupPath
	{
		GroupPath GroupPath { get; }
		IEnumerable<string> EnumerateSubItems();
		IEnumerable<string> EnumerateProperties();
		IEnumerable<IHasGroupPath> EnumerateSubGroups();
		IEnumerable<Type> EnumerateRelatedShapes();
		IBlipDataGroupVisitorDispatcher VisitorDispatcher { get; }
		IHasGroupPath CreateClean();
		bool AllowedDuringSetup { get; }
	}
}
