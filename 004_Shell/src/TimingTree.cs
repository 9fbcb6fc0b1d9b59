/*
 * Records a tree of nested elapsed-time scopes and renders it as indented text. A scope holds only
 * its index and a reference to its tree. The tree keeps names and child lists in lists indexed by
 * that number, with index 0 for the root made by the constructor. Each scope's timer starts when
 * the scope is built and runs until Freeze or Dispose fixes the reading. Dump walks depth-first
 * from the root, showing live times for scopes not yet frozen.
 */
using Microsoft.Extensions.ObjectPool;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

public sealed class TimingTree
{
    private static readonly ObjectPool<StringBuilder> BuilderPool = ObjectPoolProviderExtensions.CreateStringBuilderPool(new DefaultObjectPoolProvider(), 120, 800);

    /// <summary>
    /// The root owns index 0, so the first child created gets 1.
    /// </summary>
    private short nextIndex = 1;
    /// <summary>
    /// children[i] and names[i] both describe scope i, so each list must grow by one entry per new
    /// scope.
    /// </summary>
    private readonly List<List<TimingScope>> children = new List<List<TimingScope>>();
    private readonly List<string> names = new List<string>();
    private readonly TimingScope root;

    public TimingTree()
    {
        root = new TimingScope(0, 0, this);
        names.Add(StringTable.Lookup(-274368016));
        children.Add(new List<TimingScope>());
    }

    private TimingScope CreateScope(short parentIndex, string name)
    {
        var index = nextIndex++;

        names.Add(name);

        var scope = new TimingScope(parentIndex, index, this);
        children[parentIndex].Add(scope);
        // Adding the new scope's empty list keeps children.Count equal to nextIndex. After the
        // first AddChild, for example, index 1 has a name and a list of its own.
        children.Add(new List<TimingScope>());

        return scope;
    }

    public string Dump(bool compact)
    {
        // A pooled builder may still hold text from an earlier use, hence the Clear. The builder
        // goes back to the pool only after ToString has copied its text out.
        var builder = BuilderPool.Get();
        builder.Clear();

        if (!compact)
            builder.AppendLine();

        Append(0, GetRoot(), string.Empty, builder);

        var result = builder.ToString();
        BuilderPool.Return(builder);
        return result;
    }

    public TimingScope GetRoot()
    {
        return root;
    }

    /// <summary>
    /// Writes one line of the form name=elapsed, then recurses into the children in the order they
    /// were added, each with a longer indent.
    /// </summary>
    private void Append(short id, TimingScope scope, string indent, StringBuilder builder)
    {
        var name = names[id];

        builder.Append(indent);
        builder.Append(name);
        builder.Append('=');

        var elapsed = scope.GetElapsed();
        builder.Append(elapsed);

        var scopeChildren = children[id];
        if (scopeChildren.Count > 0)
        {
            builder.AppendLine(StringTable.Lookup(-274436913));
            foreach (var child in scopeChildren)
                Append(child.GetIndex(), child, indent + StringTable.Lookup(-274408991), builder);
        }
        else
        {
            builder.AppendLine();
        }
    }

    /// <summary>
    /// A class, so the scope the caller freezes is the one the tree holds and Dump shows its
    /// frozen time.
    /// </summary>
    public sealed class TimingScope : IDisposable
    {
        private readonly short parentIndex;
        private readonly short index;
        private readonly TimingTree tree;
        private readonly ElapsedTimer clock;
        private TimeSpan? frozenElapsed;

        public TimingScope(short parentIndex, short index, TimingTree tree)
        {
            frozenElapsed = null;
            this.parentIndex = parentIndex;
            this.index = index;
            this.tree = tree;
            clock = ElapsedTimer.StartNew();
        }

        public void Dispose()
        {
            Freeze();
        }

        public short GetIndex()
        {
            return index;
        }

        public TimeSpan GetElapsed()
        {
            // A frozen reading takes priority over the live clock. Calling Freeze again replaces
            // it with a later reading.
            return frozenElapsed ?? clock.Elapsed();
        }

        public TimingScope AddChild(string name)
        {
            return tree.CreateScope(index, name);
        }

        public void Freeze()
        {
            frozenElapsed = clock.Elapsed();
        }
    }

    private sealed class StopwatchPoolPolicy : PooledObjectPolicy<Stopwatch>
    {
        public override Stopwatch Create()
        {
            return new Stopwatch();
        }

        public override bool Return(Stopwatch obj)
        {
            // Resetting the stopwatch means a reused one starts from zero, and returning true
            // keeps it in the pool.
            obj.Reset();
            return true;
        }
    }
}
