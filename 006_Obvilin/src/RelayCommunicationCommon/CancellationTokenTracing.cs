/*
 * Attaches names to cancellation token sources and reports them to a caller-supplied callback when
 * a source is cancelled. InitializeTracer stores the callback and builds a reflection getter that
 * reads a token's source, so names can be noted on either a token or a source. Each source's names
 * live in a trace box held in a weak table. Until InitializeTracer runs, noting a name does
 * nothing.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Obvilin.RelayCommunicationCommon
{
    public static class CancellationTokenTracing
    {
        /// <summary>
        /// ConditionalWeakTable does not keep its keys alive, so tracking a source never stops it
        /// from being collected.
        /// </summary>
        static readonly ConditionalWeakTable<CancellationTokenSource, CancellationTokenSourceTraceBox> _info =
            new ConditionalWeakTable<CancellationTokenSource, CancellationTokenSourceTraceBox>();

        private static Func<CancellationToken, CancellationTokenSource> _sourceGetter;

        private static CancellationTokenSourceTracer _tracer;

        static readonly object _lock = new object();

        public static void InitializeTracer(Action<(ImmutableList<string> firingNames, ImmutableList<string> previouslyFiredNames)> tracer)
        {
            InitializeTracer(new CancellationTokenSourceTracer(tracer));
        }

        private static void InitializeTracer(CancellationTokenSourceTracer tracer)
        {
            lock (_lock)
            {
                _tracer = tracer;

                // Takes the first non-public instance field of type CancellationTokenSource; First
                // throws if no such field exists.
                FieldInfo field = typeof(CancellationToken).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                                                           .First(fi => fi.FieldType == typeof(CancellationTokenSource));
                // Yields null for a token with no source, such as a default token, and the token
                // overload then skips it.
                _sourceGetter = (CancellationToken ct) => field.GetValue(ct) as CancellationTokenSource;
            }
        }

        public static void NameNote(this CancellationTokenSource cts, string name)
        {
            if (_tracer == null)
                return;

            lock (_lock)
            {
                // Doing the lookup and the Add under one lock stops two callers naming the same
                // new source from both adding, which would throw on the duplicate key.
                if (_info.TryGetValue(cts, out var info))
                {
                    info.AddName(name);
                }
                else
                {
                    CancellationTokenSourceTraceBox traceBox = new CancellationTokenSourceTraceBox(cts, name, _tracer);
                    _info.Add(cts, traceBox);
                }
            }
        }

        public static void NameNote(this CancellationToken token, string name)
        {
            if (_tracer == null) 
                return;

            var source = _sourceGetter(token);
            if (source != null)
            {
                source.NameNote(name);
            }
        }

        private class CancellationTokenSourceTraceBox
        {
            private readonly object _lock = new object();

            public CancellationTokenSource CancellationTokenSource { get; }

            public string Name { get; }

            public CancellationTokenSourceTracer Tracer { get; }

            private ImmutableList<string> _additionalNames = ImmutableList<string>.Empty;

            public CancellationTokenSourceTraceBox(CancellationTokenSource cancellationTokenSource, string name, CancellationTokenSourceTracer tracer)
            {
                this.CancellationTokenSource = cancellationTokenSource;
                this.Name = name;
                this.Tracer = tracer;
                // If the source is already cancelled, Register runs the callback at once, so only
                // the first name is reported.
                this.CancellationTokenSource.Token.Register(() =>
                {
                    lock (_lock)
                    {
                        // This flag is set under the same lock as AddName, so each name is either
                        // in the firing list or traced on its own.
                        _hasFired = true; 
                        Tracer.Trace(firingNames: ImmutableList.Create(Name).AddRange(_additionalNames), previouslyFiredNames: ImmutableList<string>.Empty);
                    }
                });
            }

            private bool _hasFired;

            public void AddName(string name)
            {
                lock (_lock)
                {
                    if (_hasFired)
                    {
                        // For example, with "A" and "B" fired, adding "C" traces firing [C] and
                        // previous [A, B]. "C" is not stored, so a later "D" also lists only [A,
                        // B].
                        Tracer.Trace(firingNames: ImmutableList.Create(name), previouslyFiredNames: ImmutableList.Create(Name).AddRange(_additionalNames));
                    }
                    else
                    {
                        _additionalNames = _additionalNames.Add(name);
                    }
                }
            }
        }

        private class CancellationTokenSourceTracer
        {
            private readonly Action<(ImmutableList<string> firingNames, ImmutableList<string> previouslyFiredNames)> _tracer;

            public CancellationTokenSourceTracer(Action<(ImmutableList<string> firingNames, ImmutableList<string> previouslyFiredNames)> tracer)
            {
                _tracer = tracer;
            }

            public void Trace(ImmutableList<string> firingNames, ImmutableList<string> previouslyFiredNames)
            {
                _tracer.Invoke((firingNames, previouslyFiredNames));
            }
        }
    }
}
