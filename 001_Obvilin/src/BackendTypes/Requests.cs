/*
 * Sends JSON POST requests to a backend server and returns each reply as a Task of the
 * deserialized response type; the Account, Blacklist and License classes supply the endpoint
 * paths. Log lines go to a logger installed by SetLogger, or wait in a bounded backlog until one
 * is installed. SetGlobalSecurityProtocol and EnableWindowsServer2003Mode change process-wide
 * ServicePointManager settings, so they affect every later HTTP connection and belong before the
 * first request. RetryLogic wraps any task-producing call and runs it again after each pause of a
 * chosen pattern, until it succeeds or the pattern is used up.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Obvilin.BackendTypes
{
    public static class Requests
    {
        /// <summary>
        /// Becomes true once EnableWindowsServer2003Mode has run, and nothing in this class resets
        /// it. SetGlobalSecurityProtocol reads it to choose TLS 1.0.
        /// </summary>
        public static bool IsInWindowsServer2003Mode => _isInWindowsServer2003Mode;

        private static bool _isInWindowsServer2003Mode = false;

        public enum LogType
        {
            Detail,
            Exception
        }

        /// <summary>
        /// Null until SetLogger is called; while it is null, LogOrBackLog queues entries instead of
        /// writing them.
        /// </summary>
        private static Action<string, LogType> _logger = null;

        const int backLoggedCapacity = 50;
        /// <summary>
        /// Oldest-first queue of entries recorded before a logger exists, each with the local time
        /// it was recorded. LogOrBackLog trims it to the newest backLoggedCapacity entries.
        /// </summary>
        static readonly List<Tuple<string, LogType, DateTime>> _backLoggedLogs = new List<Tuple<string, LogType, DateTime>>(backLoggedCapacity);


        /// <summary>
        /// Call this once after logger has been created
        /// </summary>
        public static void SetLogger(Action<string, LogType> logger)
        {
            _logger = logger;

            // Replays the queued entries in recording order, prefixing each with its original
            // time, then empties the queue so each entry is written only once.
            if (_backLoggedLogs.Any())
            {
                foreach (var i in _backLoggedLogs)
                {
                    _logger($"backlogged (recorded at local time {i.Item3}): {i.Item1}", i.Item2);
                }
                _backLoggedLogs.Clear();
            }
        }

        ///<summary>
        ///Returns exception to report
        ///</summary>
        private static object PickExceptionToLog(object exc)
        {
            // Recurses into the first inner exception of each AggregateException until it reaches
            // one that is not an aggregate. For example, an aggregate wrapping an aggregate of an
            // IOException and a TimeoutException yields the IOException. An aggregate with no
            // inner exceptions yields null.
            if (exc is AggregateException)
            {
                var innerEx = (exc as AggregateException).InnerExceptions;
                // Select is lazy, so FirstOrDefault recurses into the first inner exception only.
                var inner = innerEx.Select(innerException => PickExceptionToLog(innerException)).FirstOrDefault();
                return inner;
            }

            return exc;
        }

        private static void LogOrBackLog(string str, LogType logType)
        {
            if (_logger != null)
            {
                _logger(str, logType);
            }
            else
            {
                // The time stamp is taken at recording so that the replay in SetLogger can show
                // when the entry happened.
                _backLoggedLogs.Add(new Tuple<string, LogType, DateTime>(str, logType, DateTime.Now));
                // Trims after adding, so the list briefly holds capacity + 1 entries. For example,
                // adding the 51st entry evicts the oldest, leaving the 50 newest.
                if (_backLoggedLogs.Count > backLoggedCapacity)
                {
                    _backLoggedLogs.RemoveAt(0);
                }
            }
        }

        private static void LogDetail(string str)
        {
            LogOrBackLog(str, LogType.Detail);
        }

        ///<summary>
        /// Picks one inner exception from a chained exception to log, if possible
        ///</summary>
        private static void LogException(string str, Exception exc)
        {
            // The chosen exception is concatenated through its ToString, so the log holds its
            // type, message and stack trace; a null pick leaves the text after the separator
            // empty.
            string log = str + "; exception: " + PickExceptionToLog(exc);
            LogOrBackLog(log, LogType.Exception);
        }

        // http://stackoverflow.com/a/9453762/25342
        public static bool IsNet45OrNewer()
        {
            // Class "ReflectionContext" exists from .NET 4.5 onwards.
            return Type.GetType("System.Reflection.ReflectionContext", false) != null;
        }

        ///<summary>
        /// Configures execution context to use modern TLS security protocols while
        /// falling back to legacy and platform-independent protocols on
        /// old systems. Supports Windows Server 2003, as SslProtocols.Tls maps to plain TLS 1.0.
        ///</summary>
        public static void SetGlobalSecurityProtocol()
        {
            // Stays false when no branch applies or the TLS 1.2 assignment throws. In that case
            // the platform default is left as it was and nothing is logged.
            bool didSet = false;
            // defaults vary from platform to platform

            // we test the version prior to testing Tls12
            // as we can't detect its presence otherwise
            // (this can't be checked by enum)

            string whichMode = null;

            // Tested before the .NET 4.5 check, so 2003 mode pins TLS 1.0 even on a runtime that
            // knows TLS 1.2.
            if (IsInWindowsServer2003Mode)
            {
                // pin it directly to TLS 1.0 (SslProtocols.Tls)
                // and do not use literal number as they will be platform-specific (cf. identical enum values in remarks for SslProtocols)
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                whichMode = "TLS 1.0";
                didSet = true;
            }
            else if (IsNet45OrNewer())
            {
                try
                {
                    SecurityProtocolType tlsLatest = SecurityProtocolType.Tls12;
                    // Assigning replaces the whole protocol set rather than adding to it, so
                    // afterwards only TLS 1.2 is offered on ServicePointManager connections.
                    ServicePointManager.SecurityProtocol = tlsLatest;
                    whichMode = "TLS 1.2";
                    didSet = true;
                }
                catch
                {
                    // expected on servers lacking TLS 1.2 support
                    // and on pre-.NET 4.5
                }
            }

            if (didSet)
            {
                // Logs both the enum value actually stored and the label of the branch taken.
                LogDetail($"Set SecurityProtocol to {ServicePointManager.SecurityProtocol} {whichMode}");
            }
        }

        public static void EnableWindowsServer2003Mode()
        {
            if (_isInWindowsServer2003Mode)
            {
                // The early return keeps the validation callback from being combined in a second
                // time.
                return; // already enabled; enabling once should enable forever
            }

            _isInWindowsServer2003Mode = true;

            // Runs on each server certificate check. A certificate without policy errors passes;
            // otherwise it passes only when its public key hex string equals the fixed value
            // below, compared case-insensitively.
            System.Net.Security.RemoteCertificateValidationCallback callback = (sender, certificate, chain, errors) =>
            {
                LogDetail($"Validating SSL certificate {certificate}");                

                if (errors == System.Net.Security.SslPolicyErrors.None)
                {
                    LogDetail($"allowing certificate without policy errors");
                    return true;
                }

                // The coalescing below keeps the comparison from throwing if the key string is
                // null, and an empty string never matches.
                string serverPublicKey = certificate.GetPublicKeyString();

                // the certificates made for XP and 2003 mode are with this key
                if ((serverPublicKey ?? "").Equals("3082010A0282010100AD9C6A1F018DF0FDA86A23C88769BB943B99F68169E65988574DB656957C840EC222EBFC3618D22115B4FAD10687D601DF976F55CF7146CC52FD5ED34795B31642354948FD12237DDF97150FC47014F8A1E834CE34003B6B27B0731C87819A2D1F47D49216FF8E74D4BB3A445C5F2D6E3D9AB28608232391F28BF8F5709FDC659CF2E5BAC06132EFF156C37C0435D8859BAA36FEF2EB05EE8910EBE764F3539B32F4C5B3A44191AEFCB13780B5135A4A1F614F3BB0B4AD06E43B780F29ADA3681CB4FD0BF5DE1E7A57EFB3E71CF82CF1A17476DCCF6C17F3BBB076CD9A20DC830E093AA0AF90406EA29E2F65CFAF60C977BBAFD4C94061E4655D22AB4924BF530203010001", StringComparison.OrdinalIgnoreCase))
                {
                    LogDetail("allowing the well known self-signed SHA-1 certificate");
                    return true;
                }

                // The rejection log includes both keys, so a mismatch can be diagnosed from the
                // log alone.
                LogDetail($"not allowing unknown self-signed SHA-1 certificate; public key is {serverPublicKey} and expected public key {"3082010A0282010100AD9C6A1F018DF0FDA86A23C88769BB943B99F68169E65988574DB656957C840EC222EBFC3618D22115B4FAD10687D601DF976F55CF7146CC52FD5ED34795B31642354948FD12237DDF97150FC47014F8A1E834CE34003B6B27B0731C87819A2D1F47D49216FF8E74D4BB3A445C5F2D6E3D9AB28608232391F28BF8F5709FDC659CF2E5BAC06132EFF156C37C0435D8859BAA36FEF2EB05EE8910EBE764F3539B32F4C5B3A44191AEFCB13780B5135A4A1F614F3BB0B4AD06E43B780F29ADA3681CB4FD0BF5DE1E7A57EFB3E71CF82CF1A17476DCCF6C17F3BBB076CD9A20DC830E093AA0AF90406EA29E2F65CFAF60C977BBAFD4C94061E4655D22AB4924BF530203010001"}");
                return false;
            };

            // Delegate.Combine appends this callback after any callback already installed. When a
            // multicast delegate with a return value is invoked, the caller receives the last
            // delegate's result, which is this callback's verdict.
            ServicePointManager.ServerCertificateValidationCallback =
                (System.Net.Security.RemoteCertificateValidationCallback)
                Delegate.Combine(
                    ServicePointManager.ServerCertificateValidationCallback, callback);
        }

        /// <summary>
        /// Posts the request, serialized as JSON, to server + path and returns a task driven by a
        /// TaskCompletionSource. The task completes with the deserialized reply, faults on a
        /// non-success status, a transport error or an unreadable body, and is canceled when the
        /// POST is canceled. Each call creates its own HttpClient.
        /// </summary>
        private static Task<TResponse> MakeRequestAsync<TRequest, TResponse>(string server, string path, TRequest request)
        {
            var client = new HttpClient();
            // A request that outlasts this timeout ends as a canceled task in HttpClient, which
            // reaches the OnlyOnCanceled continuation below.
            client.Timeout = TimeSpan.FromSeconds(50); // timeout "needs to be long for file uploads"

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var taskSource = new TaskCompletionSource<TResponse>();

            var jsonSerializer = new JsonSerializer();
            var stringBuilder = new StringBuilder();
            var jsonTextWriter = new JsonTextWriter(new System.IO.StringWriter(stringBuilder));
            // Uses default Newtonsoft settings and writes into an in-memory buffer; a null request
            // produces the text null.
            jsonSerializer.Serialize(jsonTextWriter, request);
            string requestJson = stringBuilder.ToString();

            // note: no BOM, cf. http://stackoverflow.com/a/7002794/25342
            var requestContent = new StringContent(requestJson);
            // Replacing the header drops the charset parameter that StringContent adds by default,
            // leaving a bare application/json type; the body itself stays UTF-8.
            requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            LogDetail($"request {server}{path} started with payload ({requestJson.Length} bytes)");

            // set up the request
            var httpPost = client.PostAsync(server + path, requestContent);

            // handle request completion
            httpPost.ContinueWith(
                t =>
                {
                    // The three continuations use mutually exclusive options, so exactly one of
                    // them runs for the POST. This one handles a reply of any status, and reading
                    // Result does not block because the task has already completed.
                    var response = httpPost.Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        var statusCode = response.StatusCode;
                        string text = "<unknown>";
                        try
                        {
                            var readingTask = response.Content.ReadAsStringAsync();
                            // Reading the error body is limited to 10 seconds and any failure is
                            // swallowed, so the report falls back to "<unknown>" rather than
                            // losing the status code.
                            if (readingTask.Wait(TimeSpan.FromSeconds(10)))
                            {
                                text = readingTask.Result;
                            }
                        }
                        catch
                        {

                        }
                        // For example, a 404 reply gives "Server exception; response status code:
                        // NotFound (404), text: " followed by the body.
                        var msg = $"Server exception; response status code: {response.StatusCode} ({(int)response.StatusCode}), text: {text}";
                        LogDetail($"request {server}{path} failed: {msg}");
                        taskSource.TrySetException(new Exception(msg));
                        return;
                    }                        

                    try
                    {
                        // Blocks this continuation's thread until the body is read. A read or JSON
                        // error lands in the catch and faults the returned task, while a body of
                        // null deserializes to a null or default result.
                        var responseText = response.Content.ReadAsStringAsync().Result;

                        var deserialized = JsonConvert.DeserializeObject<TResponse>(responseText);

                        taskSource.TrySetResult(deserialized);
                    }
                    catch (Exception ex)
                    {
                        taskSource.TrySetException(ex);
                    }
                },
                TaskContinuationOptions.OnlyOnRanToCompletion
                );

            httpPost.ContinueWith(
                t =>
                {
                    if (t.Exception != null)
                    {
                        // Marking every inner exception handled keeps the faulted POST task from
                        // being reported as unobserved. The exceptions are then passed on
                        // unwrapped, so the returned task faults with the same list.
                        t.Exception.Handle(e => {
                            return true;
                        });
                        LogException($"request {server}{path} faulted", t.Exception);
                        taskSource.TrySetException(t.Exception.InnerExceptions);
                    }
                },
                TaskContinuationOptions.OnlyOnFaulted
                );

            httpPost.ContinueWith(
                t =>
                {
                    // A canceled task normally carries no Exception, so usually only
                    // TrySetCanceled runs here.
                    if (t.Exception != null)
                    {
                        LogException($"request {server}{path} cancelled", t.Exception);
                        t.Exception.Handle(e => {
                            return true;
                        });
                    }
                    taskSource.TrySetCanceled();
                },
                TaskContinuationOptions.OnlyOnCanceled
                );

            return taskSource.Task;
        }

        /// <summary>
        /// Follows the same flow as the overload above, for endpoints that take no input. The body
        /// is always the literal empty JSON object, and no serializer is involved.
        /// </summary>
        private static Task<TResponse> MakeRequestAsync<TResponse>(string server, string path)
        {
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(50); // timeout "needs to be long for file uploads"
            
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var taskSource = new TaskCompletionSource<TResponse>();

            string requestJson = "{}";

            // note: no BOM, cf. http://stackoverflow.com/a/7002794/25342
            var requestContent = new StringContent(requestJson);
            requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            LogDetail($"request {server}{path} started");

            // set up the request
            var httpPost = client.PostAsync(server + path, requestContent);

            // handle request completion
            httpPost.ContinueWith(
                t =>
                {
                    var response = httpPost.Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        var statusCode = response.StatusCode;
                        string text = "<unknown>";
                        try
                        {
                            var readingTask = response.Content.ReadAsStringAsync();
                            if (readingTask.Wait(TimeSpan.FromSeconds(10)))
                            {
                                text = readingTask.Result;
                            }
                        }
                        catch
                        {

                        }
                        var msg = $"Server exception; response status code: {response.StatusCode} ({(int)response.StatusCode}), text: {text}";
                        LogDetail($"request {server}{path} failed: {msg}");
                        taskSource.TrySetException(new Exception(msg));
                        return;
                    }

                    try
                    {
                        var responseText = response.Content.ReadAsStringAsync().Result;

                        var deserialized = JsonConvert.DeserializeObject<TResponse>(responseText);

                        taskSource.TrySetResult(deserialized);
                    }
                    catch (Exception ex)
                    {
                        taskSource.TrySetException(ex);
                    }
                },
                TaskContinuationOptions.OnlyOnRanToCompletion
                );

            httpPost.ContinueWith(
                t =>
                {
                    if (t.Exception != null)
                    {
                        t.Exception.Handle(e => {
                            return true;
                        });
                        LogException($"request {server}{path} faulted", t.Exception);
                        taskSource.TrySetException(t.Exception.InnerExceptions);
                    }
                },
                TaskContinuationOptions.OnlyOnFaulted
                );

            httpPost.ContinueWith(
                t =>
                {
                    if (t.Exception != null)
                    {
                        t.Exception.Handle(e => {
                            return true;
                        });
                        LogException($"request {server}{path} cancelled", t.Exception);
                    }
                    taskSource.TrySetCanceled();
                },
                TaskContinuationOptions.OnlyOnCanceled
                );

            return taskSource.Task;
        }

        /// <summary>
        /// Each pause array lists the wait before each retry, so a pattern of n pauses allows at
        /// most n + 1 attempts.
        /// </summary>
        public static class RetryLogic
        {
            #region Hardcoded "long" retry values

            /// <summary>
            /// Seven pauses totalling 1160 seconds (19 min 20 s) of waiting, giving up to eight
            /// attempts.
            /// </summary>
            static readonly TimeSpan[] _longRetrialPauses =
            {
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(15),
                TimeSpan.FromSeconds(30),
                TimeSpan.FromMinutes(1),
                TimeSpan.FromMinutes(2.5),
                TimeSpan.FromMinutes(5),
                TimeSpan.FromMinutes(10)
            };

            /// <summary>
            /// DO NOT change values -- add new ones.
            /// </summary>
            public static TimeSpan[] LongRetrialPauses => _longRetrialPauses;

            #endregion

            #region Hardcoded brief values

            /// <summary>
            /// Three pauses totalling 17 seconds, giving up to four attempts. WithRetrial uses this
            /// pattern when none is passed.
            /// </summary>
            static readonly TimeSpan[] _briefRetrialPauses =
            {
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(10)
            };
            /// <summary>
            /// DO NOT change values -- add new ones.
            /// </summary>
            public static TimeSpan[] BriefRetrialPauses => _briefRetrialPauses;

            #endregion

            #region Hardcoded very persistent brief values

            /// <summary>
            /// Eighteen pauses totalling 224 seconds (2 + 4 + 6 x 8 + 5 x 12 + 5 x 22), giving up
            /// to nineteen attempts.
            /// </summary>
            static readonly TimeSpan[] _insistentBriefRetrialPauses =
            {
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(4),
                TimeSpan.FromSeconds(8), // 6x
                TimeSpan.FromSeconds(8),
                TimeSpan.FromSeconds(8),
                TimeSpan.FromSeconds(8),
                TimeSpan.FromSeconds(8),
                TimeSpan.FromSeconds(8),
                TimeSpan.FromSeconds(12), // 5x
                TimeSpan.FromSeconds(12),
                TimeSpan.FromSeconds(12),
                TimeSpan.FromSeconds(12),
                TimeSpan.FromSeconds(12),
                TimeSpan.FromSeconds(22), // 5x
                TimeSpan.FromSeconds(22),
                TimeSpan.FromSeconds(22),
                TimeSpan.FromSeconds(22),
                TimeSpan.FromSeconds(22),
            };
            /// <summary>
            /// Brief pauses that keep retrying for longer than BriefRetrialPauses.
            /// </summary>
            public static TimeSpan[] InsistentBriefRetrialPauses => _insistentBriefRetrialPauses;

            #endregion

            /// <summary>
            /// Starts the first attempt at once and returns a task that completes with the first
            /// successful result, or faults once the last pause is used up.
            /// </summary>
            public static Task<TResult> WithRetrial<TResult>(
                Func<Task<TResult>> requestCreator,
                Action<string> logRetrials,
                TimeSpan[] retrialPattern = null,
                Action<AggregateException> logExceptionsWhenRetrying = null
                ) where TResult: class
            {
                // An empty pattern is rejected, while null falls back to the brief pattern; with
                // an empty array the first failure would end the chain at once.
                if (retrialPattern != null && retrialPattern.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("retrialPattern", "Retrial pattern must be provided");
                }

                retrialPattern = retrialPattern ?? _briefRetrialPauses;

                var tcs = new TaskCompletionSource<TResult>(
                    TaskCreationOptions.None
                    );

                // The first attempt is created synchronously on the caller's thread through
                // requestCreator; later attempts are created on timer threads.
                RetriesOperation<TResult>(requestCreator, logRetrials, retrialPattern, tcs, logExceptionsWhenRetrying);

                return tcs.Task;
            }

            /// <summary>
            /// Runs one attempt and, on failure, schedules the next one, using the head of
            /// retriesLeft as its delay and the tail as the remaining pattern. All attempts share
            /// one TaskCompletionSource.
            /// </summary>
            private static void RetriesOperation<TResult>(
                Func<Task<TResult>> requestCreator,
                Action<string> logRetrials,
                IEnumerable<TimeSpan> retriesLeft,
                TaskCompletionSource<TResult> tcs,
                Action<AggregateException> logExceptionsWhenRetrying
                ) where TResult: class
            {
                var retriesArr = retriesLeft.ToArray();
                // An empty sequence yields default(TimeSpan), which is zero and marks the end of
                // the pattern. A zero pause inside a pattern is read the same way and also stops
                // retrying.
                var nextRetry = retriesArr.FirstOrDefault();
                var remainingRetries = retriesArr.Skip(1);

                // requestCreator must return a new task on each call, since each attempt continues
                // on the task it returns.
                var task = requestCreator();

                task.ContinueWith(
                    t =>
                    {
                        tcs.TrySetResult(t.Result);
                    },
                    TaskContinuationOptions.OnlyOnRanToCompletion
                    );
                
                // NotOnRanToCompletion covers both faulted and canceled attempts. A canceled
                // attempt has no Exception, so it is logged with a null exception and, if it is
                // the last attempt, ends in a plain Exception rather than in cancellation.
                task.ContinueWith(
                    t =>
                    {
                        Requests.LogException("retriable request failed", t.Exception);
                        // Trace with the pattern 2 s, 5 s, 10 s: failed attempts are followed by
                        // waits of 2, 5 and 10 seconds. The fourth failure finds an empty
                        // remainder and ends here, faulting the result with that attempt's inner
                        // exceptions.
                        if (nextRetry == default(TimeSpan))
                        {
                            if (t.Exception == null)
                            {
                                tcs.TrySetException(new Exception());
                            } 
                            else
                            {
                                tcs.TrySetException(t.Exception.InnerExceptions);
                            }
                            return; // break the chain
                        }

                        if (t.Exception != null)
                        {
                            // Marking the exceptions handled keeps a failed intermediate attempt
                            // from being reported as unobserved, since only the final failure is
                            // passed on.
                            t.Exception.Handle(x => {
                                return true;
                            });
                        }

                        // The timer fires once after nextRetry (its period is Infinite) and then
                        // disposes itself. timer is null-checked because the callback could run
                        // before the constructor's result is assigned.
                        System.Threading.Timer timer = null;
                        timer = new System.Threading.Timer(unusedState => {

                            if (logExceptionsWhenRetrying != null)
                            {
                                logExceptionsWhenRetrying(t.Exception);
                            }

                            // Recursing with the tail shortens the pattern by one per failure, so
                            // the chain ends after the last pause.
                            RetriesOperation(requestCreator, logRetrials, remainingRetries, tcs, logExceptionsWhenRetrying);

                            if (timer != null)
                            {
                                timer.Dispose(); // cf. recommendations in http://blog.stephencleary.com/2012/04/timercallback.html
                            }

                        }, null, (long)nextRetry.TotalMilliseconds, System.Threading.Timeout.Infinite);

                        // Reported after the timer is scheduled; for example, a 5-second pause
                        // gives "Waiting 00:00:05".
                        logRetrials($"Waiting {nextRetry}");
                    },
                    TaskContinuationOptions.NotOnRanToCompletion
                    );
            }
        }

        // RADAR v2 REST API Calls
        public static class Account
        {
            public static Task<Obvilin.Common.PlainResult_v1> RecoverLicenseNumber_v1Async(
                string server, Common.AccountRecoverLicenseNumberJson_v1 json
                )
            {
                // server is concatenated directly with this relative path, so it must end with a
                // slash; the same holds for every endpoint below.
                string path = "api/Account/RecoverLicenseNumber_v1";
                return MakeRequestAsync<Obvilin.Common.AccountRecoverLicenseNumberJson_v1, Obvilin.Common.PlainResult_v1>(server, path, json);
            }

            [Obsolete]
            public static Task<Obvilin.Common.AccountCreationResult_v1> CreateAccount_v1Async(
                string server, Common.AccountCreateAccountJson_v1 json
                )
            {
                string path = "api/Account/CreateAccount_v1";
                return MakeRequestAsync<Common.AccountCreateAccountJson_v1, Common.AccountCreationResult_v1>(server, path, json);
            }

            [Obsolete]
            public static Task<Obvilin.Common.AccountCreationResult_v1> CreateAccount_v2Async(
                string server, Common.AccountCreateAccountJson_v2 json
                )
            {
                string path = "api/Account/CreateAccount_v2";
                return MakeRequestAsync<Common.AccountCreateAccountJson_v2, Common.AccountCreationResult_v1>(server, path, json);
            }

            public static Task<Obvilin.Common.AccountCreationResult_v1> CreateAccount_v3Async(
                string server, Common.AccountCreateAccountJson_v3 json
                )
            {
                string path = "api/Account/CreateAccount_v3";
                return MakeRequestAsync<Common.AccountCreateAccountJson_v3, Common.AccountCreationResult_v1>(server, path, json);
            }

            public static Task<Obvilin.Common.AccountCreationResult_v1> CreateAccount_v4Async(
                string server, Common.AccountCreateAccountJson_v4 json
                )
            {
                string path = "api/Account/CreateAccount_v4";
                return MakeRequestAsync<Common.AccountCreateAccountJson_v4, Common.AccountCreationResult_v1>(server, path, json);
            }

            public static Task<Obvilin.Common.ResellerInfoResult_v1> GetResellers_v1Async(
                string server
                )
            {
                string path = "api/Account/GetResellers_v1";
                // Posts an empty JSON object, since this endpoint takes no input.
                return MakeRequestAsync<Obvilin.Common.ResellerInfoResult_v1>(server, path);
            }
        }

        public static class Blacklist
        {
            [Obsolete]
            public static Task<Obvilin.Common.ReportBlockResult_v1> BlacklistReport_v1Async(
                string server, Common.BlacklistReportJson_v1 json
                )
            {
                string path = "api/Blacklist/Report_v1";
                return MakeRequestAsync<Common.BlacklistReportJson_v1, Common.ReportBlockResult_v1>(server, path, json);
            }

            public static Task<Obvilin.Common.ReportBlockResult_v2> BlacklistReport_v2Async(
                string server, Common.BlacklistReportJson_v2 json
                )
            {
                string path = "api/Blacklist/Report_v2";
                return MakeRequestAsync<Common.BlacklistReportJson_v2, Common.ReportBlockResult_v2>(server, path, json);
            }

            public static Task<Obvilin.Common.FindExtraGeoInfoResult_v1> FindExtraGeoInfo_v1Async(
                string server, Common.BlacklistFindExtraGeoInfoJson_v1 json
                )
            {
                string path = "api/Blacklist/FindExtraGeoInfo_v1";
                return MakeRequestAsync<Common.BlacklistFindExtraGeoInfoJson_v1, Common.FindExtraGeoInfoResult_v1>(server, path, json);
            }

        }

        public static class License
        {
            [Obsolete]
            public static Task<Obvilin.Common.CheckLicenseResult_v2> CheckLicense_v1Async(
                string server, Common.LicenseCheckLicenseJson_v1 json
                )
            {
                string path = "api/License/CheckLicense_v1";
                // The v1 endpoint is read into the v2 result type.
                return MakeRequestAsync<Common.LicenseCheckLicenseJson_v1, Common.CheckLicenseResult_v2>(server, path, json);
            }


            public static Task<Obvilin.Common.CheckLicenseResult_v2> CheckLicense_v2Async(
                string server, Common.LicenseCheckLicenseJson_v2 json
                )
            {
                string path = "api/License/CheckLicense_v2";
                return MakeRequestAsync<Common.LicenseCheckLicenseJson_v2, Common.CheckLicenseResult_v2>(server, path, json);
            }
        }
    }
}
