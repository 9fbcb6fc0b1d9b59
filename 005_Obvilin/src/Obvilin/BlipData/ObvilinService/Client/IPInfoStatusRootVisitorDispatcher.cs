/*
 * Provides the single shared visitor dispatcher for IPInfoStatusRoot; as written it finds no
 * sub-group by name and yields none.
 */
namespace Obvilin.BlipData.ObvilinService.Client;

using System.Collections.Generic;

using Obvilin.Service.Shared.BlipData;

internal class IPInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
{
	public IPInfoStatusRootVisitorDispatcher()
	{
	}

	public static IPInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new();

	public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
	{
		return null;
	}

	public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
    {
        // The type check has an empty body, so the iterator ends without yielding for any input.
        if (currentGroup is IPInfoStatusRoot)
        {
		}
		yield break;
	}
}
