/*
 * Defines the kinds of rows in an IP info list: plain text, a fixed dashed separator, a runnable
 * command, and a text that is filled in later from a task. Each kind exposes its display text
 * through the abstract Text property, and callers tell them apart by type.
 */
using Obvilin.Common;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obvilin.ClientCommon.WPF {

	public abstract class IPLinkInfoRow {
		protected IPLinkInfoRow() {
		}

		public abstract string Text {
			get;
		}
	}

	public class IPLinkInfoRowInfo : IPLinkInfoRow {
		private string _str;

		public IPLinkInfoRowInfo(string str) {
			_str = str;
		}

		public override string Text {
			get {
				return _str;
			}
		}
	}

	public class IPLinkInfoRowSeparator : IPLinkInfoRow {
		public IPLinkInfoRowSeparator() {
		}

		public override string Text {
			get {
				return "--------";
			}
		}
	}

	public class IPLinkInfoRowCommand : IPLinkInfoRow {
		private Action _action;
		private string _str;
		private bool _disabled;

		public IPLinkInfoRowCommand(string str, Action action, bool disabled = false) {
			_action = action;
			_str = str;
			_disabled = disabled;
		}

		/// <summary>
		/// Runs the action whether or not Disabled is set; honouring Disabled is left to the
		/// caller.
		/// </summary>
		public void Execute() {
			_action();
		}

		public bool Disabled {
			get {
				return _disabled;
			}
		}

		public override string Text {
			get {
				return _str;
			}
		}
	}

	public class IPLinkInfoRowAsyncInfo : IPLinkInfoRow {
		private string _loadingText;
		private readonly Task<string> _resolvedTextTask;

		public IPLinkInfoRowAsyncInfo(string loadingText, Task<string> resolvedTextTask) {
			_loadingText = loadingText;
			_resolvedTextTask = resolvedTextTask;
		}

		public override string Text {
			get {
				return _loadingText;
			}
		}

		/// <summary>
		/// The continuation passes no scheduler, so it runs on TaskScheduler.Current. A faulted or
		/// cancelled task skips the callback with no error, and Text keeps returning the loading
		/// text.
		/// </summary>
		public void When(Action<string> when) {
			_resolvedTextTask.ContinueWith(t => {
				if (t.IsCompleted && !t.IsFaulted && !t.IsCanceled) {
					when(t.Result);
				}
			});
		}
	}
}
