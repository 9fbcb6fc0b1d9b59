/*
 * Sends JSON requests over HTTP POST to a backend and returns the typed, deserialized replies as
 * tasks, with optional RSA signing of the body. It also holds process-wide settings that every
 * request reads: the TLS protocol choice, a certificate check for the legacy server mode, the
 * request timeout and a logger that buffers messages until one is set. Each endpoint method in the
 * nested Account, Blacklist, License and RemoteStatus classes passes a fixed relative path to one
 * of two private MakeRequestAsync overloads. RetryLogic wraps any task-producing call in a retry
 * loop driven by an array of pauses. SetLogger, SetGlobalSecurityProtocol and
 * EnableWindowsServer2003Mode are meant to run before requests start, since they change static or
 * ServicePointManager state.
 */
using Newtonsoft.Json;
using Security.Cryptography;
using Security.Cryptography.X509Certificates;
using Obvilin.Common;
using Obvilin.Common.BackendTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obvilin.BackendTypes
{
	/// <summary>
	/// All state here is static and shared by every caller in the process, with no locking around
	/// the logger, the backlog or the timeout.
	/// </summary>
	public static class Requests
	{
		/// <summary>
		/// Set only by EnableWindowsServer2003Mode and never cleared in this class;
		/// SetGlobalSecurityProtocol reads it to force TLS 1.0 whatever override is passed.
		/// </summary>
		private static bool _isInWindowsServer2003Mode = false;
		/// <summary>
		/// Stays null until SetLogger runs; while it is null, LogOrBackLog stores messages in
		/// _backLoggedLogs instead.
		/// </summary>
		private static Action<string, LogType> _logger = null;

		private const int backLoggedCapacity = 50;
		/// <summary>
		/// Each entry holds the message, its level and the local time it was recorded, so the time
		/// can be shown when the backlog is replayed later.
		/// </summary>
		private static readonly List<Tuple<string, LogType, DateTime>> _backLoggedLogs = new List<Tuple<string, LogType, DateTime>>(backLoggedCapacity);

		/// <summary>
		/// Read whenever a request builds its HttpClient, so a change made through
		/// SetDefaultTimeout affects only requests started after it.
		/// </summary>
		private static TimeSpan _defaultTimeout = TimeSpan.FromSeconds(50);

		/// <summary>
		/// Compared as text, ignoring case, with the public key string of a server certificate that
		/// has policy errors; only the callback in EnableWindowsServer2003Mode uses it.
		/// </summary>
		private const string WellKnownSelfSignedPublicKey = "3082010A0282010100AD9C6A1F018DF0FDA86A23C88769BB943B99F68169E65988574DB656957C840EC222EBFC3618D22115B4FAD10687D601DF976F55CF7146CC52FD5ED34795B31642354948FD12237DDF97150FC47014F8A1E834CE34003B6B27B0731C87819A2D1F47D49216FF8E74D4BB3A445C5F2D6E3D9AB28608232391F28BF8F5709FDC659CF2E5BAC06132EFF156C37C0435D8859BAA36FEF2EB05EE8910EBE764F3539B32F4C5B3A44191AEFCB13780B5135A4A1F614F3BB0B4AD06E43B780F29ADA3681CB4FD0BF5DE1E7A57EFB3E71CF82CF1A17476DCCF6C17F3BBB076CD9A20DC830E093AA0AF90406EA29E2F65CFAF60C977BBAFD4C94061E4655D22AB4924BF530203010001";

		/// <summary>
		/// Severity passed with every message; per-request traces use Detail, while protocol
		/// choices, diagnostics and exceptions use Important.
		/// </summary>
		public enum LogType
		{
			Detail,
			Important
		}

		public static bool IsInWindowsServer2003Mode
		{
			get { return _isInWindowsServer2003Mode; }
		}

		/// <summary>
		/// Installs the logger and replays any buffered messages through it in the order they were
		/// recorded, each prefixed with its original local time.
		/// </summary>
		public static void SetLogger(Action<string, LogType> logger)
		{
			_logger = logger;

			if (_backLoggedLogs.Any())
			{
				foreach (var backLoggedLog in _backLoggedLogs)
				{
					_logger(string.Format("backlogged (recorded at local time {0}): {1}", backLoggedLog.Item3, backLoggedLog.Item1), backLoggedLog.Item2);
				}
				// Cleared after the replay so a later SetLogger call does not send the same
				// messages again.
				_backLoggedLogs.Clear();
			}
		}

		/// <summary>
		/// Unwraps nested AggregateExceptions recursively and keeps only the first inner one. For
		/// example, an aggregate holding an aggregate that holds an IOException yields that
		/// IOException; an aggregate with no inner exceptions yields null.
		/// </summary>
		private static object PickExceptionToLog(object exc)
		{
			if (exc is AggregateException)
			{
				var innerExceptions = (exc as AggregateException).InnerExceptions;
				var picked =
					from x in innerExceptions
					select PickExceptionToLog(x);
				return picked.FirstOrDefault();
			}
			else
				return exc;
		}

		/// <summary>
		/// Sends to the logger if there is one; otherwise appends to the backlog, which keeps only
		/// the newest backLoggedCapacity entries.
		/// </summary>
		private static void LogOrBackLog(string str, LogType logType)
		{
			if (_logger != null)
			{
				_logger(str, logType);
			}
			else
			{
				_backLoggedLogs.Add(Tuple.Create(str, logType, DateTime.Now));
				// With a capacity of 50, adding the 51st entry removes index 0, so the oldest
				// message is dropped and the count returns to 50.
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

		private static void LogImportantDetail(string str)
		{
			LogOrBackLog(str, LogType.Important);
		}

		/// <summary>
		/// Logs at Important level with the exception text appended; a null exception appends only
		/// the "; exception: " label, because string.Concat turns null into an empty string.
		/// </summary>
		private static void LogException(string str, Exception exc)
		{
			var excDetailStr = string.Concat("; exception: ", PickExceptionToLog(exc));
			LogOrBackLog(str + excDetailStr, LogType.Important);
		}

		/// <summary>
		/// Probes by name for a type the code treats as present only on .NET 4.5 or newer; passing
		/// false makes a missing type give null instead of an exception.
		/// </summary>
		public static bool IsNet45OrNewer()
		{
			return Type.GetType("System.Reflection.ReflectionContext", false) != null;
		}

		/// <summary>
		/// Lets callers pin the protocol; None leaves the choice to SetGlobalSecurityProtocol's own
		/// rules.
		/// </summary>
		public enum GlobalSecurityProtocolOverride
		{
			None,
			ForceTls10,
			ForceTls12
		}

		/// <summary>
		/// Sets ServicePointManager.SecurityProtocol, which applies to the whole process. Server
		/// 2003 mode forces TLS 1.0; ForceTls10 sets TLS 1.0; ForceTls12 and None try TLS 1.2 only
		/// on .NET 4.5 or newer, and None also skips it on Windows Server 2008. When nothing is
		/// set, the earlier protocol value stays and only a reason is logged.
		/// </summary>
		public static void SetGlobalSecurityProtocol(GlobalSecurityProtocolOverride protocolOverride)
		{
			bool setSecurityProtocol = false;
			string securityProtocolStr = null;

			// This branch ignores protocolOverride entirely, so a ForceTls12 request is dropped
			// silently once 2003 mode is on.
			if (Requests.IsInWindowsServer2003Mode)
			{
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls;
				securityProtocolStr = "TLS 1.0";
				setSecurityProtocol = true;
			}
			else
			{
				if (protocolOverride == GlobalSecurityProtocolOverride.ForceTls10)
				{
					System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls;
					securityProtocolStr = "TLS 1.0 [manual override]";
					setSecurityProtocol = true;
				}
				else if (protocolOverride == GlobalSecurityProtocolOverride.ForceTls12)
				{
					if (IsNet45OrNewer())
					{
						try
						{
							// The protocol is built by casting an integer rather than naming an
							// enum member; the label assigned next is what the log reports for it.
							var tls12 = (System.Net.SecurityProtocolType)(3072);
							System.Net.ServicePointManager.SecurityProtocol = tls12;
							securityProtocolStr = "TLS 1.2 [manual override]";
							setSecurityProtocol = true;
						}
						catch
						{
							LogImportantDetail("Tried and failed to set SecurityProtocol to TLS 1.2 [manual override]; however, detected using .NET 4.5 or newer");
						}
					}
					else
					{
						LogImportantDetail("Could not set SecurityProtocol to TLS 1.2 [manual override]; not using .NET 4.5 or newer");
					}
				}
				else
				{
					// Default path with no override: TLS 1.2 is attempted only when the framework
					// check passes and the OS is not Windows Server 2008.
					if (IsNet45OrNewer())
					{
						if (WindowsVersion.IsWindowsServer2008)
						{
							// Must explicitly check this because Windows Server 2008 claims to support TLS 1.2, however is doing TLS 1.2 disconnects all the time. Best guess about why: https://blogs.msdn.microsoft.com/kaushal/2011/10/02/support-for-ssltls-protocols-on-windows/
							LogImportantDetail("Skipping setting SecurityProtocol to TLS 1.2 despite .NET 4.5 because Windows Server 2008 is being used, and TLS 1.2 is not supported on Windows Server 2008; see: https://blogs.msdn.microsoft.com/kaushal/2011/10/02/support-for-ssltls-protocols-on-windows/");
						}
						else
						{
							try
							{
								var tls12 = (System.Net.SecurityProtocolType)(3072);
								System.Net.ServicePointManager.SecurityProtocol = tls12;
								securityProtocolStr = "TLS 1.2";
								setSecurityProtocol = true;
							}
							catch
							{
								LogImportantDetail("Tried and failed to set SecurityProtocol to TLS 1.2; however, detected using .NET 4.5 or newer");
							}
						}
					}
					else
					{
						LogImportantDetail("Did not set SecurityProtocol; not using .NET 4.5 or newer");
					}
				}
			}
			// The log shows the enum value actually read back from ServicePointManager, followed
			// by the label picked above, e.g. "Set SecurityProtocol to Tls TLS 1.0".
			if (setSecurityProtocol)
			{
				LogImportantDetail(string.Format("Set SecurityProtocol to {0} {1}", System.Net.ServicePointManager.SecurityProtocol, securityProtocolStr));
			}
		}

		/// <summary>
		/// Turns on legacy mode once per process: it informs WindowsVersion and adds a certificate
		/// validation callback that also accepts one known self-signed key.
		/// </summary>
		public static void EnableWindowsServer2003Mode()
		{
			// Repeat calls return here, so the callback is never added twice.
			if (_isInWindowsServer2003Mode) return;
			_isInWindowsServer2003Mode = true;

			//https://stackoverflow.com/questions/2859790/the-request-was-aborted-could-not-create-ssl-tls-secure-channel
			Obvilin.Common.WindowsVersion.EnableWindows2003Mode();

			// Accepts any certificate without policy errors. When there are errors of any kind, it
			// accepts only a certificate whose public key string matches
			// WellKnownSelfSignedPublicKey.
			RemoteCertificateValidationCallback validateCertificate = delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
			{
				LogDetail(string.Format("Validating SSL certificate {0}", certificate));
				if (errors == System.Net.Security.SslPolicyErrors.None)
				{
					LogDetail(string.Format("allowing certificate without policy errors"));
					return true;
				}
				else
				{
					// A null key string becomes empty before the comparison, so the comparison
					// cannot throw and such a certificate is rejected.
					var certPublicKey = certificate.GetPublicKeyString();
					if ((certPublicKey ?? "").Equals(WellKnownSelfSignedPublicKey, StringComparison.OrdinalIgnoreCase))
					{
						LogDetail("allowing the well known self-signed SHA-1 certificate");
						return true;
					}
					else
					{
						LogDetail(string.Format("not allowing unknown self-signed SHA-1 certificate; public key is {0} and expected public key {1}", certPublicKey, WellKnownSelfSignedPublicKey));
						return false;
					}
				}
			};
			// Added with +=, so handlers registered elsewhere stay in the chain; for a delegate
			// that returns a value, the result of the last handler invoked is the one used.
			System.Net.ServicePointManager.ServerCertificateValidationCallback += validateCertificate;
		}

		/// <summary>
		/// Changes the timeout for HttpClients created afterwards; requests already running keep
		/// the value they started with.
		/// </summary>
		internal static void SetDefaultTimeout(TimeSpan timeout)
		{
			_defaultTimeout = timeout;
		}

		/// <summary>
		/// Serializes the request with Json.NET, optionally signs that exact text, and posts it to
		/// server + path. Three continuations, one for each final state of the POST, settle a
		/// TaskCompletionSource. The returned task gets the deserialized reply, an exception
		/// carrying the HTTP status and body, the transport's inner exceptions, or cancellation.
		/// </summary>
		private static Task<TResponse> MakeRequestAsync<TRequest, TResponse>(string server, string path, TRequest request, X509Certificate2 signWithCertificate = null)
		{
			var tcs = new TaskCompletionSource<TResponse>();

			// A new HttpClient is built for every call, so the Accept header and timeout are set
			// fresh each time.
			var httpClient = new HttpClient();
			httpClient.Timeout = _defaultTimeout;
			httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			var serializer = new JsonSerializer();
			var headerstr = new StringBuilder();
			var headerwriter = new JsonTextWriter(new StringWriter(headerstr));
			serializer.Serialize(headerwriter, request);
			// This string is both the body sent and the data that is signed, so the two match byte
			// for byte as UTF-8.
			var strContent = headerstr.ToString();



			var content = new StringContent(strContent);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			// With no certificate the request goes out unsigned; the signed RemoteStatus calls
			// therefore also work with a null certificate.
			if (signWithCertificate != null)
			{
				RSA privateKey;
				// Keys held by CNG are wrapped in RSACng; other keys are copied into an
				// RSACryptoServiceProvider through XML export with private parameters, so the
				// certificate's key must be exportable for this path.
				if (signWithCertificate.HasCngKey())
				{
					var cngKey = signWithCertificate.GetCngPrivateKey();
					privateKey = new global::Security.Cryptography.RSACng(cngKey);
				}
				else
				{
					privateKey = new RSACryptoServiceProvider();
					privateKey.FromXmlString(signWithCertificate.PrivateKey.ToXmlString(true));
				}

				// Sent in a header next to the signature, so the receiver can tell which
				// certificate's key made it.
				string signatureThumbprint = signWithCertificate.Thumbprint;

				var myBytesToSign = System.Text.Encoding.UTF8.GetBytes(strContent);
				byte[] selfHashedBytes;
				using (var hasher = new SHA256CryptoServiceProvider())
				{
					// Bouncy Castle's RSA signature method does not hash the data before applying
					// the private key signature. Only the first N=keysize bits are transmitted.
					// This means that the server will transmit the first N/8 bytes of the
					// message... it was using the full message above, but must instead compute
					// the hash now, and send the hash of the message rather than the message.
					selfHashedBytes = hasher.ComputeHash(myBytesToSign);
				}

				// RSACryptoServiceProvider contains implicit hashing, but the RSACng doesn't,
				// so in any case our data is now pre-hashed prior to signing.
				var myFormatter = new RSAPKCS1SignatureFormatter(privateKey);
				// Because we already hashed the data prior to signing, we 'lie' and say that
				// we are only applying the signature (and not the hashing).
				myFormatter.SetHashAlgorithm("SHA256");
				// PKCS#1 v1.5 signature over the SHA-256 digest computed above; the formatter is
				// told the algorithm so it can encode the digest correctly.
				var mySignature = myFormatter.CreateSignature(selfHashedBytes);
				var mySignatureAsString = Convert.ToBase64String(mySignature);

				// Both headers sit on the content rather than on the client, so they go only with
				// this request.
				content.Headers.Add("X-Obvilin-Signature", mySignatureAsString);
				content.Headers.Add("X-Obvilin-Thumbprint", signatureThumbprint);
			}
			LogDetail(string.Format("request {0}{1} started with payload ({2} bytes)", server, path, strContent.Length));
			// The URL is plain concatenation, so server must end with "/" because every endpoint
			// path here has no leading slash.
			var task = httpClient.PostAsync(server + path, content);
			// Runs only when the POST completes, so task.Result cannot throw here. A non-success
			// status still counts as completion and is turned into a failure here.
			task.ContinueWith(t =>
			{
				var response = task.Result;
				if (!response.IsSuccessStatusCode)
				{
					var detail = "<unknown>";
					try
					{
						var t2 = response.Content.ReadAsStringAsync();
						// The error body gets at most 10 seconds to arrive; if it is late or
						// reading throws, the message keeps "<unknown>".
						if (t2.Wait(TimeSpan.FromSeconds(10)))
						{
							detail = t2.Result;
						}
					} catch { }

					// A 404 with body "nope" yields "Server exception; response status code:
					// NotFound (404), text: nope".
					var msg = string.Format("Server exception; response status code: {0} ({1}), text: {2}", response.StatusCode, (int)response.StatusCode, detail);
					LogDetail(string.Format("request {0}{1} failed: {2}", server, path, msg));
					tcs.TrySetException(new Exception(msg));
				}
				else
				{
					try
					{
						// Reading or deserializing errors, such as malformed JSON, fail the
						// returned task with that exception instead of leaving it pending.
						string jsonResult = response.Content.ReadAsStringAsync().Result;
						TResponse actualResult = JsonConvert.DeserializeObject<TResponse>(jsonResult);
						tcs.TrySetResult(actualResult);
					}
					catch (Exception ex)
					{
						LogException(string.Format("request {0}{1} response could not be read", server, path), ex);
						tcs.TrySetException(ex);
					}
				}
			}, TaskContinuationOptions.OnlyOnRanToCompletion);
			// Runs only on a faulted POST, such as a DNS or TLS failure. It passes on the inner
			// exceptions so callers do not see an extra AggregateException layer.
			task.ContinueWith(t =>
			{
				if (task.Exception != null)
				{
					// Handle returning true marks the exceptions as observed, so the faulted task
					// is not reported later as unobserved.
					task.Exception.Handle(e => true);
					LogException(string.Format("request {0}{1} faulted", server, path), task.Exception);
					tcs.TrySetException(task.Exception.InnerExceptions);
				}
			}, TaskContinuationOptions.OnlyOnFaulted);
			// Runs only on cancellation, which is how an HttpClient timeout shows up, so requests
			// longer than _defaultTimeout end as cancelled tasks rather than faulted ones.
			task.ContinueWith(t =>
			{
				if (task.Exception != null)
				{
					LogException(string.Format("request {0}{1} cancelled", server, path), task.Exception);
					task.Exception.Handle(e => true);
				}
				tcs.TrySetCanceled();
			}, TaskContinuationOptions.OnlyOnCanceled);
			//This simple call encapsulates an HTTP POST operation and the asynchronous acquisition of results:
			return tcs.Task;
		}

		/// <summary>
		/// Variant for endpoints that take no input: it posts a fixed empty JSON object without
		/// signing and settles the result exactly as the overload above does.
		/// </summary>
		private static Task<TResponse> MakeRequestAsync<TResponse>(string server, string path)
		{
			var tcs = new TaskCompletionSource<TResponse>();

			var httpClient = new HttpClient();
			httpClient.Timeout = _defaultTimeout;
			httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			// An empty JSON object instead of an empty body, so the request still carries a valid
			// JSON payload of the declared content type.
			string req = "{}";
			var content = new StringContent(req);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			LogDetail(string.Format("request {0}{1} started", server, path));
			var task = httpClient.PostAsync(server + path, content);
			task.ContinueWith(t =>
			{
				var response = task.Result;
				if (!response.IsSuccessStatusCode)
				{
					var detail = "<unknown>";
					try
					{
						var t2 = response.Content.ReadAsStringAsync();
						if (t2.Wait(TimeSpan.FromSeconds(10)))
						{
							detail = t2.Result;
						}
					} catch { }

					var msg = string.Format("Server exception; response status code: {0} ({1}), text: {2}", response.StatusCode, (int)response.StatusCode, detail);
					LogDetail(string.Format("request {0}{1} failed: {2}", server, path, msg));
					tcs.TrySetException(new Exception(msg));
				}
				else
				{
					try
					{
						string jsonResult = response.Content.ReadAsStringAsync().Result;
						TResponse actualResult = JsonConvert.DeserializeObject<TResponse>(jsonResult);
						tcs.TrySetResult(actualResult);
					}
					catch (Exception ex)
					{
						LogException(string.Format("request {0}{1} response could not be read", server, path), ex);
						tcs.TrySetException(ex);
					}
				}
			}, TaskContinuationOptions.OnlyOnRanToCompletion);
			task.ContinueWith(t =>
			{
				if (task.Exception != null)
				{
					task.Exception.Handle(e => true);
					LogException(string.Format("request {0}{1} faulted", server, path), task.Exception);
					tcs.TrySetException(task.Exception.InnerExceptions);
				}
			}, TaskContinuationOptions.OnlyOnFaulted);
			task.ContinueWith(t =>
			{
				if (task.Exception != null)
				{
					task.Exception.Handle(e => true);
					LogException(string.Format("request {0}{1} cancelled", server, path), task.Exception);
				}
				tcs.TrySetCanceled();
			}, TaskContinuationOptions.OnlyOnCanceled);
			//This simple call encapsulates an HTTP POST operation and the asynchronous acquisition of results:
			return tcs.Task;
		}



		/// <summary>
		/// Starts a one-off GET to a public TLS check service and returns at once; the result or
		/// failure reaches the log only, and the caller cannot await it.
		/// </summary>
		public static void RunHowsMySSLDiagnostic()
		{
			LogImportantDetail("Asked to run the howsmyssl.com diagnostic test");

			var httpClient = new HttpClient();
			httpClient.GetStringAsync("https://www.howsmyssl.com/a/check").ContinueWith(t =>
			{
				// IsCompleted is also true for faulted and cancelled tasks, so the two other flags
				// are what pick the success branch.
				if (t.IsCompleted && !t.IsFaulted && !t.IsCanceled)
				{
					var result = t.Result;
					LogImportantDetail("howsmyssl.com diagnostic test results: " + result);
				}
				else if (t.IsFaulted)
				{
					if (t.Exception == null)
					{
						LogImportantDetail("faulted trying to run howsmyssl.com diagnostic test; no exception!?");
					}
					else
					{
						// Each inner exception is logged on its own line and marked handled.
						t.Exception.Handle(ex =>
						{
							LogImportantDetail("faulted trying to run howsmyssl.com diagnostic test; exception: " + ex);
							return true;
						});
					}
				}
				else if (t.IsCanceled)
				{
					LogImportantDetail("cancelled trying to run howsmyssl.com diagnostic test; usually due to timeout");
				}
			});
		}



		/// <summary>
		/// Retries a task-producing call after fixed pauses. A pattern of N pauses allows up to N +
		/// 1 attempts, and the last failure or refinement error becomes the result.
		/// </summary>
		public static class RetryLogic
		{
			// This one is used as statically configurable backoff strategy for some backend calls.
			// Yes, maybe this could be changed into some calibrated strategy, but this is still the most simple(/naive?) static strategy at the moment.
			private static readonly TimeSpan[] _longRetrialPauses =
			{
				TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2.5), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10),
			};
			/// <summary>
			/// Seven pauses adding up to 1160 seconds, about 19 minutes, across up to eight
			/// attempts.
			/// </summary>
			public static TimeSpan[] LongRetrialPauses
			{
				get { return _longRetrialPauses; }
			}

			// Let's accept a total of max '3' attempts:   '2+5+10' in 17 seconds, and *then* 'give up'.
			private static readonly TimeSpan[] _briefRetrialPauses =
			{
				TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10)
			};
			/// <summary>
			/// Default pattern when WithRetrial gets null. Tracing RetriesOperation, the call runs
			/// at most four times: at the start, then after 2, 5 and 10 more seconds, 17 seconds of
			/// waiting in all.
			/// </summary>
			public static TimeSpan[] BriefRetrialPauses
			{
				get { return _briefRetrialPauses; }
			}

			/// <summary>
			/// 18 pauses: 2, 4, six of 8, five of 12 and five of 22 seconds, 224 seconds in all, so
			/// up to 19 attempts.
			/// </summary>
			private static readonly TimeSpan[] _insistentBriefRetrialPauses =
			{
				TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(12), TimeSpan.FromSeconds(12), TimeSpan.FromSeconds(12), TimeSpan.FromSeconds(12), TimeSpan.FromSeconds(12), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22)
			};
			public static TimeSpan[] InsistentBriefRetrialPauses
			{
				get { return _insistentBriefRetrialPauses; }
			}

			/// <summary>
			/// 41 pauses in three groups of 145, 286 and 325 seconds, 756 seconds in all, so up to
			/// 42 attempts.
			/// </summary>
			private static readonly TimeSpan[] _loadTestingRetrialPauses =
			{
				// 10 retries that happen with 15 second intervals
				TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15),
				// 13 retries that happen with 22 second intervals
				TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22),
				// 8 retries that happen with 15 second intervals, followed by 10 retries with 22 second intervals
				TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(22),
			};
			public static TimeSpan[] LoadTestingRetrialPauses
			{
				get { return _loadTestingRetrialPauses; }
			}

			/// <summary>
			/// Returns the request's result unchanged, retried per retrialPattern. An empty array
			/// throws at once, before any request is made.
			/// </summary>
			public static Task<TResult> WithRetrial<TResult>(Func<Task<TResult>> requestCreator, Action<string> logRetrials, TimeSpan[] retrialPattern = null, Action<AggregateException> logExceptionsWhenRetrying = null) where TResult : class
			{
				if (retrialPattern != null && retrialPattern.Length == 0) throw new ArgumentOutOfRangeException("retrialPattern", "Retrial pattern must be provided");
				retrialPattern = retrialPattern ?? _briefRetrialPauses;
				var tcs = new TaskCompletionSource<TResult>();
				RetriesOperation(requestCreator, t => t, logRetrials, retrialPattern, tcs, logExceptionsWhenRetrying);
				return tcs.Task;
			}

			/// <summary>
			/// Like the overload above, but passes each successful result through refiner; a
			/// refiner exception is treated as a failed attempt and retried while pauses remain.
			/// </summary>
			public static Task<TRefinedResult> WithRetrial<TResult,TRefinedResult>(Func<Task<TResult>> requestCreator, Func<TResult,TRefinedResult> refiner, Action<string> logRetrials, TimeSpan[] retrialPattern = null, Action<AggregateException> logExceptionsWhenRetrying = null) where TResult : class
			{
				if (retrialPattern != null && retrialPattern.Length == 0) throw new ArgumentOutOfRangeException("retrialPattern", "Retrial pattern must be provided");
				retrialPattern = retrialPattern ?? _briefRetrialPauses;
				var tcs = new TaskCompletionSource<TRefinedResult>();
				RetriesOperation(requestCreator, refiner, logRetrials, retrialPattern, tcs, logExceptionsWhenRetrying);
				return tcs.Task;
			}

			/// <summary>
			/// Runs one attempt and, on failure, schedules the next attempt with the rest of the
			/// pauses. All attempts share the same tcs, and only the last attempt can fail it.
			/// </summary>
			private static void RetriesOperation<TResult, TRefinedResult>(Func<Task<TResult>> requestCreator, Func<TResult, TRefinedResult> refiner, Action<string> logRetrials, IEnumerable<TimeSpan> retriesLeft, TaskCompletionSource<TRefinedResult> tcs, Action<AggregateException> logExceptionsWhenRetrying) where TResult : class
			{
				// Taken as an array once, so nextRetry and remainingRetries come from the same
				// snapshot. For [2s, 5s, 10s], nextRetry is 2s and remainingRetries is [5s, 10s].
				var retries = retriesLeft.ToArray();
				// An empty sequence gives default(TimeSpan), which is zero and means no retry is
				// left; a zero pause inside a pattern therefore also ends retrying early.
				var nextRetry = retries.FirstOrDefault();
				var remainingRetries = retries.Skip(1);
				var task = requestCreator();
				// Handles a request that completed; TResult is a reference type, so a null result
				// reaches the refiner as null.
				task.ContinueWith(t =>
				{
					var actualResult = t.Result;

					TRefinedResult refinedResult = default(TRefinedResult);
					bool success = false;
					try
					{
						refinedResult = refiner(actualResult);
						success = true;
					}
					catch (Exception ex)
					{
						// Logged even when a retry follows, so every refinement failure shows up
						// in the log.
						LogException("retriable request succeeded but refining result failed", ex);

						if (nextRetry == default(TimeSpan))
						{
							tcs.TrySetException(ex);
							return;
						}

						Timer timer = null;
						TimerCallback timerCallback =
							x =>
							{
								if (logExceptionsWhenRetrying != null)
								{
									logExceptionsWhenRetrying(new AggregateException(ex));
								}
								RetriesOperation(requestCreator, refiner, logRetrials, remainingRetries, tcs, logExceptionsWhenRetrying);
								if (timer != null) timer.Dispose();
							};
						// One-shot timer: the period of -1 disables repeats, and the callback
						// disposes the timer after starting the next attempt.
						timer = new Timer(timerCallback, null, (long)nextRetry.TotalMilliseconds, -1L);
						logRetrials("Waiting " + nextRetry);
					}

					// Stays false when a retry was scheduled, so the next attempt settles tcs
					// rather than this one.
					if (success)
					{
						tcs.TrySetResult(refinedResult);
					}
				}, TaskContinuationOptions.OnlyOnRanToCompletion);
				// Handles faulted and cancelled attempts alike; a cancelled attempt has no
				// Exception, so the first log call gets null.
				task.ContinueWith(t =>
				{
					LogException("retriable request failed", t.Exception);

					if (nextRetry == default(TimeSpan))
					{
						// The final attempt was cancelled, so there are no inner exceptions to
						// pass on; a bare Exception fails the task instead of leaving it
						// cancelled.
						if (t.Exception == null)
						{
							tcs.TrySetException(new Exception());
						}
						else
						{
							tcs.TrySetException(t.Exception.InnerExceptions);
						}
					}
					else
					{
						if (t.Exception != null)
						{
							// Marks the attempt's exceptions as observed before moving on, since
							// this attempt's task is never awaited again.
							t.Exception.Handle(x =>
							{
								return true;
							});
						}
						Timer timer = null;
						TimerCallback timerCallback =
							x =>
							{
								if (logExceptionsWhenRetrying != null)
								{
									// Reports the exception of the attempt that just failed, or
									// null after a cancellation, just before the next attempt
									// starts.
									logExceptionsWhenRetrying(t.Exception);
								}
								RetriesOperation(requestCreator, refiner, logRetrials, remainingRetries, tcs, logExceptionsWhenRetrying);
								if (timer != null) timer.Dispose();
							};
						timer = new Timer(timerCallback, null, (long)nextRetry.TotalMilliseconds, -1L);
						logRetrials("Waiting " + nextRetry);
					}
				}, TaskContinuationOptions.NotOnRanToCompletion);
			}
		}

		/// <summary>
		/// Account endpoints; each method only pairs a fixed path with its request and reply types,
		/// and server must end with "/".
		/// </summary>
		public static class Account
		{
			public static Task<RecoverLicenseNumberResult_v1> RecoverLicenseNumber_v1Async(string server, AccountRecoverLicenseNumberJson_v1 json)
			{
				string path = "api/Account/RecoverLicenseNumber_v1";
				return MakeRequestAsync<AccountRecoverLicenseNumberJson_v1, RecoverLicenseNumberResult_v1>(server, path, json);
			}


			[Obsolete]
			public static Task<AccountCreationResult_v1> CreateAccount_v1Async(string server, AccountCreateAccountJson_v1 json)
			{
				string path = "api/Account/CreateAccount_v1";
				return MakeRequestAsync<AccountCreateAccountJson_v1, AccountCreationResult_v1>(server, path, json);
			}

			[Obsolete]
			public static Task<AccountCreationResult_v1> CreateAccount_v2Async(string server, AccountCreateAccountJson_v2 json)
			{
				string path = "api/Account/CreateAccount_v2";
				return MakeRequestAsync<AccountCreateAccountJson_v2, AccountCreationResult_v1>(server, path, json);
			}

			public static Task<AccountCreationResult_v1> CreateAccount_v3Async(string server, AccountCreateAccountJson_v3 json)
			{
				string path = "api/Account/CreateAccount_v3";
				return MakeRequestAsync<AccountCreateAccountJson_v3, AccountCreationResult_v1>(server, path, json);
			}

			public static Task<AccountCreationResult_v1> CreateAccount_v4Async(string server, AccountCreateAccountJson_v4 json)
			{
				string path = "api/Account/CreateAccount_v4";
				return MakeRequestAsync<AccountCreateAccountJson_v4, AccountCreationResult_v1>(server, path, json);
			}

			/// <summary>
			/// Takes no input, so it uses the overload that posts an empty JSON object.
			/// </summary>
			public static Task<ResellerInfoResult_v1> GetResellers_v1Async(string server)
			{
				string path = "api/Account/GetResellers_v1";
				return MakeRequestAsync<ResellerInfoResult_v1>(server, path);
			}

			public static Task<CheckForEmailDeliveryProblemsResult_v1> CheckForEmailDeliveryProblems_v1(string server, AccountCheckForEmailDeliveryProblemsJson_v1 json)
			{
				string path = "api/Account/CheckForEmailDeliveryProblems_v1";
				return MakeRequestAsync<AccountCheckForEmailDeliveryProblemsJson_v1, CheckForEmailDeliveryProblemsResult_v1>(server, path, json);
			}

			public static Task<SuspectedCountryResult_v1> GetSuspectedCountry_v1Async(string server)
			{
				string path = "api/Account/GetSuspectedCountry_v1";
				return MakeRequestAsync<SuspectedCountryResult_v1>(server, path);
			}
		}

		/// <summary>
		/// Blacklist endpoints, with the same server rule; version 1 of the report call is marked
		/// obsolete, while version 2 returns its own result type.
		/// </summary>
		public static class Blacklist
		{
			[Obsolete]
			public static Task<ReportBlockResult_v1> BlacklistReport_v1Async(string server, BlacklistReportJson_v1 json)
			{
				string path = "api/Blacklist/Report_v1";
				return MakeRequestAsync<BlacklistReportJson_v1, ReportBlockResult_v1>(server, path, json);
			}

			public static Task<ReportBlockResult_v2> BlacklistReport_v2Async(string server, BlacklistReportJson_v2 json)
			{
				string path = "api/Blacklist/Report_v2";
				return MakeRequestAsync<BlacklistReportJson_v2, ReportBlockResult_v2>(server, path, json);
			}

			public static Task<FindExtraGeoInfoResult_v1> FindExtraGeoInfo_v1Async(string server, BlacklistFindExtraGeoInfoJson_v1 json)
			{
				string path = "api/Blacklist/FindExtraGeoInfo_v1";
				return MakeRequestAsync<BlacklistFindExtraGeoInfoJson_v1, FindExtraGeoInfoResult_v1>(server, path, json);
			}
		}

		/// <summary>
		/// CheckLicense_v2 and v3 send the same request type to different paths and deserialize
		/// different result types.
		/// </summary>
		public static class License
		{
			[Obsolete]
			public static Task<CheckLicenseResult_v2> CheckLicense_v1Async(string server, LicenseCheckLicenseJson_v1 json)
			{
				string path = "api/License/CheckLicense_v1";
				return MakeRequestAsync<LicenseCheckLicenseJson_v1, CheckLicenseResult_v2>(server, path, json);
			}

			public static Task<CheckLicenseResult_v2> CheckLicense_v2Async(string server, LicenseCheckLicenseJson_v2 json)
			{
				string path = "api/License/CheckLicense_v2";
				return MakeRequestAsync<LicenseCheckLicenseJson_v2, CheckLicenseResult_v2>(server, path, json);
			}

			public static Task<CheckLicenseResult_v3> CheckLicense_v3Async(string server, LicenseCheckLicenseJson_v2 json)
			{
				string path = "api/License/CheckLicense_v3";
				return MakeRequestAsync<LicenseCheckLicenseJson_v2, CheckLicenseResult_v3>(server, path, json);
			}
		}

		/// <summary>
		/// Calls made as or about an access client or client; the overloads that take a certificate
		/// sign the body and add the signature and thumbprint headers.
		/// </summary>
		public static class RemoteStatus
		{
			public static Task<RemoteStatusAccessClientRegisterResult_v1> RegisterAccessClient_v1Async(string server, RemoteStatusAccessClientRegisterJson_v1 json)
			{
				string path = "api/RemoteStatus/RegisterAccessClient_v1";
				return MakeRequestAsync<RemoteStatusAccessClientRegisterJson_v1, RemoteStatusAccessClientRegisterResult_v1>(server, path, json);
			}

			public static Task<RemoteStatusAccessClientIssueRelayTokenResult_v1> AccessClientIssueRelayToken_v1Async(string server, RemoteStatusAccessClientIssueRelayTokenJson_v1 json, X509Certificate2 signWithCertificate)
			{
				string path = "api/RemoteStatus/AccessClientIssueRelayToken_v1";
				return MakeRequestAsync<RemoteStatusAccessClientIssueRelayTokenJson_v1, RemoteStatusAccessClientIssueRelayTokenResult_v1>(server, path, json, signWithCertificate);
			}

			public static Task<RemoteStatusAccessClientGetClientsResult_v1> AccessClientGetClients_v1Async(string server, RemoteStatusAccessClientGetClientsJson_v1 json, X509Certificate2 signWithCertificate)
			{
				string path = "api/RemoteStatus/AccessClientGetClients_v1";
				return MakeRequestAsync<RemoteStatusAccessClientGetClientsJson_v1, RemoteStatusAccessClientGetClientsResult_v1>(server, path, json, signWithCertificate);
			}

			public static Task<RemoteStatusGetCurrentVersionsResult_v1> GetCurrentVersions_v1Async(string server, RemoteStatusGetCurrentVersionsJson_v1 json)
			{
				string path = "api/RemoteStatus/GetCurrentVersions_v1";
				return MakeRequestAsync<RemoteStatusGetCurrentVersionsJson_v1, RemoteStatusGetCurrentVersionsResult_v1>(server, path, json);
			}

			public static Task<RemoteStatusAccessClientDisableResult_v1> AccessClientDisable_v1Async(string server, RemoteStatusAccessClientDisableJson_v1 json, X509Certificate2 signWithCertificate)
			{
				string path = "api/RemoteStatus/AccessClientDisable_v1";
				return MakeRequestAsync<RemoteStatusAccessClientDisableJson_v1, RemoteStatusAccessClientDisableResult_v1>(server, path, json, signWithCertificate);
			}

			public static Task<RemoteStatusAccessClientDisableClientResult_v1> AccessClientDisableClient_v1Async(string server, RemoteStatusAccessClientDisableClientJson_v1 json, X509Certificate2 signWithCertificate)
			{
				string path = "api/RemoteStatus/AccessClientDisableClient_v1";
				return MakeRequestAsync<RemoteStatusAccessClientDisableClientJson_v1, RemoteStatusAccessClientDisableClientResult_v1>(server, path, json, signWithCertificate);
			}

			public static Task<RemoteStatusClientRegisterResult_v1> RegisterClient_v1Async(string server, RemoteStatusClientRegisterJson_v1 json)
			{
				string path = "api/RemoteStatus/RegisterClient_v1";
				return MakeRequestAsync<RemoteStatusClientRegisterJson_v1, RemoteStatusClientRegisterResult_v1>(server, path, json);
			}

			public static Task<RemoteStatusClientGetAccessClientsResult_v1> ClientGetAccessClients_v1Async(string server, RemoteStatusClientGetAccessClientsJson_v1 json, X509Certificate2 signWithCertificate)
			{
				string path = "api/RemoteStatus/ClientGetAccessClients_v1";
				return MakeRequestAsync<RemoteStatusClientGetAccessClientsJson_v1, RemoteStatusClientGetAccessClientsResult_v1>(server, path, json, signWithCertificate);
			}

			public static Task<RemoteStatusClientIssueRelayTokenResult_v1> ClientIssueRelayToken_v1Async(string server, RemoteStatusClientIssueRelayTokenJson_v1 json, X509Certificate2 signWithCertificate)
			{
				string path = "api/RemoteStatus/ClientIssueRelayToken_v1";
				return MakeRequestAsync<RemoteStatusClientIssueRelayTokenJson_v1, RemoteStatusClientIssueRelayTokenResult_v1>(server, path, json, signWithCertificate);
			}

			public static Task<RemoteStatusClientDisableResult_v1> DisableClient_v1Async(string server, RemoteStatusClientDisableJson_v1 json, X509Certificate2 signWithCertificate)
			{
				string path = "api/RemoteStatus/DisableClient_v1";
				return MakeRequestAsync<RemoteStatusClientDisableJson_v1, RemoteStatusClientDisableResult_v1>(server, path, json, signWithCertificate);
			}
		}
	}
}
