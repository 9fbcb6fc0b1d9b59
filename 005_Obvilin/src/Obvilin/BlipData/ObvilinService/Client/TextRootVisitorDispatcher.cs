/*
 * Dispatcher for TextRoot, which exposes no named subgroups. A lookup by any name returns null,
 * and enumeration yields nothing, whatever group is passed.
 */
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
	internal class TextRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		// Singleton pattern: No need to create another instance of the visitor.
		public static TextRootVisitorDispatcher VisitorDispatcher { get; } = new TextRootVisitorDispatcher();

		public TextRootVisitorDispatcher()
		{
		}

		public (IBlipDataGroup groupObject, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
		{
			return null;
		}

		public IEnumerable<(IBlipDataGroup groupObject, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
		{
			// A TextRoot and any other group both end the iterator with no items.
			if (currentGroup is TextRoot target)
			{
				yield break;
			}
		}
	}
}
