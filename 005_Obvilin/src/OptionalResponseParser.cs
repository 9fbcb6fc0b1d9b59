/*
 * Runs an HTTP request with retries paced by the delays from DelayPolicy: each attempt takes the
 * next delay, and the attempt with no delay left is the last, so two delays allow three attempts.
 * The first ExecuteAsync lets a handler turn a response or a filtered exception into an ApiResult;
 * the second hands responses to a handler and can resend GET requests to an absolute URI read from
 * a response header. A null handler result or an exception is logged and retried while delays
 * remain, and null is returned once they run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

#nullable enable

internal sealed partial class OptionalResponseParser
{
	private HttpClient httpClient;
	private readonly DelayPolicy delayPolicy;
	private readonly ILogger? logger;

	public OptionalResponseParser(HttpClient httpClient, DelayPolicy delayPolicy, ILogger? logger)
	{
		this.httpClient = httpClient;
		this.delayPolicy = delayPolicy;
		this.logger = logger;
	}

	public async Task<ApiResult<TResponse>?> ExecuteAsync<TResponse>(Func<HttpRequestMessage> requestFactory, bool allowRetry, Func<Exception, RetryDecision> errorFilter, Func<HttpResponseMessage?, Exception?, Task<ApiResult<TResponse>?>> responseHandler) where TResponse : class
	{
		// A fresh queue per call, so each call gets the policy's full schedule.
		var delayQueue = new Queue<TimeSpan>(delayPolicy.GetRetryDelays());

		while (true)
		{
			var hasDelay = false;
			TimeSpan? currentDelay = null;

			if (delayQueue.TryPeek(out _))
			{
				currentDelay = delayQueue.Dequeue();
				hasDelay = true;
			}

			Exception? lastError = null;

			try
			{
				// A new request per attempt, since HttpClient refuses to send one
				// HttpRequestMessage twice.
				var request = requestFactory();
				var response = await httpClient.SendAsync(request);
				var result = await responseHandler(response, null);

				if (result is null)
				{
					logger?.LogWarning(StringTable.GetPropertyName(-1584578644));

					// A null result while delays remain falls through to the wait below and
					// retries.
					if (!hasDelay)
					{
						return null;
					}
				}
				else
				{
					return result;
				}
			}
			catch (Exception exception)
			{
				lastError = exception;
			}

			if (lastError is not null)
			{
				// With allowRetry false the handler sees every error the filter marks Handle; with
				// it true, only errors on attempts that still have a delay, so an error on the
				// last attempt is logged and yields null.
				if ((!allowRetry || hasDelay) && errorFilter(lastError) == RetryDecision.Handle)
				{
					var handledResult = await responseHandler(null, lastError);

					if (handledResult is not null)
					{
						return handledResult;
					}

					logger?.LogWarning(StringTable.GetPropertyName(-1584578644));

					if (!hasDelay)
					{
						return null;
					}
				}

				logger?.LogWarning(lastError, string.Empty);
			}

			if (currentDelay is null)
			{
				return null;
			}

			await Task.Delay(currentDelay.Value);
		}
	}

	public async Task<TResponse?> ExecuteAsync<TResponse>(Func<HttpRequestMessage> requestFactory, Func<HttpResponseMessage, Task<TResponse?>> responseHandler, bool followRedirects, HttpCompletionOption? completionOption, CancellationToken cancellationToken) where TResponse : class
	{
		var delayQueue = new Queue<TimeSpan>(delayPolicy.GetRetryDelays());
		Uri? redirectUri = null;

		while (true)
		{
			var hasDelay = false;
			TimeSpan? currentDelay = null;

			if (delayQueue.TryPeek(out _))
			{
				currentDelay = delayQueue.Dequeue();
				hasDelay = true;
			}

			try
			{
				var request = requestFactory();

				if (followRedirects &&
					request.Method == HttpMethod.Get &&
					redirectUri is not null)
				{
					request.RequestUri = redirectUri;
				}

				// A null completionOption becomes ResponseContentRead, the enum's default.
				var response = await httpClient.SendAsync(request, completionOption.GetValueOrDefault(), cancellationToken);

				// For GET requests, a header holding an absolute URI causes an immediate resend
				// without calling the handler.
				if (followRedirects &&
					request.Method == HttpMethod.Get &&
					response.Headers.TryGetValues(StringTable.GetPropertyName(-1584578631), out var headerValue))
				{
					var location = headerValue?.FirstOrDefault();

					if (location is not null &&
						Uri.TryCreate(location, UriKind.Absolute, out var proposedUri) &&
						proposedUri is not null)
					{
						redirectUri = proposedUri;

						// The delay taken this round is put back at the front, so a redirect does
						// not use up a retry: with delays 1s and 2s, a redirect on the first
						// attempt leaves both queued.
						if (currentDelay is not null)
						{
							var value = currentDelay.Value;
							var previousValues = delayQueue.ToArray();
							delayQueue = new Queue<TimeSpan>(previousValues.Prepend(value));
						}

						continue;
					}
				}
				
				var result = await responseHandler(response);

				if (result is null)
				{
					logger?.LogWarning(StringTable.GetPropertyName(-1584578644));

					if (!hasDelay)
					{
						return default;
					}
				}
				else
				{
					return result;
				}
			}
			catch (Exception exception)
			{
				// Exceptions, including ones from the handler, are only logged; the loop retries
				// if a delay remains.
				logger?.LogWarning(exception, string.Empty);
			}

			if (currentDelay is not null)
			{
				var value = currentDelay.Value;
				await Task.Delay(value);
			}
			else
			{
				return default;
			}
		}
	}

	/// <summary>
	/// Wraps a copy of a struct value in a class instance.
	/// </summary>
	private sealed class BoxedValue<T> where T : struct
	{
		private readonly T boxedValue;

		public BoxedValue(T value)
		{
			boxedValue = value;
		}

		public T Get()
		{
			return boxedValue;
		}
	}

	/// <summary>
	/// Holds either a value or an exception, chosen by the constructor; the other field stays null.
	/// </summary>
	public sealed class ApiResult<T> where T : class
	{
		private readonly T? value;
		private readonly Exception? error;

		public ApiResult(T value)
		{
			this.value = value;
			error = null;
		}

		public ApiResult(Exception error)
		{
			value = default;
			this.error = error;
		}

		public T? GetValue()
		{
			return value;
		}

		public Exception? GetError()
		{
			return error;
		}
	}
}
