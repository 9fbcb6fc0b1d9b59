using System;
using System.Threading;

/// <summary>
/// Marks, for the current thread, the exceptions a piece of code expects, until the returned
/// scope is disposed; ShouldSuppress tells whether an exception is one of them.
/// </summary>
internal static class ExceptionSuppression
{
    private static readonly AsyncLocal<IExceptionFilter> current = new AsyncLocal<IExceptionFilter>();

    public interface IExceptionFilter
    {
        bool ShouldSuppress(Exception exception);
    }

    public static IDisposable Suppress(IExceptionFilter filter)
    {
        var previous = current.Value;
        current.Value = filter;
        return new Scope(previous);
    }

    public static bool ShouldSuppress(Exception exception) => current.Value?.ShouldSuppress(exception) ?? false;

    private sealed class Scope : IDisposable
    {
        private readonly IExceptionFilter previous;

        public Scope(IExceptionFilter previous)
        {
            this.previous = previous;
        }

        public void Dispose() => current.Value = previous;
    }
}
