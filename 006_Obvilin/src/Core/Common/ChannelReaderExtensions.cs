/*
 * Lets async code read a channel as an async stream, and lets callers wait for a signal that
 * either another caller sends or a timer supplies. It also keeps a process-wide table of
 * predicates that decide whether an exception counts as expected. ReadAllAsync registers a
 * cancellation predicate with ExpectedExceptionManager for as long as its enumeration runs, and
 * removes it when the enumeration ends. TimeoutTrigger gives each waiter its own completion
 * source. That source is completed by whichever comes first: the shared trigger source or a delay.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Obvilin.Core.Common
{
	public static class ChannelReaderExtensions
	{
		public static async IAsyncEnumerable<T> ReadAllAsync<T>(
			this ChannelReader<T> channelReader,
			[EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			// The predicate has no token, so while this enumeration is active IsExpectedException
			// treats every OperationCanceledException as expected. Disposing the handle removes
			// it, and that also happens when the consumer stops enumerating early.
			using (ExpectedExceptionManager.Expect(new ExpectedExceptionManager.ExpectedCancellationExceptions(null)))
			{
				// WaitToReadAsync returns false only once the writer has completed and the buffer
				// is empty, which ends the stream. The inner TryRead loop drains every buffered
				// item before waiting again.
				while (await channelReader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
				{
					while (channelReader.TryRead(out var message))
					{
						yield return message;
					}
				}
			}
		}
	}

	/// <summary>
	/// A trigger that may be triggered by multiple concurrent threads at the same time, but only the first going through.
	/// Meant to be used from asynchronous contexts.
	/// </summary>
	public class TimeoutTrigger
	{
		private readonly object _lock = new object();
		private TaskCompletionSource<bool> _currentTaskCompletionSource = MakeTaskCompletionSource();

		static TaskCompletionSource<bool> MakeTaskCompletionSource() =>
			new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

		public void Trigger()
		{
			lock (_lock)
			{
				var oldCompletion = _currentTaskCompletionSource;
				// The fresh source is swapped in before the old one is completed. Waiters that
				// register afterwards therefore wait for the next Trigger instead of seeing this
				// one as already fired.
				_currentTaskCompletionSource = MakeTaskCompletionSource();
				oldCompletion.TrySetResult(true);
			}
		}

		/// <summary>
		/// Returns a task that completes when either "any other thread calls <c>Trigger</c>", or
		/// after <paramref name="timeout"/>.
		/// </summary>
		public Task WaitForTriggerOrTimeout(TimeSpan timeout)
		{
			// Zero or negative timeouts are rejected, for example TimeSpan.Zero throws.
			if (timeout.TotalSeconds <= 0)
				throw new ArgumentOutOfRangeException(nameof(timeout));

			var localTaskCompletionSource = MakeTaskCompletionSource();
			// Taking the lock fixes which shared source the continuation attaches to, so a
			// concurrent Trigger either completes that source or only affects later waiters.
			lock (_lock)
			{
				// This one always fires.
				Task.Delay(timeout).ContinueWith(_ =>
				{
					// False marks a timeout and true marks a trigger. Whichever continuation runs
					// second finds the task already completed, and its TrySetResult does nothing.
					localTaskCompletionSource.TrySetResult(false);
				});

				// This one only if there isn't already a newer one.
				_currentTaskCompletionSource.Task.ContinueWith(_ =>
				{
					localTaskCompletionSource.TrySetResult(true);
				});
			}

			return localTaskCompletionSource.Task;
		}
	}

	internal static class ExpectedExceptionManager
	{
		public class ExpectedCancellationExceptions : IExpectedException
		{
			private readonly CancellationToken? _onlyToken;

			public ExpectedCancellationExceptions(CancellationToken? onlyToken)
			{
				_onlyToken = onlyToken;
			}

			public bool IsExpected(Exception ex)
			{
				// With no token any cancellation matches; with a token, only exceptions carrying
				// that exact token match.
				if (ex is OperationCanceledException oce)
					return _onlyToken.HasValue ? oce.CancellationToken == _onlyToken.GetValueOrDefault() : true;

				return false;
			}
		}

		public interface IExpectedException
		{
			bool IsExpected(Exception ex);
		}

		private static readonly Dictionary<Guid, IExpectedException> _expectedHandlers = new Dictionary<Guid, IExpectedException>();
		private static readonly object _lock = new object();

		public static IDisposable Expect(IExpectedException ex)
		{
			lock (_lock)
			{
				// A fresh Guid per registration lets identical predicates be registered and
				// removed independently of each other.
				var id = Guid.NewGuid();
				_expectedHandlers[id] = ex;
				return new Disposable(() =>
				{
					lock (_lock)
						_expectedHandlers.Remove(id);
				});
			}
		}

		public static bool IsExpectedException(Exception ex)
		{
			// If any predicate throws, the catch makes the whole check report false, even when a
			// later handler would have matched.
			try
			{
				lock (_lock)
				{
					foreach (var (msgID, handler) in _expectedHandlers)
						if (handler.IsExpected(ex))
							return true;
				}
			}
			catch { }

			return false;
		}

		class Disposable : IDisposable
		{
			private Action _whenDisposing;

			public Disposable(Action whenDisposing)
			{
				_whenDisposing = whenDisposing;
			}

			public void Dispose()
			{
				// Exchange clears the action before running it, so the removal runs at most once
				// even if Dispose is called repeatedly or concurrently.
				Interlocked.Exchange(ref _whenDisposing, null)?.Invoke();
			}
		}
	}
}
