/*
 * Holds a group name and a read-only list of BadgePanel items, and links every item back to this
 * group.
 */
using System.Collections.Generic;

namespace Shell
{
    public sealed class ServiceGroup
    {
        readonly string name;

        readonly IReadOnlyList<BadgePanel> items;

        public ServiceGroup(string a, IReadOnlyList<BadgePanel> b)
        {
            name = a;
            items = b;
            // If a panel is later put in another group, its Group is overwritten to point there.
            foreach (var item in b)
            {
                item.Group = this;
            }
        }

        public string GroupName => name;

        public IReadOnlyList<BadgePanel> GetItems() => items;
    }
}
