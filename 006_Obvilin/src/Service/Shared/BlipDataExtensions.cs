/*
 * Provides GroupPath, a name built from path segments, and an extension that resets an
 * IHasGroupPath tree through its VisitorDispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.Service.Shared
{
    public class GroupPath
    {
        public static GroupPath Root { get; } = new GroupPath("Root");
        public static GroupPath Empty { get; } = new GroupPath("");

        /// <summary>
        /// Name is the last segment and AllNames joins all segments with dots: ("Root", "Net")
        /// gives Name "Net" and AllNames "Root.Net". Passing no segments makes Last throw.
        /// </summary>
        public GroupPath(params string[] path)
        {
            this.Path = path;
            this.Name = path.Last();
            this.AllNames = String.Join(".", path);
        }

        public string Name { get; set; }

        public IReadOnlyList<string> Path { get; }

        public string AllNames { get; }
    }

    public static class HasGroupPathResetter
    {
        public static void ResetToCleanSlate(this IHasGroupPath p)
        {
            var dispatcher = new ResetPropertyDispatcher();
            p.ResetToCleanSlate(dispatcher);
        }

        /// <summary>
        /// One dispatcher serves the whole tree, and a group's own properties are reset before
        /// recursing into each subgroup.
        /// </summary>
        private static void ResetToCleanSlate(this IHasGroupPath p, ResetPropertyDispatcher resetDispatcher)
        {
            p.VisitorDispatcher.VisitProperties(p, resetDispatcher, null);

            foreach (var child in p.VisitorDispatcher.EnumerateSubGroups(p))
            {
                child.Item1.ResetToCleanSlate(resetDispatcher);
            }
        }
    }
}
