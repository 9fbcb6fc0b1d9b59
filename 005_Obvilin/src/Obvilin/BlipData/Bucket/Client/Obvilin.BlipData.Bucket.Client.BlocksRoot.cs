/*
 * Supplies the dispatcher for a BlocksRoot group. For any group and any name, it reports no named
 * sub-group and enumerates none, so a walker descending from Root stops here.
 */
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace Obvilin.BlipData.Bucket.Client
{
	internal class BlocksRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		/// <summary>
		/// This single shared instance is the one RootVisitorDispatcher pairs with Root.Blocks.
		/// </summary>
		public static BlocksRootVisitorDispatcher VisitorDispatcher { get; } = new BlocksRootVisitorDispatcher();
		public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
		{
			return null;
		}
		public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
		{
			if (currentGroup is BlocksRoot root)
			{
			}
			yield break;
		}
	}
}
