using System;
using System.Collections.Generic;
using IntervalTree;

/// <summary>
/// The tree's insert, remove and query walks. Nodes are ordered by Start and kept balanced by
/// height (AVL). Intervals that share a Start share one node: the one with the largest End is the
/// node's own interval, so a node's maxEnd covers all of them, and the others are its entries.
/// </summary>
public sealed partial class IntervalTree<T0, T1>
{
    private static bool TryFindValue(IntervalTree<T0, T1>.Node node, Interval<T0> interval, out T1 value)
    {
        while (node != null)
        {
            int cmp = interval.Start.CompareTo(node.GetInterval().Start);
            if (cmp < 0)
            {
                node = node.Left;
            }
            else if (cmp > 0)
            {
                node = node.GetRight();
            }
            else
            {
                return node.TryGetSameStart(interval.End, out value);
            }
        }
        value = default(T1);
        return false;
    }

    private sealed partial class Node
    {
        private static int HeightOf(Node node)
        {
            return node == null ? -1 : node.GetHeight();
        }

        private static void UpdateHeight(Node node)
        {
            node.SetHeight(1 + Math.Max(HeightOf(node.Left), HeightOf(node.GetRight())));
        }

        private static Node Rebalance(Node node)
        {
            UpdateHeight(node);
            UpdateMaxEnd(node);
            int balance = HeightOf(node.Left) - HeightOf(node.GetRight());
            if (balance > 1)
            {
                if (HeightOf(node.Left.Left) < HeightOf(node.Left.GetRight()))
                {
                    Node left = node.Left;
                    RotateLeft(left);
                    UpdateHeight(left);
                    UpdateHeight(node.Left);
                }
                Node top = RotateRight(node);
                UpdateHeight(node);
                UpdateHeight(top);
                return top;
            }
            if (balance < -1)
            {
                if (HeightOf(node.GetRight().GetRight()) < HeightOf(node.GetRight().Left))
                {
                    Node right = node.GetRight();
                    RotateRight(right);
                    UpdateHeight(right);
                    UpdateHeight(node.GetRight());
                }
                Node top = RotateLeft(node);
                UpdateHeight(node);
                UpdateHeight(top);
                return top;
            }
            return node;
        }

        /// <summary>
        /// heightChanged tells the caller that this subtree grew; added is false when the very
        /// same interval (Start and End) is already in the tree, which is then left unchanged.
        /// </summary>
        public static Node Insert(Node node, Interval<T0> interval, T1 value, ref bool heightChanged, ref bool added)
        {
            if (node == null)
            {
                heightChanged = true;
                added = true;
                return new Node(interval, value);
            }
            int cmp = interval.Start.CompareTo(node.GetInterval().Start);
            if (cmp == 0)
            {
                heightChanged = false;
                added = node.AddSameStart(interval, value);
                return node;
            }
            int oldHeight = node.GetHeight();
            if (cmp < 0)
            {
                Node child = Insert(node.Left, interval, value, ref heightChanged, ref added);
                node.Left = child;
                child.parent = node;
            }
            else
            {
                Node child = Insert(node.GetRight(), interval, value, ref heightChanged, ref added);
                node.SetRight(child);
                child.parent = node;
            }
            Node result = Rebalance(node);
            heightChanged = result.GetHeight() != oldHeight;
            return result;
        }

        /// <summary>
        /// removed is false when the interval (Start and End) is not in the tree.
        /// </summary>
        public static Node Remove(Node node, Interval<T0> interval, ref bool heightChanged, ref bool removed)
        {
            if (node == null)
            {
                heightChanged = false;
                return null;
            }
            int oldHeight = node.GetHeight();
            int cmp = interval.Start.CompareTo(node.GetInterval().Start);
            if (cmp < 0)
            {
                Node child = Remove(node.Left, interval, ref heightChanged, ref removed);
                node.Left = child;
                if (child != null)
                    child.parent = node;
            }
            else if (cmp > 0)
            {
                Node child = Remove(node.GetRight(), interval, ref heightChanged, ref removed);
                node.SetRight(child);
                if (child != null)
                    child.parent = node;
            }
            else if (interval.End.CompareTo(node.GetInterval().End) != 0 || (node.GetEntries() != null && node.GetEntries().Count > 0))
            {
                heightChanged = false;
                removed = node.RemoveSameStart(interval.End);
                UpdateMaxEnd(node);
                return node;
            }
            else if (node.Left == null || node.GetRight() == null)
            {
                Node child = node.Left ?? node.GetRight();
                if (child != null)
                    child.parent = node.parent;
                removed = true;
                heightChanged = true;
                return child;
            }
            else
            {
                // The successor's payload moves up here, and the interval to remove moves down to
                // the successor's place, the leftmost node of the right subtree.
                node.SwapContents(Minimum(node.GetRight()));
                Node child = Remove(node.GetRight(), interval, ref heightChanged, ref removed);
                node.SetRight(child);
                if (child != null)
                    child.parent = node;
            }
            Node result = Rebalance(node);
            heightChanged = result.GetHeight() != oldHeight;
            return result;
        }

        private bool AddSameStart(Interval<T0> interval, T1 item)
        {
            if (interval.End.CompareTo(this.GetInterval().End) == 0 || this.IndexOfEntry(interval.End) >= 0)
                return false;
            if (this.GetEntries() == null)
                this.SetEntries(new List<KeyValuePair<T0, T1>>());
            if (interval.End.CompareTo(this.GetInterval().End) > 0)
            {
                this.GetEntries().Add(new KeyValuePair<T0, T1>(this.GetInterval().End, this.GetValue()));
                this.SetInterval(interval);
                this.SetValue(item);
                UpdateMaxEnd(this);
            }
            else
            {
                this.GetEntries().Add(new KeyValuePair<T0, T1>(interval.End, item));
            }
            return true;
        }

        private bool RemoveSameStart(T0 end)
        {
            if (end.CompareTo(this.GetInterval().End) == 0)
            {
                // The entry with the largest End takes the node's own place.
                int largest = 0;
                for (int i = 1; i < this.GetEntries().Count; i++)
                {
                    if (this.GetEntries()[i].Key.CompareTo(this.GetEntries()[largest].Key) > 0)
                        largest = i;
                }
                KeyValuePair<T0, T1> promoted = this.GetEntries()[largest];
                this.GetEntries().RemoveAt(largest);
                this.SetInterval(new Interval<T0>(this.GetInterval().Start, promoted.Key));
                this.SetValue(promoted.Value);
            }
            else
            {
                int index = this.IndexOfEntry(end);
                if (index < 0)
                    return false;
                this.GetEntries().RemoveAt(index);
            }
            if (this.GetEntries().Count == 0)
                this.SetEntries(null);
            return true;
        }

        private int IndexOfEntry(T0 end)
        {
            if (this.GetEntries() != null)
            {
                for (int i = 0; i < this.GetEntries().Count; i++)
                {
                    if (this.GetEntries()[i].Key.CompareTo(end) == 0)
                        return i;
                }
            }
            return -1;
        }

        public bool TryGetSameStart(T0 end, out T1 item)
        {
            if (end.CompareTo(this.GetInterval().End) == 0)
            {
                item = this.GetValue();
                return true;
            }
            int index = this.IndexOfEntry(end);
            item = index < 0 ? default(T1) : this.GetEntries()[index].Value;
            return index >= 0;
        }

        private IEnumerable<KeyValuePair<Interval<T0>, T1>> EnumerateOwn()
        {
            foreach (KeyValuePair<Interval<T0>, T1> entry in this.EnumerateEntriesReversed())
                yield return entry;
            yield return new KeyValuePair<Interval<T0>, T1>(this.GetInterval(), this.GetValue());
        }

        public void CollectOverlaps(Interval<T0> interval, ref List<KeyValuePair<Interval<T0>, T1>> result)
        {
            if (result == null)
                result = new List<KeyValuePair<Interval<T0>, T1>>();
            foreach (KeyValuePair<Interval<T0>, T1> entry in this.EnumerateIntersecting(interval))
                result.Add(entry);
        }

        /// <summary>
        /// In Start order. A subtree is skipped when its maxEnd does not reach past the start of
        /// the interval, or when its Starts lie at or beyond the interval's end.
        /// </summary>
        public IEnumerable<KeyValuePair<Interval<T0>, T1>> EnumerateIntersecting(Interval<T0> interval)
        {
            if (this.Left != null && this.Left.GetMaxEnd().CompareTo(interval.Start) > 0)
            {
                foreach (KeyValuePair<Interval<T0>, T1> entry in this.Left.EnumerateIntersecting(interval))
                    yield return entry;
            }
            foreach (KeyValuePair<Interval<T0>, T1> entry in this.EnumerateOwn())
            {
                if (entry.Key.OverlapsWith(interval))
                    yield return entry;
            }
            if (this.GetRight() != null && this.GetInterval().Start.CompareTo(interval.End) < 0)
            {
                foreach (KeyValuePair<Interval<T0>, T1> entry in this.GetRight().EnumerateIntersecting(interval))
                    yield return entry;
            }
        }

        /// <summary>
        /// In Start order; as with Interval.OverlapsWith, a point equal to a Start or End is
        /// outside.
        /// </summary>
        public IEnumerable<KeyValuePair<Interval<T0>, T1>> EnumerateContaining(T0 point)
        {
            if (this.Left != null && this.Left.GetMaxEnd().CompareTo(point) > 0)
            {
                foreach (KeyValuePair<Interval<T0>, T1> entry in this.Left.EnumerateContaining(point))
                    yield return entry;
            }
            foreach (KeyValuePair<Interval<T0>, T1> entry in this.EnumerateOwn())
            {
                if (entry.Key.OverlapsWith(point))
                    yield return entry;
            }
            if (this.GetRight() != null && this.GetInterval().Start.CompareTo(point) < 0)
            {
                foreach (KeyValuePair<Interval<T0>, T1> entry in this.GetRight().EnumerateContaining(point))
                    yield return entry;
            }
        }
    }
}
