/*
 * Stores intervals with attached values in a binary tree of Node objects that is searched by
 * interval Start. Each node holds one primary interval and value, an optional list of (End, value)
 * pairs that share its Start, and maxEnd, a cached largest End for its subtree. The outer class
 * keeps the root and an entry count. It hands insertion and removal to Node.Insert and
 * Node.Remove, takes the returned node as the new root, and then refreshes the root's maxEnd.
 * Lookups descend from the root. The enumerators walk nodes in order through Minimum and
 * Successor, which depend on every node's parent link, and the rotations keep those links and
 * maxEnd consistent.
 */
using System;
using System.Collections.Generic;
using IntervalTree;

public sealed partial class IntervalTree<T0, T1> where T0: IComparable<T0>
{
    /// <summary>
    /// Incremented only when Insert reports an added entry and decremented only when Remove reports
    /// a removal; Clear resets it to zero.
    /// </summary>
    private int count;
    /// <summary>
    /// Null means the tree is empty; each public method either checks it first or passes it to a
    /// static helper that treats null as not found.
    /// </summary>
    private IntervalTree<T0, T1>.Node root;
    private IComparer<T0> comparer;
    /// <summary>
    /// Wraps comparer so that KeyValuePair items order by key in reverse.
    /// </summary>
    private IntervalTree<T0, T1>.DescendingComparer<T0, T1> descendingComparer;

    /// <summary>
    /// Passing null makes the chained constructor skip the insert loop, so it only builds the two
    /// comparers.
    /// </summary>
    public IntervalTree()
        : this(null)
    {
    }

    public IntervalTree(IEnumerable<KeyValuePair<Interval<T0>, T1>> items)
    {
        // A null sequence gives an empty tree. Items go to Insert one at a time in enumeration
        // order, and any item Insert reports as not added is not counted.
        if (items != null)
        {
            using (IEnumerator<KeyValuePair<Interval<T0>, T1>> iEnumerator = items.GetEnumerator())
            {
                while (iEnumerator.MoveNext())
                {
                    KeyValuePair<Interval<T0>, T1> current = iEnumerator.Current;
                    this.Insert(current.Key, current.Value);
                }
            }
        }
        // These fields are assigned only after the loop above, so the constructor's inserts run
        // before comparer and descendingComparer are set.
        this.comparer = IntervalTree<T0, T1>.ComparerFactory.CreateComparer();
        this.descendingComparer = new IntervalTree<T0, T1>.DescendingComparer<T0, T1>(this.comparer);
    }

    /// <summary>
    /// Builds the interval from the two bounds and discards Insert's added result.
    /// </summary>
    public void AddInterval(T0 start, T0 end, T1 value)
    {
        this.Insert(new Interval<T0>(start, end), value);
    }

    public bool Insert(Interval<T0> interval, T1 value)
    {
        bool heightChanged = false;
        bool added = false;
        // Node.Insert may rebuild or rotate the path, so the returned node becomes the new root.
        // added reports whether an entry was actually added.
        this.root = IntervalTree<T0, T1>.Node.Insert(this.root, interval, value, ref heightChanged, ref added);
        if (this.root != null)
        {
            // Recomputes the root's cached maxEnd from its children's stored values; when the tree
            // has become empty there is no node to refresh.
            IntervalTree<T0, T1>.Node.UpdateMaxEnd(this.root);
        }
        // The count only grows when added is set, so an insert that reports false leaves Count
        // unchanged.
        if (added)
        {
            this.count = this.count + 1;
        }
        return added;
    }

    public bool Remove(Interval<T0> interval)
    {
        // On an empty tree it returns false at once and leaves count untouched.
        if (this.root != null)
        {
            bool heightChanged = false;
            bool removed = false;
            // As with insert, the subtree root can change, and removed reports whether anything was
            // removed.
            this.root = IntervalTree<T0, T1>.Node.Remove(this.root, interval, ref heightChanged, ref removed);
            if (this.root != null)
            {
                IntervalTree<T0, T1>.Node.UpdateMaxEnd(this.root);
            }
            if (removed)
            {
                this.count = this.count - 1;
            }
            return removed;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Adds matches to the caller's list instead of returning a new one; on an empty tree the list
    /// is left exactly as passed in.
    /// </summary>
    public void CollectOverlaps(Interval<T0> interval, ref List<KeyValuePair<Interval<T0>, T1>> result)
    {
        if (this.root != null)
        {
            this.root.CollectOverlaps(interval, ref result);
        }
    }

    /// <summary>
    /// Returns null rather than an empty sequence when the tree is empty, so callers must check for
    /// null before enumerating.
    /// </summary>
    public IEnumerable<KeyValuePair<Interval<T0>, T1>> QueryOverlaps(Interval<T0> interval)
    {
        if (this.root != null)
        {
            return this.root.EnumerateIntersecting(interval);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Like QueryOverlaps, this gives null for an empty tree, not an empty sequence.
    /// </summary>
    public IEnumerable<KeyValuePair<Interval<T0>, T1>> QueryPoint(T0 point)
    {
        if (this.root != null)
        {
            return this.root.EnumerateContaining(point);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns null when no node has exactly this Start. Otherwise it returns that node's extra
    /// entries in reverse list order, followed by its primary interval.
    /// </summary>
    public List<KeyValuePair<Interval<T0>, T1>> GetExactPoint(T0 start)
    {
        return IntervalTree<T0, T1>.Node.FindAt(this.root, start);
    }

    /// <summary>
    /// Iterator body: the root check runs at the first MoveNext, not at the call. Nodes come in
    /// ascending Start through Minimum and then Successor. Within a node, entries come last to
    /// first and the primary interval comes last. Example: a node with Start 2, primary [2,4] and
    /// entries with ends 5 then 9 yields [2,9], [2,5], [2,4].
    /// </summary>
    public IEnumerable<Interval<T0>> EnumerateIntervals()
    {
        if (this.root == null)
            yield break;
        for (IntervalTree<T0, T1>.Node node = IntervalTree<T0, T1>.Node.Minimum(this.root); node != null; node = node.Successor())
        {
            foreach (KeyValuePair<Interval<T0>, T1> entry in node.EnumerateEntriesReversed())
            {
                yield return entry.Key;
            }
            yield return node.GetInterval();
        }
    }

    /// <summary>
    /// Same walk and order as EnumerateIntervals, so the nth value pairs with the nth interval as
    /// long as the tree does not change between the two enumerations.
    /// </summary>
    public IEnumerable<T1> EnumerateValues()
    {
        if (this.root == null)
            yield break;
        for (IntervalTree<T0, T1>.Node node = IntervalTree<T0, T1>.Node.Minimum(this.root); node != null; node = node.Successor())
        {
            foreach (KeyValuePair<Interval<T0>, T1> entry in node.EnumerateEntriesReversed())
            {
                yield return entry.Value;
            }
            yield return node.GetValue();
        }
    }

    /// <summary>
    /// Same walk again; the primary interval is rebuilt into a pair after the node's entries.
    /// </summary>
    public IEnumerable<KeyValuePair<Interval<T0>, T1>> EnumerateEntries()
    {
        if (this.root == null)
            yield break;
        for (IntervalTree<T0, T1>.Node node = IntervalTree<T0, T1>.Node.Minimum(this.root); node != null; node = node.Successor())
        {
            foreach (KeyValuePair<Interval<T0>, T1> entry in node.EnumerateEntriesReversed())
            {
                yield return entry;
            }
            yield return new KeyValuePair<Interval<T0>, T1>(node.GetInterval(), node.GetValue());
        }
    }

    public bool TryGetValue(Interval<T0> interval, out T1 value)
    {
        return IntervalTree<T0, T1>.TryFindValue(this.root, interval, out value);
    }

    /// <summary>
    /// Drops the whole node graph by clearing the root, with no per-node unlinking.
    /// </summary>
    public void Clear()
    {
        this.root = null;
        this.count = 0;
    }

    /// <summary>
    /// Prints every node in order, each one indented by its depth below the root.
    /// </summary>
    public void Print()
    {
        this.Visit(new IntervalTree<T0, T1>.NodeVisitor<IntervalTree<T0, T1>.Node>(IntervalTree<T0, T1>.PrintNode));
    }

    private void Visit(IntervalTree<T0, T1>.NodeVisitor<IntervalTree<T0, T1>.Node> visitor)
    {
        if (this.root != null)
        {
            this.root.Traverse(visitor, 0);
        }
    }

    /// <summary>
    /// Indents two spaces per level, so depth 3 gives six spaces. It then writes the interval and
    /// cached maxEnd through a resolved format string. If the node has an entries list, it writes a
    /// separator and then each entry's rebuilt interval in list order. The line is ended even when
    /// there are no entries.
    /// </summary>
    private static void PrintNode(IntervalTree<T0, T1>.Node node, int depth)
    {
        Console.Write(new string(' ', 2 * depth));
        Console.Write(string.Format(StringResolver.GetString(2036263169), (object)node.GetInterval().ToString(), (object)node.GetMaxEnd()));
        if (node.GetEntries() != null)
        {
            Console.Write(StringResolver.GetString(2036263191));
            using (IEnumerator<KeyValuePair<Interval<T0>, T1>> iEnumerator = node.EnumerateNodeEntries().GetEnumerator())
            {
                while (iEnumerator.MoveNext())
                {
                    KeyValuePair<Interval<T0>, T1> keyValuePair = iEnumerator.Current;
                    Console.Write(string.Format(StringResolver.GetString(2036263195), (object)keyValuePair.Key));
                }
            }
        }
        Console.WriteLine();
    }

    private sealed partial class Node
    {
        /// <summary>
        /// Null only at the root. Successor and Predecessor climb this link, so the rotations must
        /// rewire it along with the child links.
        /// </summary>
        private Node parent;
        /// <summary>
        /// A new leaf starts at 0.
        /// </summary>
        private int height;
        private Node left;
        private Node right;
        private Interval<T0> interval;
        private T1 value;
        /// <summary>
        /// Extra intervals that share this node's Start, stored as (End, value); when they are
        /// turned back into intervals, the Start comes from this node's interval. Null until
        /// something assigns it.
        /// </summary>
        private List<KeyValuePair<T0, T1>> entries;
        /// <summary>
        /// Cached by UpdateMaxEnd, which reads only each node's primary interval End and the
        /// children's cached values.
        /// </summary>
        private T0 maxEnd;

        /// <summary>
        /// A new node is a leaf: no children, height 0, and maxEnd equal to its own End.
        /// </summary>
        public Node(Interval<T0> interval, T1 value)
        {
            // parent and entries are not assigned here, so both start as null.
            this.Left = null;
            this.SetRight(null);
            this.SetHeight(0);
            this.SetInterval(interval);
            this.SetValue(value);
            this.SetMaxEnd(interval.End);
        }

        public int GetHeight()
        {
            return this.height;
        }

        private void SetHeight(int height)
        {
            this.height = height;
        }

        public Node Left
        {
            get
            {
                return this.left;
            }
            private set
            {
                this.left = value;
            }
        }

        public Node GetRight()
        {
            return this.right;
        }

        private void SetRight(Node node)
        {
            this.right = node;
        }

        public Interval<T0> GetInterval()
        {
            return this.interval;
        }

        private void SetInterval(Interval<T0> interval)
        {
            this.interval = interval;
        }

        public T1 GetValue()
        {
            return this.value;
        }

        private void SetValue(T1 value)
        {
            this.value = value;
        }

        public List<KeyValuePair<T0, T1>> GetEntries()
        {
            return this.entries;
        }

        private void SetEntries(List<KeyValuePair<T0, T1>> entries)
        {
            this.entries = entries;
        }

        public T0 GetMaxEnd()
        {
            return this.maxEnd;
        }

        private void SetMaxEnd(T0 maxEnd)
        {
            this.maxEnd = maxEnd;
        }

        public static void UpdateMaxEnd(IntervalTree<T0, T1>.Node node)
        {
            // The node's own End seeds the running maximum, so maxEnd is the largest End among
            // this node and both subtrees. Example: own 7, left 12, right 9 gives 12. It reads the
            // children's stored maxEnd, so children must be current before this runs.
            T0 obj = node.GetInterval().End;
            if (node.Left == null && node.GetRight() == null)
            {
                node.SetMaxEnd(obj);
            }
            else if (node.Left == null)
            {
                // With only a right child, the larger of own End and the right maxEnd wins. Ties
                // keep the node's own value.
                node.SetMaxEnd(obj.CompareTo(node.GetRight().GetMaxEnd()) >= 0 ? obj : node.GetRight().GetMaxEnd());
            }
            else if (node.GetRight() == null)
            {
                node.SetMaxEnd(obj.CompareTo(node.Left.GetMaxEnd()) >= 0 ? obj : node.Left.GetMaxEnd());
            }
            else
            {
                T0 t0_1 = node.Left.GetMaxEnd();
                T0 t0_2 = node.GetRight().GetMaxEnd();
                // When both children have the same maxEnd, either branch gives the same result.
                if (t0_1.CompareTo(t0_2) >= 0)
                {
                    node.SetMaxEnd(obj.CompareTo(t0_1) >= 0 ? obj : t0_1);
                }
                else
                {
                    node.SetMaxEnd(obj.CompareTo(t0_2) >= 0 ? obj : t0_2);
                }
            }
        }

        /// <summary>
        /// Follows left links to the leftmost node, which is the smallest Start in the subtree; a
        /// null argument is returned as null.
        /// </summary>
        public static Node Minimum(Node node)
        {
            for (; node != null && node.Left != null; node = node.Left)
            {
            }
            return node;
        }

        /// <summary>
        /// Mirror of Minimum: follows right links to the largest Start, and null gives null.
        /// </summary>
        public static Node Maximum(Node node)
        {
            for (; node != null && node.GetRight() != null; node = node.GetRight())
            {
            }
            return node;
        }

        /// <summary>
        /// Yields entries in stored list order, each rebuilt as an interval from this node's Start
        /// to the entry's key; PrintNode uses this order.
        /// </summary>
        public IEnumerable<KeyValuePair<Interval<T0>, T1>> EnumerateNodeEntries()
        {
            if (this.GetEntries() == null)
                yield break;
            foreach (KeyValuePair<T0, T1> entry in this.GetEntries())
            {
                Interval<T0> entryInterval = new Interval<T0>(this.GetInterval().Start, entry.Key);
                yield return new KeyValuePair<Interval<T0>, T1>(entryInterval, entry.Value);
            }
        }

        /// <summary>
        /// Walks the list from the last index down to 0. Example: Start 2 with entries (5,a) then
        /// (9,b) yields [2,9]→b and then [2,5]→a. A null or empty list yields nothing.
        /// </summary>
        public IEnumerable<KeyValuePair<Interval<T0>, T1>> EnumerateEntriesReversed()
        {
            if (this.GetEntries() == null || this.GetEntries().Count <= 0)
                yield break;
            int entryCount = this.GetEntries().Count;
            for (int index = entryCount - 1; index >= 0; index--)
            {
                Interval<T0> entryInterval = new Interval<T0>(this.GetInterval().Start, this.GetEntries()[index].Key);
                yield return new KeyValuePair<Interval<T0>, T1>(entryInterval, this.GetEntries()[index].Value);
            }
        }

        /// <summary>
        /// In-order next node. With a right subtree, it is that subtree's minimum. Otherwise the
        /// loop climbs while the current node is a right child, and the first parent reached from a
        /// left child is the answer. At the largest node the climb ends at the root, so it returns
        /// null.
        /// </summary>
        public IntervalTree<T0, T1>.Node Successor()
        {
            if (this.GetRight() != null)
                return IntervalTree<T0, T1>.Node.Minimum(this.GetRight());
            IntervalTree<T0, T1>.Node node = this;
            while (node.parent != null && node.parent.GetRight() == node)
                node = node.parent;
            return node.parent;
        }

        /// <summary>
        /// Mirror of Successor: the maximum of the left subtree, or the first ancestor reached from
        /// a right child; it returns null at the smallest node.
        /// </summary>
        public IntervalTree<T0, T1>.Node Predecessor()
        {
            if (this.Left != null)
                return IntervalTree<T0, T1>.Node.Maximum(this.Left);

            IntervalTree<T0, T1>.Node node = this;
            while (node.parent != null && object.ReferenceEquals(node.parent.Left, node))
            {
                node = node.parent;
            }
            return node.parent;
        }

        /// <summary>
        /// Recursive binary descent that compares only Start values, never Ends. The recursion is
        /// as deep as the path to the matching node.
        /// </summary>
        public static List<KeyValuePair<Interval<T0>, T1>> FindAt(IntervalTree<T0, T1>.Node node, T0 start)
        {
            if (node != null)
            {
                int num = start.CompareTo(node.GetInterval().Start);
                if (num < 0)
                {
                    return IntervalTree<T0, T1>.Node.FindAt(node.Left, start);
                }
                if (num > 0)
                {
                    return IntervalTree<T0, T1>.Node.FindAt(node.GetRight(), start);
                }
                List<KeyValuePair<Interval<T0>, T1>> list = new List<KeyValuePair<Interval<T0>, T1>>();
                if (node.GetEntries() != null)
                {
                    using (IEnumerator<KeyValuePair<Interval<T0>, T1>> enumerator = node.EnumerateEntriesReversed().GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            KeyValuePair<Interval<T0>, T1> item = enumerator.Current;
                            list.Add(item);
                        }
                    }
                }
                list.Add(new KeyValuePair<Interval<T0>, T1>(node.GetInterval(), node.GetValue()));
                return list;
            }
            return null;
        }

        /// <summary>
        /// In-order: left subtree, then this node, then right subtree, adding one to depth for each
        /// level down.
        /// </summary>
        public void Traverse(IntervalTree<T0, T1>.NodeVisitor<IntervalTree<T0, T1>.Node> visitor, int depth)
        {
            if (this.Left != null)
                this.Left.Traverse(visitor, depth + 1);
            visitor(this, depth);
            if (this.GetRight() == null)
                return;
            this.GetRight().Traverse(visitor, depth + 1);
        }

        /// <summary>
        /// Precondition: node has a right child, or pivot.Left dereferences null. The pivot's left
        /// subtree becomes node's right subtree, node becomes the pivot's left child, and the pivot
        /// takes node's place under the old parent.
        /// </summary>
        private static IntervalTree<T0, T1>.Node RotateLeft(IntervalTree<T0, T1>.Node node)
        {
            IntervalTree<T0, T1>.Node pivot = node.GetRight();
            IntervalTree<T0, T1>.Node child = pivot.Left;
            node.SetRight(child);
            // node is now below pivot, so its maxEnd must be recomputed before the pivot's, which
            // reads it.
            IntervalTree<T0, T1>.Node.UpdateMaxEnd(node);
            IntervalTree<T0, T1>.Node parent = node.parent;
            if (child != null)
                child.parent = node;
            pivot.Left = node;
            IntervalTree<T0, T1>.Node.UpdateMaxEnd(pivot);
            node.parent = pivot;
            // A null parent means node was the subtree root. Only the returned pivot reaches the
            // caller, which must store it.
            if (parent != null)
            {
                if (parent.Left == node)
                    parent.Left = pivot;
                else
                    parent.SetRight(pivot);
            }
            pivot.parent = parent;
            return pivot;
        }

        /// <summary>
        /// Mirror of RotateLeft; it needs a left child. The left child's right subtree moves under
        /// node, and node's maxEnd is refreshed before the new top node's.
        /// </summary>
        private static IntervalTree<T0, T1>.Node RotateRight(IntervalTree<T0, T1>.Node node)
        {
            IntervalTree<T0, T1>.Node left = node.Left;
            IntervalTree<T0, T1>.Node child = left.GetRight();
            node.Left = child;
            IntervalTree<T0, T1>.Node.UpdateMaxEnd(node);
            IntervalTree<T0, T1>.Node parent = node.parent;
            if (child != null)
                child.parent = node;
            left.SetRight(node);
            IntervalTree<T0, T1>.Node.UpdateMaxEnd(left);
            node.parent = left;
            if (parent != null)
            {
                if (parent.Left == node)
                    parent.Left = left;
                else
                    parent.SetRight(left);
            }
            left.parent = parent;
            return left;
        }

        /// <summary>
        /// Exchanges only the payload (interval, value, entries). Links, height and maxEnd stay
        /// with each node, so each node's cached maxEnd still reflects its old interval until
        /// UpdateMaxEnd runs.
        /// </summary>
        private void SwapContents(IntervalTree<T0, T1>.Node other)
        {
            Interval<T0> interval = this.GetInterval();
            T1 value = this.GetValue();
            List<KeyValuePair<T0, T1>> entries = this.GetEntries();
            this.SetInterval(other.GetInterval());
            this.SetValue(other.GetValue());
            this.SetEntries(other.GetEntries());
            other.SetInterval(interval);
            other.SetValue(value);
            other.SetEntries(entries);
        }
    }

    /// <summary>
    /// Orders KeyValuePair items by key alone, in reverse of the wrapped comparer; the items
    /// themselves are never compared.
    /// </summary>
    private sealed class DescendingComparer<TKey, TItem> : IComparer<KeyValuePair<TKey, TItem>>
    {
        private IComparer<TKey> keyComparer;

        public DescendingComparer(IComparer<TKey> keyComparer)
        {
            this.keyComparer = keyComparer;
        }

        public int Compare(KeyValuePair<TKey, TItem> x, KeyValuePair<TKey, TItem> y)
        {
            // Negates the key comparison. Example: for keys 3 and 5 the inner comparer returns a
            // negative value, so this returns a positive one and 5 sorts before 3.
            return -1 * this.keyComparer.Compare(x.Key, y.Key);
        }

        /// <summary>
        /// Two instances are equal when their wrapped key comparers are equal under object.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IntervalTree<T0, T1>.DescendingComparer<TKey, TItem>)
            {
                return object.Equals(this.keyComparer, ((IntervalTree<T0, T1>.DescendingComparer<TKey, TItem>)obj).keyComparer);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.keyComparer.GetHashCode();
        }
    }

    /// <summary>
    /// Callback that Traverse invokes once per node, with the node's distance from the starting
    /// node.
    /// </summary>
    private delegate void NodeVisitor<TNode>(TNode node, int depth);

    public static class ComparerFactory
    {
        /// <summary>
        /// Returns Comparer&lt;T0&gt;.Default when T0 implements IComparable&lt;T0&gt; or
        /// IComparable. Otherwise it throws InvalidOperationException with a message built from the
        /// type's full name.
        /// </summary>
        public static IComparer<T0> CreateComparer()
        {
            if (typeof(IComparable<T0>).IsAssignableFrom(typeof(T0)) || typeof(IComparable).IsAssignableFrom(typeof(T0)))
            {
                return Comparer<T0>.Default;
            }
            else
            {
                throw new InvalidOperationException(string.Format(StringResolver.GetString(2036263080), (object)typeof(T0).FullName));
            }
        }
    }
}
