/*
 * Lets a visitor walk a Root group without knowing its type. Each call checks that the given group
 * is a Root, then pairs each child with the dispatcher for that child's type. Any other group
 * gives null from FindSubGroup and nothing from EnumerateSubGroups. Both property visits do
 * nothing, which matches Root's empty property list.
 */
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
using IBlipDataGroup = Obvilin.Service.Shared.IHasGroupPath;

namespace Obvilin.BlipData.Bucket.Hoster
{
    /// <summary>
    /// Implements <see cref="IBlipDataGroupVisitorDispatcher"/> for the BLiP Data Group
    /// 'Root'.
    /// </summary>
    internal class RootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
		/// <summary>
		/// One shared instance, which Root.VisitorDispatcher returns.
		/// </summary>
		public static RootVisitorDispatcher VisitorDispatcher { get; } = new RootVisitorDispatcher();

		/// <summary>
		/// Matches names exactly and case-sensitively: "Blocks" returns the Blocks child with
		/// BlocksRootVisitorDispatcher, while "blocks" or an unknown name returns null. A match can
		/// still carry a null group.
		/// </summary>
		public (IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
			if(currentGroup is Root groupRoot)
			{
				if(group == "Meta") return (groupRoot.Meta, MetaRootVisitorDispatcher.VisitorDispatcher);
				if(group == "Blocks") return (groupRoot.Blocks, BlocksRootVisitorDispatcher.VisitorDispatcher);
			}
			return null;
        }

        public IEnumerable<(IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)>
            EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            // Yields the pair even when the child group is null, so callers must check group
            // themselves.
            if(currentGroup is Root currentGroupTyped)
            {
                yield return (currentGroupTyped.Meta, MetaRootVisitorDispatcher.VisitorDispatcher);
                yield return (currentGroupTyped.Blocks, BlocksRootVisitorDispatcher.VisitorDispatcher);
            }
        }

        public void VisitProperties(
            IBlipDataGroup currentGroup,
            IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, 
            IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }

        public void VisitSpecificProperty(
            IBlipDataGroup currentGroup,
            string propertyName,
            IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
            IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }
    }
}
