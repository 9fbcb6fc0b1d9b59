using System.Collections.Generic;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// A row of the access report: a group (an IP group or an account name), its count as the
    /// report's settings count, and its detail rows (each with its number of logged observations).
    /// </summary>
    internal sealed class TreeNode
    {
        public TreeNode(string label, int count, IReadOnlyList<TreeNode> children)
        {
            Label = label;
            Count = count;
            Children = children;
        }

        public string Label { get; }

        public int Count { get; }

        public IReadOnlyList<TreeNode> Children { get; }
    }
}
