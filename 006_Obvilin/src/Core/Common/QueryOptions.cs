using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

/// <summary>
/// Timings of one unit of work, kept as a tree of named scopes: a scope measures from its start
/// until it is ended or disposed. Describe lists the measured scopes.
/// </summary>
public class QueryOptions
{
    private readonly TimingScope _root = new TimingScope("root");

    public TimingScope Root() => _root;

    /// <summary>
    /// "name=12ms" for each scope under the root, separated by "; "; nested scopes follow their
    /// parent in parentheses when nested is true.
    /// </summary>
    public string Describe(bool nested)
    {
        var sb = new StringBuilder();
        _root.DescribeChildren(sb, nested);
        return sb.ToString();
    }

    public sealed class TimingScope : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly List<TimingScope> _children = new List<TimingScope>();
        private TimeSpan? _elapsed;

        public TimingScope(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public TimingScope StartChild(string name)
        {
            var child = new TimingScope(name);
            lock (_children)
            {
                _children.Add(child);
            }
            return child;
        }

        public TimingScope Begin(string name) => StartChild(name);

        public TimeSpan Elapsed() => _elapsed ?? _stopwatch.Elapsed;

        public void End()
        {
            _elapsed ??= _stopwatch.Elapsed;
        }

        public void Dispose() => End();

        internal void DescribeChildren(StringBuilder sb, bool nested)
        {
            lock (_children)
            {
                for (int i = 0; i < _children.Count; i++)
                {
                    var child = _children[i];
                    sb.Append(i == 0 ? "" : "; ").Append(child.Name).Append('=').Append((long)child.Elapsed().TotalMilliseconds).Append("ms");
                    if (nested && child._children.Count > 0)
                    {
                        sb.Append(" (");
                        child.DescribeChildren(sb, nested);
                        sb.Append(')');
                    }
                }
            }
        }
    }
}
