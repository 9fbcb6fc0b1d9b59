using System.Windows;
using System.Windows.Controls;
using Obvilin.Client.LocalDatabase;
using Obvilin.Core;

namespace Obvilin.Client.Wpf.UserControls {
    /// <summary>
    /// This user control encapsulates the row of the new entry row in winlogon log viewer
    /// </summary>
    public class WinlogonNewEntryRow : WinlogonLoginFailRow {

        /// <summary>
        /// default constructor
        /// </summary>
        public WinlogonNewEntryRow() {
        } // end ctor

        /// <summary>
        /// Created once, when the type is first used, and every caller gets this same object; as a
        /// WPF element it belongs to the thread that created it.
        /// </summary>
        private static WinlogonNewEntryRow _instance = new WinlogonNewEntryRow();

        /// <summary> singleton instance </summary>
        public static WinlogonNewEntryRow Instance {
            get { return _instance; }
        } // end Instance

    } // end class
} // end namespace
