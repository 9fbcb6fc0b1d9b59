using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.ProviderInterface;

namespace Obvilin.Client {
	/// <summary>Configures IPSec.</summary>
	internal class IPSecConfigurator {

		private const bool _preempt = false;

		/// <summary>Datatype which holds parsed filters.</summary>
		public class IPSecFilterList {
			IPSecFilter[] _filters = null;

			private IPSecFilterList(IPSecFilter[] filters) {
				_filters = filters;
			}

			/// <summary> To parse the output from an IPSEC show filterlist verbose command. </summary>
			public static IPSecFilterList ParseVerboseOutput(string verboseOutput) {
				// currently only the first filterlist in the command is supported

				// cut off extra filterlists
				var firstSet = verboseOutput.Split(new string[] { "---\r\n" }, 2, StringSplitOptions.None);

				var actualData = firstSet.FirstOrDefault();
				var wantedData = firstSet.LastOrDefault();

				// nothing found to say at all
				if (wantedData == verboseOutput)
					return null;

				// no filterlists at all
				if (wantedData == null)
					return null;

				// where the local IP is intended to be both the source and destination it should show up twice;
				// so when we get "<  My IP Addr >" we insert another one
				wantedData = wantedData.Replace("<  My IP Addr >", "<  My IP Addr >  <  My IP Addr >");

				// with newlines and tabs replaced:
				//    "   Mirrored: Yes Source: <  My IP Addr >       Source Mask: <whatever> Destination: <  My IP Addr >  Dest Mask: <whatever>  Protocol: 0 Source Port: 0 DestPort: 0     "
				// now because there are spaces in the form "<  My IP Addr >", we convert these to "<~~My~IP~Addr~>" and reconvert after
				const string intraTagWhitespaceReplacement = "~";
				var tags = new Regex("<(?<insidetag>[^>]+)>");
				// Spaces inside angle brackets become "~" so the whitespace split below keeps each
				// tag as one token.
				wantedData = tags.Replace(wantedData, match => "<" + match.Groups["insidetag"].Value.Replace(" ", intraTagWhitespaceReplacement) + ">"); // this is the first layer of replacement

				var splitRegex = new Regex(@"\s+", RegexOptions.Singleline);
				// Drops the empty strings that leading or trailing whitespace produces.
				var splitSpacedOut = splitRegex.Split(wantedData).Where(str => str != "");

				// Restores the spaces inside tags, so a local address token again equals
				// IPSecParsing.LocalIP.
				var chewedUpMoreTagsReplaced = splitSpacedOut.Select(str => tags.Replace(str, match => "<" + match.Groups["insidetag"].Value.Replace(intraTagWhitespaceReplacement, " ") + ">")); // this is the second layer of replacement


				// Each filter is taken as eight consecutive tokens, in the order the IPSecFilter
				// constructor reads them.
				var grabbedValuesBatched = GrabValues(chewedUpMoreTagsReplaced.ToArray(), 8);

				var grabbedValuesBatchedIntoRecords = grabbedValuesBatched.Where(m => m.Length >= 8).Select(m => new IPSecFilter(m));
				var filterList = grabbedValuesBatchedIntoRecords.ToArray();

				return new IPSecFilterList(filterList);
			}
		}


		/// <summary>Datatype which models a filter.</summary>
		class IPSecFilter {
			string _destinationPort;
			string _mirrored;
			string _source;
			string _sourceMask;
			string _destination;
			string _destinationMask;
			string _protocol;
			string _sourcePort;

			public string DestinationPort { get { return _destinationPort; } }
			public string Mirrored { get { return _mirrored; } }
			public string Source { get { return _source; } }
			public string SourceMask { get { return _sourceMask; } }
			/// <summary>
			/// Exact text comparison, which holds only because the spaces inside the tag were
			/// restored during parsing.
			/// </summary>
			public bool DestinationIsLocalIP { get { return Destination == IPSecParsing.LocalIP; } }
			public string Destination { get { return _destination; } }
			public string DestinationMask { get { return _destinationMask; } }
			public string SourcePort { get { return _sourcePort; } }
			public string Protocol { get { return _protocol; } }

			/// <summary>
			/// Expects at least eight values, by position: mirrored, source, source mask,
			/// destination, destination mask, protocol, source port, destination port.
			/// </summary>
			public IPSecFilter(string[] valuesFromVerbose) {
				_mirrored = valuesFromVerbose[0];
				_source = valuesFromVerbose[1];
				_sourceMask = valuesFromVerbose[2];
				_destination = valuesFromVerbose[3];
				_destinationMask = valuesFromVerbose[4];
				_protocol = valuesFromVerbose[5];
				_sourcePort = valuesFromVerbose[6];
				_destinationPort = valuesFromVerbose[7];
			}
		}


		static class IPSecParsing {
			internal const string LocalIP = "<  My IP Addr >";
		}


		/// <summary>
		/// Splits values into consecutive arrays of length period. Seventeen values with period 8
		/// give arrays of 8, 8 and 1. A trailing short array is still yielded.
		/// </summary>
		public static IEnumerable<string[]> GrabValues(string[] values, int period) {
			var accums = new List<string>();
			int i = 0;
			foreach (var str in values) {
				accums.Add(str);
				i++;
				if (i % period == 0) {
					yield return accums.ToArray();
					accums = new List<string>();
				}
			}

			if (accums.Any())
				yield return accums.ToArray();

			yield break;
		}


		public IPSecConfigurator(IProviderLog verboseLog = null) {
			_verboseLog = verboseLog;
		}


		private readonly IProviderLog _verboseLog;



		/// <summary> A batch runner that can take a bunch of commands and write a batch file and run it. </summary>
		class BatchRunner : IDisposable {
			
			public BatchRunner(Action<string> logger) {
				_verboseLogger = logger;
			}


			readonly Action<string> _verboseLogger;
			void Log(string str) {
				if (_verboseLogger == null)
					return;

				_verboseLogger(str);
			}


			readonly TemporaryFile _file = new TemporaryFile();
			readonly List<string> _commands = new List<string>();


			public void AddCommand(string command, Dictionary<string, string> parameters) {
				// Commands must start at the netsh context, for example "ipsec static ...",
				// because netsh is already the launched program.
				if (command.StartsWith("netsh")) throw new ArgumentException("Command should start with ipsec static", "command");
				// Keys go into the command line unquoted, so only letters are allowed. Values are
				// wrapped in double quotes.
				if (parameters.Any(p => p.Key.Any(c => !Char.IsLetter(c)))) throw new ArgumentException("Parameter names must be all letters");

				string invocation = FormInvocation(command, parameters);

				_commands.Add(invocation);

				Log("IPSEC BATCHING UP: " + invocation);			}


			bool _hasRun = false;
			public string RunAll() {
				// Set before the empty check, so an empty batch still counts as run and disposes
				// without throwing.
				_hasRun = true;

				if (_commands.Count == 0) {
					// never mind!
					return null;
				}

				// One command per line. netsh -f runs the file line by line, and the commands
				// carry no "netsh" prefix.
				_file.WriteContents(String.Join(Environment.NewLine, _commands));

				Log("IPSEC BATCH WRITTEN TO: " + _file.FullPath);

				string arguments = "-f \"" + _file.FullPath + "\"";

				// launch
				ProcessStartInfo startinf = new ProcessStartInfo {
					FileName = "netsh",
					Arguments = arguments,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
				};
				string outp, err;
				using (var process = new Process()) {
					var outputListening = new StringBuilder();
					var errStream = new StringBuilder();
					process.OutputDataReceived += (sender, args) => outputListening.AppendLine(args.Data);
					process.ErrorDataReceived += (sender, args) => errStream.AppendLine(args.Data);
					process.StartInfo = startinf;
					// Both streams are read asynchronously while waiting for exit. Otherwise a
					// full output pipe could block the child and WaitForExit would never return.
					Task.Factory.StartNew(() => {
						// weird but OK http://stackoverflow.com/questions/139593/processstartinfo-hanging-on-waitforexit-why/2715027#2715027
						process.Start();
						process.BeginOutputReadLine();
						process.BeginErrorReadLine();
						process.WaitForExit();
					}).Wait();

					// Read only after WaitForExit, once the asynchronous readers have been
					// drained.
					outp = outputListening.ToString();
					err = errStream.ToString();
					if (_verboseLogger != null) {
						Log("IPSEC BATCH RUN: " + startinf.Arguments);
						Log("IPSEC BATCH RESULT [OUT]: ");
						foreach (string str in outp.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
							Log("  " + str);
						Log("IPSEC BATCH RESULT [ERR]: ");
						foreach (string str in err.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
							Log("  " + str);
					}
				}


				return outp;
			}


			/// <summary>
			/// Logs if RunAll was never called. Every using block is expected to reach RunAll, or
			/// this is logged on exit.
			/// </summary>
			public void Dispose() {
				if (!_hasRun) {
					Log("Batch runner never actually run!");
				}

				if (_file != null)
					_file.Dispose();
			}

		}


		string Run(string command, Dictionary<string, string> parameters) {
			if (command.StartsWith("netsh")) throw new ArgumentException("Command should start with ipsec static", "command");
			if (parameters.Any(p => p.Key.Any(c => !Char.IsLetter(c)))) throw new ArgumentException("Parameter names must be all letters");

			string invocation = FormInvocation(command, parameters);

			// launch
			ProcessStartInfo startinf = new ProcessStartInfo {
				FileName = "netsh",
				Arguments = invocation,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			string outp, err;
			using (var process = new Process()) {
				var outputListening = new StringBuilder();
				var errStream = new StringBuilder();
				process.OutputDataReceived += (sender, args) => outputListening.AppendLine(args.Data);
				process.ErrorDataReceived += (sender, args) => errStream.AppendLine(args.Data);
				process.StartInfo = startinf;
				Task.Factory.StartNew(() => {
					// weird but OK http://stackoverflow.com/questions/139593/processstartinfo-hanging-on-waitforexit-why/2715027#2715027
					process.Start();
					process.BeginOutputReadLine();
					process.BeginErrorReadLine();
					process.WaitForExit();
				}).Wait();


				outp = outputListening.ToString();
				err = errStream.ToString();

				if (_verboseLog != null) {
					Log("IPSEC RUN: " + startinf.Arguments);
					Log("IPSEC RESULT [OUT]: ");
					foreach (string str in outp.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
						Log("  " + str);
					Log("IPSEC RESULT [ERR]: ");
					foreach (string str in err.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
						Log("  " + str);
				}
			}


			return outp;
		}

		static string FormInvocation(string command, Dictionary<string, string> parameters) {
			// For example, ("ipsec static delete filterlist", {name: "x"}) gives: ipsec static
			// delete filterlist name="x". With no parameters it leaves a trailing space.
			return command + " " + String.Join(" ", parameters.Select(kvp => kvp.Key + "=\"" + kvp.Value + "\""));
		}

		void Log(string str) {
			if (_verboseLog == null)
				return;

			_verboseLog.Log(str, false);
		}


		public bool CheckIPSecSupportAvailable() {
			string str = Run("ipsec", new Dictionary<string, string> { });

			// this doesn't adequately determine if IPSec is not available, merely whether the tool is or not
			bool seemsSupported = str.Contains("dump") && str.Contains("dynamic") && str.Contains("?");

			return seemsSupported;
		}







		// the basic tags that all Obvilin IPSec objects have; and the warning
		public static readonly string obvilinPrefix = "$OBVILIN$";
		public static readonly string obvilinPolicyName = obvilinPrefix + "policy";
		public static readonly string obvilinFilterlistNamePrefix = obvilinPrefix + "filterlist";
		public static readonly string obvilinFilteractionName = obvilinPrefix + "filteraction";
		public static readonly string obvilinRuleName = obvilinPrefix + "rule";
		static readonly string handsoff = 
			"The Obvilin IPSec policy and its constituent parts are used and managed by Obvilin to maintain a block list. "
			+ "Do not make changes manually. If necessary, 'un-assign' the " + obvilinPolicyName + " IPSec policy.";


		static string DescriptionWithWarning(string str) {
			// Description layout: "$DESC:" + text + "$WARN:" + the hands-off warning.
			return "$DESC:" + str + "$WARN:" + handsoff;
		}


		// list of filterlists we've made so we can safely clear them away at the next update
		static List<string> _previousFilterlistNames = new List<string>();


		// track the previously set-up ranges block
		// we don't bother removing and redoing the filters, etc, when they are unchanged
		public void SetupFilterlistAndRuleForIPRangesAndSwitchOver(IPRange[] ranges, CancellationToken cancellationToken) {

			var blocksFingerprint = String.Join(",", from ipr in ranges select ipr.ToString() into str orderby str select str);

			// An unchanged block set runs no netsh commands at all. The fingerprint is static, so
			// this holds across every instance in the process.
			if (blocksFingerprint == _previousIPBlockRangeFingerprint)
				return;

			// the filters
			// these are done as filter id's up to now, put in the new ones and switch to them
			// then delete the old ones; there is a little bit of flickering around when the block
			// comes into action, but not noticably a problem

			var singleIps = new List<string>();
			var netRanges = new List<Tuple<string, string, string>>(); // tuple of <cidr ip, cidr length, ip ranges input>
			foreach (IPRange ipr in ranges) {
				if (ipr.CoversSingleAddress) {
					singleIps.Add(ipr.FirstAddress.ToString());
				} else {
					var masks = ipr.GetCIDRMasks();
					foreach (var m in masks) {
						netRanges.Add(Tuple.Create(m.Address.ToString(), m.CidrLength.ToString(), ipr.ToString()));
					}
				}
			}

			// Checked before any command is queued, so cancelling here leaves IPSec untouched.
			cancellationToken.ThrowIfCancellationRequested();

			// create the filterlist
			string filterlistName = obvilinFilterlistNamePrefix + DateTime.UtcNow.ToString("yyMMddHHmmssff") + "-" + Guid.NewGuid().ToString().Substring(0, 3);
			var sw = Stopwatch.StartNew();
			Log("$" + filterlistName + "$ Setup filterlist started");
			using (var batchRunner = BeginBatch()) {

				batchRunner.AddCommand("ipsec static add filterlist", new Dictionary<string, string> {
					{"name", filterlistName},
					{"description", handsoff}
				});

				bool someAdded = false;
				cancellationToken.ThrowIfCancellationRequested();
				foreach (var singleBlockee in singleIps) {
					someAdded = true;
					batchRunner.AddCommand("ipsec static add filter", new Dictionary<string, string> {
						{"filterlist", filterlistName},
						{"description", handsoff},
						{"srcaddr", singleBlockee},
						{"dstaddr", "Me"},
						{"mirrored", "no"}
					});
				}

				cancellationToken.ThrowIfCancellationRequested();
				foreach (var net in netRanges) {
					someAdded = true;
					var ip = net.Item1;
					var mask = net.Item2;
					var src = net.Item3;
					batchRunner.AddCommand("ipsec static add filter", new Dictionary<string, string> {
						{"filterlist", filterlistName},
						{"description", handsoff + " This filter is part of the range " + src + "."},
						{"srcaddr", ip},
						{"srcmask", mask},
						{"dstaddr", "Me"},
						{"mirrored", "no"}
					});
					// Cancelling inside the using block skips RunAll, so Dispose logs this
					// as the block exits.
					cancellationToken.ThrowIfCancellationRequested();
				}

				// With no filters, the rule is only deleted. A rule on an empty list is never set
				// up.
				if (someAdded) {
					// delete duplicate and store the fingerprint
					// we could be comming here bceause a previous update did not successfully re-up to IPSec
					// in that case we might be creating another Obvilin rule, we might not
					// if there's another one, we'd be caused the problem we're trying to fix here
					batchRunner.AddCommand("ipsec static delete rule", new Dictionary<string, string> {
						{ "name", obvilinRuleName },
						{ "policy", obvilinPolicyName }
					});
					// we create an empty filterlist because IPSEC ADD RULE with nothing for filterlist actually creates a
					// default filter, even if I don't specify one
					RecreateEmptyRule(filterlistName, batchRunner);
					// Points the freshly created rule at the new filterlist and the block action,
					// then activates it.
					batchRunner.AddCommand("ipsec static set rule", new Dictionary<string, string> {
						{ "name", obvilinRuleName },
						{"policy", obvilinPolicyName },
						{"filterlist", filterlistName },
						{"filteraction", obvilinFilteractionName },
						{"description", handsoff},
						{"activate", "yes"}
					});
				} else {
					// nothing to add to the filterlist, we should delete the rule in case there's one there
					batchRunner.AddCommand("ipsec static delete rule", new Dictionary<string, string> {
						{ "name", obvilinRuleName },
						{"policy", obvilinPolicyName }
					});
				}

				// flush out old filterlist
				foreach (string fln in _previousFilterlistNames) {
					// Old filterlists are deleted only after the rule has been pointed at the new
					// list. Blocking therefore switches over rather than dropping out between
					// lists.
					batchRunner.AddCommand("ipsec static delete filterlist", new Dictionary<string, string> {
						{ "name", fln }
					});
				}
				// The list is replaced before the batch runs. It names only the filterlist queued
				// in this call, which the next update will delete.
				_previousFilterlistNames.Clear();
				_previousFilterlistNames.Add(filterlistName);

				batchRunner.RunAll();

				// This is reached only after RunAll returns. If cancellation or a failure throws
				// earlier, the old fingerprint stays and the next call with the same ranges
				// rebuilds everything.
				_previousIPBlockRangeFingerprint = blocksFingerprint;
			}
			Log("$" + filterlistName + "$ Setup filterlist ended; " + sw.Elapsed);
		}



		public void SetupBasicRules() {
			// basic rules.... these won't need changing as the IP filters are stored somewhere else later
			using (var batchRunner = BeginBatch()) {
				batchRunner.AddCommand("ipsec static add policy", new Dictionary<string, string>{
					{"name", obvilinPolicyName},
					{"description", handsoff},
					{"activatedefaultrule", "no"},
					{"pollinginterval", "1"},
				});

				batchRunner.AddCommand("ipsec static add filteraction", new Dictionary<string, string>{
					{"name", obvilinFilteractionName},
					{"description", handsoff},
					{"action", "block"},
				});

				// This name has no timestamp. It is not added to _previousFilterlistNames, so
				// later updates do not delete it.
				string filterlistName = obvilinFilterlistNamePrefix + Guid.NewGuid().ToString().Substring(0, 5);
				batchRunner.AddCommand("ipsec static add filterlist", new Dictionary<string, string>{
					{"name", filterlistName},
					{"description", handsoff},
				});
				RecreateEmptyRule(filterlistName, batchRunner);

				// The default rule is switched off so that only the block rule acts.
				batchRunner.AddCommand("ipsec static set defaultrule", new Dictionary<string, string>{
					{"policy", obvilinPolicyName},
					{"activate", "no"},
				});


				// finally activate
				batchRunner.AddCommand("ipsec static set policy", new Dictionary<string, string>{
					{"name", obvilinPolicyName},
					{"assign", "yes"},
				});

				batchRunner.RunAll();
			}
		}

		/// <summary>
		/// Order matters. The placeholder filter has to exist before "add rule", and it is removed
		/// only afterwards, leaving the rule on a list that holds just the real filters queued
		/// around it.
		/// </summary>
		void RecreateEmptyRule(string filterlistName, BatchRunner batchRunner) {

			/* An IPSEC rule will not be created if there is no filter in that rule's filterlist!!! 
			 * (as far as we know) so we put in one default filter which cannot ever match which we'll right
			 * away delete. 
			 */
			batchRunner.AddCommand("ipsec static add filter", new Dictionary<string, string> {
					{"filterlist", filterlistName},
					{"description", handsoff},
					{"srcaddr", "222.222.222.222"},
					{"dstaddr", "Me"},
					{"mirrored", "no"}
				});

			batchRunner.AddCommand("ipsec static add rule", new Dictionary<string, string> {
					{"name", obvilinRuleName},
					{ "policy", obvilinPolicyName},
					{ "filterlist", filterlistName },
					{ "filteraction", obvilinFilteractionName },
					{ "description", handsoff},
				});
			batchRunner.AddCommand("ipsec static delete filter", new Dictionary<string, string> {
					{"filterlist", filterlistName},
					{"srcaddr", "222.222.222.222"},
					{"dstaddr", "Me"},
					{"mirrored", "no"}
				});
		}




		public IPSecFilterList ShowObvilinFilterlist() {
			var str = Run("ipsec static show filterlist", new Dictionary<string, string> {
				{"name", _previousFilterlistNames.LastOrDefault() ?? obvilinFilterlistNamePrefix},
				{"format", "table"},
				{"wide", "yes"},
				{"level", "verbose"}
			});

			var parsed = IPSecFilterList.ParseVerboseOutput(str);

			return parsed;
		}



		public void DumpConfigurationToPath(string tempFile) {
			var str = Run("ipsec static exportpolicy", new Dictionary<string, string> {
				{"file", tempFile}
			});
		}


		public void RemoveFilterlists(string[] filterlists) {
			using (var batchRunner = BeginBatch()) {
				foreach (var fl in filterlists) {
					batchRunner.AddCommand("ipsec static delete filterlist", new Dictionary<string, string> {
						{"name", fl}
					});
				}

				batchRunner.RunAll();
			}
		}

		static string _previousIPBlockRangeFingerprint = null;



		private BatchRunner BeginBatch() {
			// A null logger makes BatchRunner skip all logging.
			return new BatchRunner(_verboseLog == null ? (Action<string>)null : str => _verboseLog.Log(str, false));
		}
	}
}
