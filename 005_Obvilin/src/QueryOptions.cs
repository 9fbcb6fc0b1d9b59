using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// A tree of named timings for one piece of work: the root scope runs from creation, and each
/// child scope from its start until it ends.
/// </summary>
public sealed class QueryOptions
{
    private readonly TimingScope root;

    public QueryOptions()
    {
        root = new TimingScope("total");
    }

    public TimingScope Root() => root;

    /// <summary>
    /// Lists every scope with its elapsed time; with full set, nested scopes are indented.
    /// </summary>
    public string Describe(bool full)
    {
        var builder = new StringBuilder();
        root.Describe(builder, full ? 0 : -1);
        return builder.ToString();
    }

    public sealed class TimingScope : IDisposable
    {
        private readonly string name;
        private readonly ElapsedTimer timer;
        private readonly List<TimingScope> children = new List<TimingScope>();
        private TimeSpan? elapsed;

        public TimingScope(string name)
        {
            this.name = name;
            timer = ElapsedTimer.StartNew();
        }

        public TimingScope StartChild(string childName)
        {
            var child = new TimingScope(childName);
            lock (children)
            {
                children.Add(child);
            }
            return child;
        }

        public TimingScope Begin(string childName) => StartChild(childName);

        public void End()
        {
            elapsed ??= timer.Elapsed();
        }

        public void Dispose() => End();

        public TimeSpan Elapsed() => elapsed ?? timer.Elapsed();

        internal void Describe(StringBuilder builder, int depth)
        {
            builder.Append(' ', Math.Max(depth, 0) * 2).Append(name).Append('=').Append(Elapsed()).Append(depth < 0 ? "; " : Environment.NewLine);
            foreach (var child in children.ToArray())
            {
                child.Describe(builder, depth < 0 ? -1 : depth + 1);
            }
        }
    }
}
