using System;

namespace Obvilin.Core {
	/// <summary>
	/// Raised by DetectorLogDataLoader when a load has finished.
	/// </summary>
	public class OnDataLoadedEventArgs : EventArgs {
	}
}
