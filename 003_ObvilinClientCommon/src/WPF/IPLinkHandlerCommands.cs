/*
 * Holds four callbacks for adding to and removing from a blacklist, adding to a whitelist and
 * forgiving a block. The two add actions take a string argument. The callbacks are fixed in the
 * constructor, exposed read-only and not checked for null.
 */
using System;

namespace Obvilin.ClientCommon.WPF {

	public class IPLinkHandlerCommands {
		private readonly Action<string> _addToBlacklist;
		private readonly Action _removeFromBlacklist;
		private readonly Action<string> _addToWhitelist;
		private readonly Action _forgiveBlock;

		public IPLinkHandlerCommands(Action<string> addToBlacklist, Action removeFromBlacklist, Action<string> addToWhitelist, Action forgiveBlock) {
			_addToBlacklist = addToBlacklist;
			_removeFromBlacklist = removeFromBlacklist;
			_addToWhitelist = addToWhitelist;
			_forgiveBlock = forgiveBlock;
		}

		public Action<string> AddToBlacklist {
			get {
				return _addToBlacklist;
			}
		}

		public Action<string> AddToWhitelist {
			get {
				return _addToWhitelist;
			}
		}

		public Action ForgiveBlock {
			get {
				return _forgiveBlock;
			}
		}

		public Action RemoveFromBlacklist {
			get {
				return _removeFromBlacklist;
			}
		}
	}
}
