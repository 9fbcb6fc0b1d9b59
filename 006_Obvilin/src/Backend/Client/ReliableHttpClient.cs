/*
 * Sends HTTP requests repeatedly until a caller-supplied extractor accepts a response or the retry
 * policy's delays run out. Each send copies the policy's delays into a queue. Every loop pass
 * takes one delay, makes an attempt and waits that delay before the next, so the final attempt is
 * the one made after the queue empties. A null extractor result means retry, and null (or the
 * failure value) is returned once attempts are exhausted. The struct overload reuses the
 * reference-type overload, boxing values so that null can still signal retry.
 */
namespace Obvilin.Backend.Client
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;

    internal class ReliableHttpClient
    {
        private HttpClient _httpClient;
        private readonly IRetryPolicy _retryPolicy;
        private readonly ILogger _logger;

        /// <summary>
        /// Returned by the exception handler: ShouldRetry logs and moves on, while
        /// ShouldBeTreatedAsResponse passes the exception to the extractor.
        /// </summary>
        public enum ExceptionTreatment { ShouldRetry, ShouldBeTreatedAsResponse }

        /// <summary>
        /// Holds either a response or an exception; each constructor leaves the other member null.
        /// </summary>
        public class PossibleResponse<TResponse> where TResponse : class
        {
            public PossibleResponse(TResponse response)
            {
                this.Response = response;
                this.Exception = null;
            }

            public PossibleResponse(Exception exception)
            {
                this.Response = null;
                this.Exception = exception;
            }

            public TResponse Response { get; }

            public Exception Exception { get; }
        }

        public ReliableHttpClient(HttpClient httpClient, IRetryPolicy retryPolicy, ILogger logger)
        {
            this._httpClient = httpClient;
            this._retryPolicy = retryPolicy;
            this._logger = logger;
        }

        /// <summary>
        /// messageCreator is called on every attempt, so each send gets a new HttpRequestMessage.
        /// </summary>
        public async Task<PossibleResponse<TResponse>> TrySendWithRetries<TResponse>(Func<HttpRequestMessage> messageCreator, bool handleOnlyLastException, Func<Exception, ExceptionTreatment> exceptionHandler, Func<HttpResponseMessage, Exception, Task<PossibleResponse<TResponse>>> extractValidResponse) where TResponse : class
        {
            var retries = new Queue<TimeSpan>(this._retryPolicy.GetRetries());

            while (true)
            {
                var retriesLeft = false;
                TimeSpan? delay = null;
                // Once the queue is empty, delay stays null and retriesLeft stays false, marking
                // this attempt as the last.
                if (retries.TryPeek(out var _))
                {
                    delay = retries.Dequeue();
                    retriesLeft = true;
                }

                try
                {
                    var request = messageCreator();
                    var message = await this._httpClient.SendAsync(request);
                    var response = await extractValidResponse(message, null);
                    if (response == null)
                    {
                        this._logger?.LogWarning("Should retry");
                        if (!retriesLeft)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    bool retriesExhausted = retriesLeft == false;
                    // With handleOnlyLastException false, every exception reaches the handler;
                    // with it true, only the exception from the last attempt does, and earlier
                    // ones are just logged and retried.
                    if (handleOnlyLastException == false || handleOnlyLastException == retriesExhausted)
                    {
                        if (exceptionHandler(ex) == ExceptionTreatment.ShouldBeTreatedAsResponse)
                        {
                            // The extractor receives a null message and the exception, and may
                            // turn the exception into a response.
                            var response = await extractValidResponse(null, ex);
                            if (response == null)
                            {
                                this._logger?.LogWarning("Should retry");
                                if (retriesLeft == false)
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return response;
                            }
                        }
                    }

                    // Reached whenever the exception was not turned into a response, including
                    // when the extractor returned null with retries left.
                    this._logger?.LogWarning(ex, "");
                }

                if (delay.HasValue)
                {
                    await Task.Delay(delay.Value);
                }
                else
                {
                    // Only reached after an exception on the last attempt that produced no
                    // response.
                    return null;
                }
            }
        }

        /// <summary>
        /// In this simpler variant every exception is logged and retried, and the extractor only
        /// ever sees real responses.
        /// </summary>
        public async Task<TResponse> TrySendWithRetries<TResponse>(Func<HttpRequestMessage> messageCreator, Func<HttpResponseMessage, Task<TResponse>> extractValidResponse) where TResponse : class
        {
            var retries = new Queue<TimeSpan>(this._retryPolicy.GetRetries());

            while (true)
            {
                var retriesLeft = false;
                TimeSpan? delay = null;
                if (retries.TryPeek(out var _))
                {
                    delay = retries.Dequeue();
                    retriesLeft = true;
                }

                try
                {
                    var request = messageCreator();
                    var message = await this._httpClient.SendAsync(request);
                    var response = await extractValidResponse(message);
                    if (response == null)
                    {
                        this._logger?.LogWarning("Should retry");
                        if (!retriesLeft)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    this._logger?.LogWarning(ex, "");
                }

                if (delay.HasValue)
                {
                    await Task.Delay(delay.Value);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Wraps a struct in a class so the reference-type overload can use null to mean retry.
        /// </summary>
        private class Box<T> where T : struct
        {
            public Box(T value)
            {
                this.Value = value;
            }

            public T Value { get; }
        }

        public async Task<TResponse> TrySendWithRetries<TResponse>(Func<HttpRequestMessage> messageCreator, Func<HttpResponseMessage, Task<TResponse>> extractValidResponse, TResponse failure) where TResponse : struct, IEquatable<TResponse>
        {
            var box = await this.TrySendWithRetries(messageCreator, async message =>
            {
                var value = await extractValidResponse(message);
                // A value equal to failure becomes null, asking for another attempt; for example,
                // with bool and failure false, a false result retries and a true result returns at
                // once.
                if (value.Equals(failure))
                {
                    return null;
                }
                return new Box<TResponse>(value);
            });

            if (box == null)
            {
                // Attempts ran out without a non-failure value.
                return failure;
            }

            return box.Value;
        }
    }
}
