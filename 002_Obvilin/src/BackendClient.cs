/*
 * Sends JSON requests to a remote backend by POST and turns each reply into a task that completes
 * with the deserialized response or faults with the failure. PostSignedAsync and PostEmptyAsync
 * are the two transports, and the nested API classes only pick a relative path, request type,
 * response type and optional certificate. RetryPolicy wraps any such task-producing call in a
 * timer-driven retry loop over a delay schedule. Log messages go to a sink once SetLogSink is
 * called; until then up to 50 are buffered with timestamps. InstallCertificateValidator and
 * ApplyTlsProtocol change process-wide ServicePointManager settings, so they affect every later
 * request in the process.
 */
using Newtonsoft.Json;
using Security.Cryptography.X509Certificates;
using Obvilin.Common;
using Obvilin.Common.BackendTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public static partial class BackendClient
{
	/// <summary>
	/// Severity passed to the log sink alongside each message; exception and protocol messages use
	/// Important, request traces use Detail.
	/// </summary>
	public enum LogLevel
	{
		Detail,
		Important
	}

	/// <summary>
	/// Cached delegate for OnPublicIpReceived, created on the first FetchVersionAsync call and
	/// reused after that.
	/// </summary>
	private static Action<Task<string>> publicIpHandler;

	/// <summary>
	/// Cached delegate for LogHandledException, created the first time a public IP check faults.
	/// </summary>
	private static Func<Exception, bool> exceptionLogger;

	/// <summary>
	/// Holds fixed delay schedules and runs an operation again after each delay until it succeeds
	/// or the schedule runs out. Each array entry is one wait before one more attempt, so an array
	/// of n delays allows up to n + 1 attempts.
	/// </summary>
	public static class RetryPolicy
	{
		private static readonly TimeSpan[] standardRetryDelays;

		private static readonly TimeSpan[] defaultRetryDelays;

		private static readonly TimeSpan[] extendedRetryDelays;

		private static readonly TimeSpan[] pollingRetryDelays;

		static RetryPolicy()
		{
			// Seven waits growing from 5 seconds to 10 minutes, 1160 seconds (19 min 20 s) in
			// total before the eighth and last attempt.
			standardRetryDelays = new TimeSpan[]
			{
				TimeSpan.FromSeconds(5.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(30.0),
				TimeSpan.FromMinutes(1.0),
				TimeSpan.FromMinutes(2.5),
				TimeSpan.FromMinutes(5.0),
				TimeSpan.FromMinutes(10.0)
			};
			// Used whenever a caller passes null for retryDelays: 2 + 5 + 10 = 17 seconds of
			// waiting over four attempts.
			defaultRetryDelays = new TimeSpan[]
			{
				TimeSpan.FromSeconds(2.0),
				TimeSpan.FromSeconds(5.0),
				TimeSpan.FromSeconds(10.0)
			};
			// A long schedule of 10, 15 and 22 second waits, so attempts stay a short, steady
			// interval apart for several minutes.
			extendedRetryDelays = new TimeSpan[]
			{
				TimeSpan.FromSeconds(10.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(10.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(15.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0)
			};
			// Eighteen waits starting at 2 and 4 seconds and settling at 8, 12 and then 22
			// seconds; they add up to 224 seconds.
			pollingRetryDelays = new TimeSpan[]
			{
				TimeSpan.FromSeconds(2.0),
				TimeSpan.FromSeconds(4.0),
				TimeSpan.FromSeconds(8.0),
				TimeSpan.FromSeconds(8.0),
				TimeSpan.FromSeconds(8.0),
				TimeSpan.FromSeconds(8.0),
				TimeSpan.FromSeconds(8.0),
				TimeSpan.FromSeconds(8.0),
				TimeSpan.FromSeconds(12.0),
				TimeSpan.FromSeconds(12.0),
				TimeSpan.FromSeconds(12.0),
				TimeSpan.FromSeconds(12.0),
				TimeSpan.FromSeconds(12.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0),
				TimeSpan.FromSeconds(22.0)
			};
		}

		/// <summary>
		/// The getters hand out the shared arrays themselves, so writing into a returned array
		/// changes the schedule for every later caller.
		/// </summary>
		public static TimeSpan[] GetStandardRetryDelays()
		{
			return standardRetryDelays;
		}

		public static TimeSpan[] GetDefaultRetryDelays()
		{
			return defaultRetryDelays;
		}

		public static TimeSpan[] GetPollingRetryDelays()
		{
			return pollingRetryDelays;
		}

		public static TimeSpan[] GetExtendedRetryDelays()
		{
			return extendedRetryDelays;
		}

		/// <summary>
		/// Returns at once with a task that completes later; the operation is started here and
		/// retried from timer callbacks, never by blocking the caller.
		/// </summary>
		public static Task<TResult> RetryWithBackoff<TResult>(Func<Task<TResult>> operation, Action<string> onRetry, TimeSpan[] retryDelays, Action<AggregateException> onFailure) where TResult : class
		{
			// An empty array is refused because RetryCore reads a zero first delay as "no retries
			// left"; null instead means the default schedule.
			if (retryDelays != null && retryDelays.Length == 0)
			{
				throw new ArgumentOutOfRangeException("retryDelays", "retryDelays must be either null or contain at least one element");
			}
			retryDelays = retryDelays ?? defaultRetryDelays;
			TaskCompletionSource<TResult> completion = new TaskCompletionSource<TResult>(TaskCreationOptions.None);
			// Identity passes the operation's result through unchanged, so only faults or
			// cancellation of the operation cause a retry.
			RetryCore<TResult, TResult>(operation, Identity<TResult>, onRetry, retryDelays, completion, onFailure);
			return completion.Task;
		}

		/// <summary>
		/// Like RetryWithBackoff, but the refiner runs on each successful result; if it throws,
		/// that attempt counts as failed and is retried like a faulted request.
		/// </summary>
		public static Task<TRefinedResult> RetryWithRefinement<TResult, TRefinedResult>(Func<Task<TResult>> operation, Func<TResult, TRefinedResult> refiner, Action<string> onRetry, TimeSpan[] retryDelays, Action<AggregateException> onFailure) where TResult : class
		{
			if (retryDelays != null && retryDelays.Length == 0)
			{
				throw new ArgumentOutOfRangeException("retryDelays", "retryDelays must be either null or contain at least one element");
			}
			retryDelays = retryDelays ?? defaultRetryDelays;
			TaskCompletionSource<TRefinedResult> completion = new TaskCompletionSource<TRefinedResult>(TaskCreationOptions.None);
			RetryCore(operation, refiner, onRetry, retryDelays, completion, onFailure);
			return completion.Task;
		}

		/// <summary>
		/// Runs one attempt, then on failure schedules itself with the first delay removed. For the
		/// default schedule: fail, wait 2 s and recurse with [5, 10]; fail, wait 5 s with [10];
		/// fail, wait 10 s with an empty list; a fourth failure sees a zero delay and ends the
		/// task. A zero delay anywhere in the list also ends retrying at that point.
		/// </summary>
		private static void RetryCore<TResult, TRefinedResult>(Func<Task<TResult>> operation, Func<TResult, TRefinedResult> refiner, Action<string> onRetry, IEnumerable<TimeSpan> retryDelays, TaskCompletionSource<TRefinedResult> completion, Action<AggregateException> onFailure) where TResult : class
		{
			// FirstOrDefault gives TimeSpan.Zero once the list is empty, and that zero is what
			// marks the final attempt.
			TimeSpan[] delays = Enumerable.ToArray(retryDelays);
			TimeSpan currentDelay = Enumerable.FirstOrDefault(delays);
			IEnumerable<TimeSpan> remainingDelays = Enumerable.Skip(delays, 1);
			Task<TResult> task = operation();
			// Runs only when the operation completed without fault or cancellation; the second
			// continuation below covers every other outcome, so exactly one of them runs per
			// attempt.
			task.ContinueWith(delegate(Task<TResult> completedTask)
			{
				TResult result = completedTask.Result;
				TRefinedResult refined = default(TRefinedResult);
				bool succeeded = false;
				try
				{
					refined = refiner(result);
					succeeded = true;
				}
				catch (Exception error)
				{
					BackendClient.LogException("Exception thrown in retry handler continuation", error);
					// On the last attempt the refiner's exception becomes the final result;
					// otherwise the caller is told of the delay and the retry is timed.
					if (currentDelay == default(TimeSpan))
					{
						completion.TrySetException(error);
					}
					else
					{
						// The timer variable is captured before assignment so the callback can
						// dispose its own one-shot timer after starting the next attempt.
						Timer retryTimer = null;
						TimerCallback callback = delegate
						{
							if (onFailure != null)
							{
								onFailure(new AggregateException(new Exception[1] { error }));
							}
							RetryCore(operation, refiner, onRetry, remainingDelays, completion, onFailure);
							if (retryTimer != null)
							{
								retryTimer.Dispose();
							}
						};
						// A period of -1 makes the timer fire once after currentDelay; the cast
						// truncates any fractional milliseconds.
						retryTimer = new Timer(callback, null, (long)currentDelay.TotalMilliseconds, -1L);
						onRetry("Retrying after " + currentDelay);
					}
				}
				// The result is set outside the catch so that an exception thrown while completing
				// the task is not mistaken for a refiner failure.
				if (succeeded)
				{
					completion.TrySetResult(refined);
				}
			}, TaskContinuationOptions.OnlyOnRanToCompletion);
			// Handles faulted and cancelled attempts; a cancelled task has a null Exception, which
			// is why both null checks below exist.
			task.ContinueWith(delegate(Task<TResult> failedTask)
			{
				BackendClient.LogException("Request faulted", failedTask.Exception);
				// When no retries remain, a cancelled attempt ends the task with a plain
				// Exception, and a faulted one passes on its inner exceptions without the
				// AggregateException wrapper.
				if (currentDelay == default(TimeSpan))
				{
					if (failedTask.Exception == null)
					{
						completion.TrySetException(new Exception());
					}
					else
					{
						completion.TrySetException(failedTask.Exception.InnerExceptions);
					}
				}
				else
				{
					if (failedTask.Exception != null)
					{
						// Marks the fault as observed before retrying, so the discarded attempt
						// does not surface later as an unobserved task exception.
						failedTask.Exception.Handle((Exception inner) => true);
					}
					Timer retryTimer = null;
					TimerCallback callback = delegate
					{
						if (onFailure != null)
						{
							// onFailure receives the raw AggregateException of the failed attempt,
							// which is null when the attempt was cancelled rather than faulted.
							onFailure(failedTask.Exception);
						}
						RetryCore(operation, refiner, onRetry, remainingDelays, completion, onFailure);
						if (retryTimer != null)
						{
							retryTimer.Dispose();
						}
					};
					retryTimer = new Timer(callback, null, (long)currentDelay.TotalMilliseconds, -1L);
					onRetry("Retrying after " + currentDelay);
				}
			}, TaskContinuationOptions.NotOnRanToCompletion);
		}

		/// <summary>
		/// Pass-through refiner that lets RetryWithBackoff share RetryCore with
		/// RetryWithRefinement.
		/// </summary>
		private static TResult Identity<TResult>(TResult value) where TResult : class
		{
			return value;
		}
	}

	/// <summary>
	/// Set by InstallCertificateValidator on its first call so the validator is added only once per
	/// process.
	/// </summary>
	private static bool initialized;

	/// <summary>
	/// Receives every log line once set; while null, Log buffers entries in pendingLogEntries
	/// instead.
	/// </summary>
	private static Action<string, LogLevel> logSink;

	/// <summary>
	/// Buffer for messages logged before a sink exists, capped at 50 with the oldest dropped first.
	/// </summary>
	private static readonly List<Tuple<string, LogLevel, DateTime>> pendingLogEntries;

	private static TimeSpan requestTimeout;

	/// <summary>
	/// Adds a process-wide server certificate check. Delegate.Combine appends it after any existing
	/// callback, and when a multicast delegate is invoked its last delegate's return value is the
	/// result, so this check decides the outcome.
	/// </summary>
	public static void InstallCertificateValidator()
	{
		if (!initialized)
		{
			initialized = true;
			WindowsVersion.EnableWindows2003Mode();
			System.Net.ServicePointManager.ServerCertificateValidationCallback = (System.Net.Security.RemoteCertificateValidationCallback)Delegate.Combine(System.Net.ServicePointManager.ServerCertificateValidationCallback, new System.Net.Security.RemoteCertificateValidationCallback(delegate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
			{
				LogDetail($"TLS certificate:\n{certificate}");
				// A certificate the operating system already accepts passes without the pinning
				// comparison.
				if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
				{
					LogDetail($"SSL certificate was ok according to OS");
					return true;
				}
				string publicKeyString = certificate.GetPublicKeyString();
				// Otherwise the certificate passes only if its public key hex matches the fixed
				// string, ignoring case; a null key is compared as an empty string and fails.
				if ((publicKeyString ?? string.Empty).Equals("3082010A0282010100DD74618FAF7D922413B71372EFFB611E99E20F98A566F20B2EC5D9ADD3B5A4426AF554CD4AB143AD5540D275E18E92105FAAAA7AF3E5280202E6E73D0D769F4CF5019FC428072492968807823A401A24E38DF8A5F3F9B3DF8CB2A299FD76288AB929308E1AE1A203AE4DE49F199103534A0891918FE703ABDC267295231F2A423CF80BFFC6D4B2E8B9E4922E83A728C61CD50EA89175A29C05E99850AC48EF7B71EFBBB548D3B5F3E872C40B8F348A3512500E42EC08F3D7123F698D244C459EF2D9C39B876918C3DBFD01E9932AE419722D34147A60640D617AE3FB47B4540626655B403AF8047A869EB17F23FA15DA0EB04393CDD5FE987379D50203010001", StringComparison.OrdinalIgnoreCase))
				{
					LogDetail("TLS certificate was ok according to certificate pinning");
					return true;
				}
				// A mismatch logs the found and expected keys before the connection is refused.
				LogDetail($"Found certificate's public key: {publicKeyString}, expected: 3082010A0282010100DD74618FAF7D922413B71372EFFB611E99E20F98A566F20B2EC5D9ADD3B5A4426AF554CD4AB143AD5540D275E18E92105FAAAA7AF3E5280202E6E73D0D769F4CF5019FC428072492968807823A401A24E38DF8A5F3F9B3DF8CB2A299FD76288AB929308E1AE1A203AE4DE49F199103534A0891918FE703ABDC267295231F2A423CF80BFFC6D4B2E8B9E4922E83A728C61CD50EA89175A29C05E99850AC48EF7B71EFBBB548D3B5F3E872C40B8F348A3512500E42EC08F3D7123F698D244C459EF2D9C39B876918C3DBFD01E9932AE419722D34147A60640D617AE3FB47B4540626655B403AF8047A869EB17F23FA15DA0EB04393CDD5FE987379D50203010001");
				return false;
			}));
		}
	}

	public static bool IsInitialized()
	{
		return initialized;
	}

	/// <summary>
	/// Replays the buffered entries into the new sink in arrival order, each prefixed with its
	/// capture time, then empties the buffer so they are not sent twice.
	/// </summary>
	public static void SetLogSink(Action<string, LogLevel> sink)
	{
		logSink = sink;
		if (Enumerable.Any(pendingLogEntries))
		{
			foreach (Tuple<string, LogLevel, DateTime> item in pendingLogEntries)
			{
				logSink($"{item.Item3:yyyy-MM-dd HH:mm:ss}: {item.Item1}", item.Item2);
			}
			pendingLogEntries.Clear();
		}
	}

	/// <summary>
	/// Descends through nested AggregateExceptions along the first inner exception at each level;
	/// an AggregateException with no inners yields null.
	/// </summary>
	private static object UnwrapException(object exception)
	{
		if (exception is AggregateException)
		{
			ReadOnlyCollection<Exception> innerExceptions = (exception as AggregateException).InnerExceptions;
			// Select is lazy, so FirstOrDefault unwraps only the first inner exception and ignores
			// the rest.
			object result = Enumerable.FirstOrDefault(Enumerable.Select<Exception, object>(innerExceptions, (Exception inner) => UnwrapException(inner)));
			return result;
		}
		return exception;
	}

	private static void Log(string message, LogLevel level)
	{
		if (logSink != null)
		{
			logSink(message, level);
			return;
		}
		pendingLogEntries.Add(Tuple.Create(message, level, DateTime.Now));
		// Keeps the buffer at 50 entries: the 51st message pushes out the oldest one.
		if (pendingLogEntries.Count > 50)
		{
			pendingLogEntries.RemoveAt(0);
		}
	}

	private static void LogDetail(string message)
	{
		Log(message, LogLevel.Detail);
	}

	private static void LogImportant(string message)
	{
		Log(message, LogLevel.Important);
	}

	/// <summary>
	/// Logs only the innermost first exception found by UnwrapException, as text after the message
	/// and a colon.
	/// </summary>
	private static void LogException(string message, Exception exception)
	{
		string text = message + ": " + UnwrapException(exception);
		Log(text, LogLevel.Important);
	}

	/// <summary>
	/// Probes by assembly-qualified name with throwOnError false, so a missing type or assembly
	/// gives false instead of an exception.
	/// </summary>
	public static bool IsTypeAvailable()
	{
		return Type.GetType("ServicePointManager, WindowsBase", false) != null;
	}

	/// <summary>
	/// Tls10 forces plain TLS; Tls12 and every other mode try to switch to TLS 1.2. For modes other
	/// than Tls10 and Tls12, Windows Server 2008 is also excluded. Each assignment replaces the
	/// whole protocol set rather than adding to it.
	/// </summary>
	public static void ApplyTlsProtocol(TlsMode mode)
	{
		bool applied = false;
		string protocolName = null;
		if (mode == TlsMode.Tls10)
		{
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls;
			protocolName = "TLS 1.0";
			applied = true;
		}
		else if (mode == TlsMode.Tls12)
		{
			if (IsTypeAvailable())
			{
				try
				{
					// The protocol is set by number, which this code logs as TLS 1.2; on
					// frameworks that reject the value the setter throws and the catch logs it.
					System.Net.SecurityProtocolType securityProtocolType = (System.Net.SecurityProtocolType)3072;
					System.Net.ServicePointManager.SecurityProtocol = securityProtocolType;
					protocolName = "TLS 1.2";
					applied = true;
				}
				catch
				{
					LogImportant("Failed to enable TLS 1.2, possibly due to a .NET Framework installation that is too old");
				}
			}
			else
			{
				LogImportant("Will not try to enable TLS 1.2, since Microsoft.Exchange.WebServices is not installed");
			}
		}
		else if (IsTypeAvailable())
		{
			// Only the branch for modes other than Tls10 and Tls12 checks for Windows Server 2008;
			// an explicit Tls12 request skips this check.
			if (WindowsVersion.IsWindowsServer2008)
			{
				LogImportant("Will not try to enable TLS 1.2, because we're running in Windows Server 2008");
			}
			else
			{
				try
				{
					System.Net.SecurityProtocolType securityProtocolType = (System.Net.SecurityProtocolType)3072;
					System.Net.ServicePointManager.SecurityProtocol = securityProtocolType;
					protocolName = "TLS 1.2";
					applied = true;
				}
				catch
				{
					LogImportant("Failed to enable TLS 1.2, possibly due to a .NET Framework installation that is too old");
				}
			}
		}
		else
		{
			LogImportant("Will not try to enable TLS 1.2, since Microsoft.Exchange.WebServices is not installed");
		}
		// The final log reads back the value actually stored in ServicePointManager, not the
		// requested mode.
		if (applied)
		{
			LogImportant($"Set System.Net.ServicePointManager.SecurityProtocol={System.Net.ServicePointManager.SecurityProtocol} in order to emulate {protocolName}");
		}
	}

	/// <summary>
	/// Affects only HttpClient instances created after the call; the default, set in the static
	/// constructor, is 50 seconds.
	/// </summary>
	internal static void SetRequestTimeout(TimeSpan timeout)
	{
		requestTimeout = timeout;
	}

	/// <summary>
	/// Posts the request as JSON to baseUrl + path; the strings are joined directly, so baseUrl
	/// must end with the separator. With a certificate, it signs the exact JSON text that is sent.
	/// The returned task completes with the deserialized response, faults on a non-success status,
	/// transport error or unreadable body, and is cancelled when the send is cancelled.
	/// </summary>
	private static Task<TResponse> PostSignedAsync<TRequest, TResponse>(string baseUrl, string path, TRequest request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
	{
		// A new client is built on each call, carrying the timeout in effect at that moment.
		HttpClient httpClient = new HttpClient();
		httpClient.Timeout = requestTimeout;
		httpClient.DefaultRequestHeaders.Accept.Clear();
		httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		TaskCompletionSource<TResponse> taskCompletionSource = new TaskCompletionSource<TResponse>();
		JsonSerializer serializer = new JsonSerializer();
		StringBuilder stringBuilder = new StringBuilder();
		JsonTextWriter jsonWriter = new JsonTextWriter(new StringWriter(stringBuilder));
		// The JSON is serialized once into a string, and that same string is both hashed and sent,
		// so the signature matches the body byte for byte.
		serializer.Serialize(jsonWriter, request);
		string json = stringBuilder.ToString();
		StringContent content = new StringContent(json);
		content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
		// A null certificate sends the request unsigned, with no signature headers.
		if (certificate != null)
		{
			RSA rsa;
			// CNG keys are wrapped in RSACng; other keys are copied into an
			// RSACryptoServiceProvider by exporting the private key, including its private
			// parameters, as XML.
			if (certificate.HasCngKey())
			{
				CngKey cngPrivateKey = certificate.GetCngPrivateKey();
				rsa = new Security.Cryptography.RSACng(cngPrivateKey);
			}
			else
			{
				rsa = new RSACryptoServiceProvider();
				rsa.FromXmlString(certificate.PrivateKey.ToXmlString(true));
			}
			string thumbprint = certificate.Thumbprint;
			// The hash covers the UTF-8 bytes of the JSON, which are also the bytes StringContent
			// sends by default.
			byte[] bytes = Encoding.UTF8.GetBytes(json);
			SHA256CryptoServiceProvider sHA256CryptoServiceProvider = new SHA256CryptoServiceProvider();
			byte[] hash;
			try
			{
				hash = sHA256CryptoServiceProvider.ComputeHash(bytes);
			}
			finally
			{
				((IDisposable)sHA256CryptoServiceProvider)?.Dispose();
			}
			// Signs the SHA-256 hash with PKCS#1 v1.5 and attaches it base64-encoded, together
			// with the certificate thumbprint so the receiver can tell which key signed.
			RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(rsa);
			formatter.SetHashAlgorithm("SHA256");
			byte[] signature = formatter.CreateSignature(hash);
			string value = Convert.ToBase64String(signature);
			content.Headers.Add("Xi-SignatureUsingCertificate-SHA256-PKCS1v15", value);
			content.Headers.Add("Xi-SignatureCertificateThumbprint", thumbprint);
		}
		LogDetail($"Sending {path}: ({json.Length} bytes) to {baseUrl + path}");
		Task<HttpResponseMessage> task = httpClient.PostAsync(baseUrl + path, content);
		// Runs only when a response arrived at all; HTTP error statuses still come through here,
		// not through the faulted continuation.
		task.ContinueWith(delegate(Task<HttpResponseMessage> completedTask)
		{
			HttpResponseMessage result = task.Result;
			if (!result.IsSuccessStatusCode)
			{
				string responseContent = "No response content";
				try
				{
					Task<string> readTask = result.Content.ReadAsStringAsync();
					// The error body is read for at most 10 seconds; if reading times out or
					// throws, the message keeps "No response content".
					if (readTask.Wait(TimeSpan.FromSeconds(10.0)))
					{
						responseContent = readTask.Result;
					}
				}
				catch
				{
				}
				string error = $"WebRequest failed. StatusCode = {result.StatusCode} ({(int)result.StatusCode}), Response = {responseContent}";
				LogDetail($"Error. URI = {baseUrl}, Path = {path}, Error = {error}");
				// The status code appears both by name and as a number, e.g. "StatusCode =
				// NotFound (404)".
				taskCompletionSource.TrySetException(new Exception(error));
			}
			else
			{
				try
				{
					string responseText = result.Content.ReadAsStringAsync().Result;
					// A successful response is deserialized without further checks. A body that is not
					// valid JSON faults the returned task with the parsing exception.
					TResponse response = JsonConvert.DeserializeObject<TResponse>(responseText);
					taskCompletionSource.TrySetResult(response);
				}
				catch (Exception error)
				{
					LogException($"Reading response of {path} from {baseUrl} failed", error);
					taskCompletionSource.TrySetException(error);
				}
			}
		}, TaskContinuationOptions.OnlyOnRanToCompletion);
		// Transport failures end the returned task with the inner exceptions, after marking them
		// observed so they are not reported again as unobserved.
		task.ContinueWith(delegate(Task<HttpResponseMessage> faultedTask)
		{
			if (faultedTask.Exception != null)
			{
				faultedTask.Exception.Handle((Exception inner) => true);
				LogException($"Sending {path} to {baseUrl} faulted", faultedTask.Exception);
				taskCompletionSource.TrySetException(faultedTask.Exception.InnerExceptions);
			}
		}, TaskContinuationOptions.OnlyOnFaulted);
		// A cancelled send, including one stopped by the client timeout, ends the returned task as
		// cancelled rather than faulted.
		task.ContinueWith(delegate(Task<HttpResponseMessage> canceledTask)
		{
			if (canceledTask.Exception != null)
			{
				LogException($"Sending {path} to {baseUrl} cancelled", canceledTask.Exception);
				canceledTask.Exception.Handle((Exception inner) => true);
			}
			taskCompletionSource.TrySetCanceled();
		}, TaskContinuationOptions.OnlyOnCanceled);
		return taskCompletionSource.Task;
	}

	/// <summary>
	/// Same flow as PostSignedAsync, but the body is always the JSON literal null and no signature
	/// headers are added, so no request object or certificate is needed.
	/// </summary>
	private static Task<TResponse> PostEmptyAsync<TResponse>(string baseUrl, string path)
	{
		HttpClient httpClient = new HttpClient();
		httpClient.Timeout = requestTimeout;
		httpClient.DefaultRequestHeaders.Accept.Clear();
		httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		TaskCompletionSource<TResponse> taskCompletionSource = new TaskCompletionSource<TResponse>();
		string body = "null";
		string s = body;
		StringContent content = new StringContent(s);
		content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
		LogDetail($"Sending null to {baseUrl + path}");
		Task<HttpResponseMessage> task = httpClient.PostAsync(baseUrl + path, content);
		// Only one of the three continuations below runs per request, since their options cover
		// the completed, faulted and cancelled states separately.
		task.ContinueWith(delegate(Task<HttpResponseMessage> completedTask)
		{
			HttpResponseMessage result = task.Result;
			if (!result.IsSuccessStatusCode)
			{
				string responseContent = "No response content";
				try
				{
					Task<string> readTask = result.Content.ReadAsStringAsync();
					if (readTask.Wait(TimeSpan.FromSeconds(10.0)))
					{
						responseContent = readTask.Result;
					}
				}
				catch
				{
				}
				string error = $"WebRequest failed. StatusCode = {result.StatusCode} ({(int)result.StatusCode}), Response = {responseContent}";
				LogDetail($"Error. URI = {baseUrl}, Path = {path}, Error = {error}");
				taskCompletionSource.TrySetException(new Exception(error));
			}
			else
			{
				try
				{
					string responseText = result.Content.ReadAsStringAsync().Result;
					TResponse response = JsonConvert.DeserializeObject<TResponse>(responseText);
					taskCompletionSource.TrySetResult(response);
				}
				catch (Exception error)
				{
					LogException($"Reading response of {path} from {baseUrl} failed", error);
					taskCompletionSource.TrySetException(error);
				}
			}
		}, TaskContinuationOptions.OnlyOnRanToCompletion);
		task.ContinueWith(delegate(Task<HttpResponseMessage> faultedTask)
		{
			if (faultedTask.Exception != null)
			{
				faultedTask.Exception.Handle((Exception inner) => true);
				LogException($"Sending {path} to {baseUrl} faulted", faultedTask.Exception);
				taskCompletionSource.TrySetException(faultedTask.Exception.InnerExceptions);
			}
		}, TaskContinuationOptions.OnlyOnFaulted);
		task.ContinueWith(delegate(Task<HttpResponseMessage> canceledTask)
		{
			if (canceledTask.Exception != null)
			{
				canceledTask.Exception.Handle((Exception inner) => true);
				LogException($"Sending {path} to {baseUrl} cancelled", canceledTask.Exception);
			}
			taskCompletionSource.TrySetCanceled();
		}, TaskContinuationOptions.OnlyOnCanceled);
		return taskCompletionSource.Task;
	}

	/// <summary>
	/// Despite its name it runs the public IP check: it starts a GET and returns without waiting,
	/// and the outcome is only logged by OnPublicIpReceived.
	/// </summary>
	public static void FetchVersionAsync()
	{
		LogImportant("Running public IP check...");
		HttpClient httpClient = new HttpClient();
		Task<string> stringAsync = httpClient.GetStringAsync("http://ecs.obvilin.com/public-ip");
		if (publicIpHandler == null)
		{
			publicIpHandler = OnPublicIpReceived;
		}
		// The continuation runs for every outcome, so success, fault and cancellation are all
		// logged.
		stringAsync.ContinueWith(publicIpHandler);
	}

	/// <summary>
	/// A task that completed without fault or cancellation has its body logged as the address;
	/// otherwise the fault or cancellation is reported.
	/// </summary>
	private static void OnPublicIpReceived(Task<string> task)
	{
		if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
		{
			string result = task.Result;
			LogImportant("The operation returned public IP address: " + result);
		}
		else if (task.IsFaulted)
		{
			if (task.Exception == null)
			{
				LogImportant("The faulted task contained no exception");
			}
			else
			{
				if (exceptionLogger == null)
				{
					exceptionLogger = LogHandledException;
				}
				// Handle calls LogHandledException once per inner exception; because it returns
				// true, every exception counts as handled and nothing is rethrown.
				task.Exception.Handle(exceptionLogger);
			}
		}
		else if (task.IsCanceled)
		{
			LogImportant("The task was cancelled");
		}
	}

	/// <summary>
	/// Logs the full exception text, stack trace included, and returns true so
	/// AggregateException.Handle treats it as handled.
	/// </summary>
	private static bool LogHandledException(Exception exception)
	{
		LogImportant("Exception = " + exception);
		return true;
	}

	/// <summary>
	/// Account endpoints. The create-account versions all post to one path and differ only in
	/// request shape; all but the null-body calls post unsigned JSON.
	/// </summary>
	public static class AccountApi
	{
		public static Task<RecoverLicenseNumberResult_v1> RecoverLicenseNumber(string baseUrl, AccountRecoverLicenseNumberJson_v1 request)
		{
			string path = "licensenumberrecoverer/recoverlicensenumber";
			return BackendClient.PostSignedAsync<AccountRecoverLicenseNumberJson_v1, RecoverLicenseNumberResult_v1>(baseUrl, path, request, null);
		}

		public static Task<AccountCreationResult_v1> CreateAccountV1(string baseUrl, AccountCreateAccountJson_v1 request)
		{
			string path = "accounts/create-account";
			return BackendClient.PostSignedAsync<AccountCreateAccountJson_v1, AccountCreationResult_v1>(baseUrl, path, request, null);
		}

		public static Task<AccountCreationResult_v1> CreateAccountV2(string baseUrl, AccountCreateAccountJson_v2 request)
		{
			string path = "accounts/create-account";
			return BackendClient.PostSignedAsync<AccountCreateAccountJson_v2, AccountCreationResult_v1>(baseUrl, path, request, null);
		}

		public static Task<AccountCreationResult_v1> CreateAccountV3(string baseUrl, AccountCreateAccountJson_v3 request)
		{
			string path = "accounts/create-account";
			return BackendClient.PostSignedAsync<AccountCreateAccountJson_v3, AccountCreationResult_v1>(baseUrl, path, request, null);
		}

		public static Task<AccountCreationResult_v1> CreateAccountV4(string baseUrl, AccountCreateAccountJson_v4 request)
		{
			string path = "accounts/create-account";
			return BackendClient.PostSignedAsync<AccountCreateAccountJson_v4, AccountCreationResult_v1>(baseUrl, path, request, null);
		}

		/// <summary>
		/// Has no request object, so it uses PostEmptyAsync and the body is the JSON literal null.
		/// </summary>
		public static Task<ResellerInfoResult_v1> GetResellerInfo(string baseUrl)
		{
			string path = "accounts/reseller-info";
			return BackendClient.PostEmptyAsync<ResellerInfoResult_v1>(baseUrl, path);
		}

		public static Task<CheckForEmailDeliveryProblemsResult_v1> CheckForEmailDeliveryProblems(string baseUrl, AccountCheckForEmailDeliveryProblemsJson_v1 request)
		{
			string path = "accounts/check-for-email-delivery-problems";
			return BackendClient.PostSignedAsync<AccountCheckForEmailDeliveryProblemsJson_v1, CheckForEmailDeliveryProblemsResult_v1>(baseUrl, path, request, null);
		}

		public static Task<SuspectedCountryResult_v1> GetSuspectedCountry(string baseUrl)
		{
			string path = "blacklist/suspected-country";
			return BackendClient.PostEmptyAsync<SuspectedCountryResult_v1>(baseUrl, path);
		}
	}

	/// <summary>
	/// Block-report and geo-info endpoints, all sent unsigned; the v2 report goes to a separate
	/// versioned path.
	/// </summary>
	public static class BlacklistApi
	{
		public static Task<ReportBlockResult_v1> ReportBlockV1(string baseUrl, BlacklistReportJson_v1 request)
		{
			string path = "blacklist/report";
			return BackendClient.PostSignedAsync<BlacklistReportJson_v1, ReportBlockResult_v1>(baseUrl, path, request, null);
		}

		public static Task<ReportBlockResult_v2> ReportBlockV2(string baseUrl, BlacklistReportJson_v2 request)
		{
			string path = "blacklist/v2/report";
			return BackendClient.PostSignedAsync<BlacklistReportJson_v2, ReportBlockResult_v2>(baseUrl, path, request, null);
		}

		public static Task<FindExtraGeoInfoResult_v1> FindExtraGeoInfo(string baseUrl, BlacklistFindExtraGeoInfoJson_v1 request)
		{
			string path = "blacklist/find-extra-geo-info";
			return BackendClient.PostSignedAsync<BlacklistFindExtraGeoInfoJson_v1, FindExtraGeoInfoResult_v1>(baseUrl, path, request, null);
		}
	}

	/// <summary>
	/// Registration, relay-token, listing and disable endpoints for both client kinds. The methods
	/// that take a certificate pass it on, so those requests carry a signature and thumbprint; the
	/// rest are sent unsigned.
	/// </summary>
	public static class RemoteStatusApi
	{
		public static Task<RemoteStatusAccessClientRegisterResult_v1> RegisterAccessClient(string baseUrl, RemoteStatusAccessClientRegisterJson_v1 request)
		{
			string path = "remotestatus/accessclient/register";
			return BackendClient.PostSignedAsync<RemoteStatusAccessClientRegisterJson_v1, RemoteStatusAccessClientRegisterResult_v1>(baseUrl, path, request, null);
		}

		public static Task<RemoteStatusAccessClientIssueRelayTokenResult_v1> IssueAccessClientRelayToken(string baseUrl, RemoteStatusAccessClientIssueRelayTokenJson_v1 request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			string path = "remotestatus/accessclient/issue-relay-token";
			return BackendClient.PostSignedAsync<RemoteStatusAccessClientIssueRelayTokenJson_v1, RemoteStatusAccessClientIssueRelayTokenResult_v1>(baseUrl, path, request, certificate);
		}

		public static Task<RemoteStatusAccessClientGetClientsResult_v1> GetAccessClients(string baseUrl, RemoteStatusAccessClientGetClientsJson_v1 request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			string path = "remotestatus/accessclient/get-clients";
			return BackendClient.PostSignedAsync<RemoteStatusAccessClientGetClientsJson_v1, RemoteStatusAccessClientGetClientsResult_v1>(baseUrl, path, request, certificate);
		}

		public static Task<RemoteStatusGetCurrentVersionsResult_v1> GetCurrentVersions(string baseUrl, RemoteStatusGetCurrentVersionsJson_v1 request)
		{
			string path = "remotestatus/get-current-versions";
			return BackendClient.PostSignedAsync<RemoteStatusGetCurrentVersionsJson_v1, RemoteStatusGetCurrentVersionsResult_v1>(baseUrl, path, request, null);
		}

		public static Task<RemoteStatusAccessClientDisableResult_v1> DisableAccessClient(string baseUrl, RemoteStatusAccessClientDisableJson_v1 request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			string path = "remotestatus/accessclient/disable";
			return BackendClient.PostSignedAsync<RemoteStatusAccessClientDisableJson_v1, RemoteStatusAccessClientDisableResult_v1>(baseUrl, path, request, certificate);
		}

		public static Task<RemoteStatusAccessClientDisableClientResult_v1> DisableAccessClientEntry(string baseUrl, RemoteStatusAccessClientDisableClientJson_v1 request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			string path = "remotestatus/accessclient/disable-client";
			return BackendClient.PostSignedAsync<RemoteStatusAccessClientDisableClientJson_v1, RemoteStatusAccessClientDisableClientResult_v1>(baseUrl, path, request, certificate);
		}

		public static Task<RemoteStatusClientRegisterResult_v1> RegisterClient(string baseUrl, RemoteStatusClientRegisterJson_v1 request)
		{
			string path = "remotestatus/client/register";
			return BackendClient.PostSignedAsync<RemoteStatusClientRegisterJson_v1, RemoteStatusClientRegisterResult_v1>(baseUrl, path, request, null);
		}

		public static Task<RemoteStatusClientGetAccessClientsResult_v1> GetAccessClientsForClient(string baseUrl, RemoteStatusClientGetAccessClientsJson_v1 request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			string path = "remotestatus/client/get-access-clients";
			return BackendClient.PostSignedAsync<RemoteStatusClientGetAccessClientsJson_v1, RemoteStatusClientGetAccessClientsResult_v1>(baseUrl, path, request, certificate);
		}

		public static Task<RemoteStatusClientIssueRelayTokenResult_v1> IssueClientRelayToken(string baseUrl, RemoteStatusClientIssueRelayTokenJson_v1 request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			string path = "remotestatus/client/issue-relay-token";
			return BackendClient.PostSignedAsync<RemoteStatusClientIssueRelayTokenJson_v1, RemoteStatusClientIssueRelayTokenResult_v1>(baseUrl, path, request, certificate);
		}

		public static Task<RemoteStatusClientDisableResult_v1> DisableClient(string baseUrl, RemoteStatusClientDisableJson_v1 request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			string path = "remotestatus/client/disable";
			return BackendClient.PostSignedAsync<RemoteStatusClientDisableJson_v1, RemoteStatusClientDisableResult_v1>(baseUrl, path, request, certificate);
		}
	}

	/// <summary>
	/// Each license-check version posts to its own versioned path. V1 and V2 both map to
	/// CheckLicenseResult_v2, and V3 reuses the v2 request type with a v3 result.
	/// </summary>
	public static class LicenseApi
	{
		public static Task<CheckLicenseResult_v2> CheckLicenseV1(string baseUrl, LicenseCheckLicenseJson_v1 request)
		{
			string path = "license/check-license";
			return BackendClient.PostSignedAsync<LicenseCheckLicenseJson_v1, CheckLicenseResult_v2>(baseUrl, path, request, null);
		}

		public static Task<CheckLicenseResult_v2> CheckLicenseV2(string baseUrl, LicenseCheckLicenseJson_v2 request)
		{
			string path = "license/v2/check-license";
			return BackendClient.PostSignedAsync<LicenseCheckLicenseJson_v2, CheckLicenseResult_v2>(baseUrl, path, request, null);
		}

		public static Task<CheckLicenseResult_v3> CheckLicenseV3(string baseUrl, LicenseCheckLicenseJson_v2 request)
		{
			string path = "license/v3/check-license";
			return BackendClient.PostSignedAsync<LicenseCheckLicenseJson_v2, CheckLicenseResult_v3>(baseUrl, path, request, null);
		}
	}

	/// <summary>
	/// Runs before any static member is used, so the log buffer exists before the first Log call
	/// and requests start with a 50-second timeout.
	/// </summary>
	static BackendClient()
	{
		pendingLogEntries = new List<Tuple<string, LogLevel, DateTime>>(50);
		requestTimeout = TimeSpan.FromSeconds(50.0);
	}
}
