/*
 * Shows in-app log messages live in a tree list and lets the user copy the selected entries. The
 * constructor registers OnLogRecord as the logger; it writes each message into a bounded channel
 * of 85 slots. PumpEntriesAsync runs on a thread-pool task and drains the channel in batches. It
 * hands each batch to the UI thread through the Dispatcher, where AddEntries appends the batch,
 * trims the store to the newest 100 entries and can scroll to the bottom. On closing, the window
 * cancels the shared token and completes the channel, which ends the pump.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;
using DynamicData.Binding;
using Obvilin.Known;

#nullable enable
#pragma warning disable 1591

namespace Shell
{
    /// <summary>
    /// Interaction logic of the log viewer window.
    /// </summary>
    public sealed partial class LogViewerWindow : global::System.Windows.Window
    {
        /// <summary>
        /// Set by OnEntryDropped whenever the full channel discards a message.
        /// </summary>
        private bool _hasDroppedEntries;
        /// <summary>
        /// Created only outside design mode, so in the designer it stays unassigned.
        /// </summary>
        private Channel<InAppLogMessage> _entryChannel;
        /// <summary>
        /// Caches the result of the visual-tree search, so the search runs at most once per window.
        /// </summary>
        private ScrollViewerHandle? _scrollViewerHandle;
        private readonly LogEntryStore _entryStore;
        /// <summary>
        /// Shared by the pump loop and OnClosing, and cancelled only when the window closes.
        /// </summary>
        private CancellationTokenSource _cancellation = new CancellationTokenSource ();

        /// <summary>
        /// Constructor.
        /// </summary>
        public LogViewerWindow (
        )
        {
            this.InitializeComponent ();

            _entryStore = new LogEntryStore ();

            // The adapter treats the store root as the only item with children, so the log entries
            // show as a flat list under it.
            logTreeView.ItemAdapter = new LogTreeAdapter ();
            logTreeView.RootItem = _entryStore;

            // Not relevant in the design mode.
            if (global::System.ComponentModel.DesignerProperties.GetIsInDesignMode (this)) return;

            // With DropWrite, a write to a full channel discards the new message and reports it to
            // OnEntryDropped, so the logger is never blocked by a slow UI.
            _entryChannel = global::System.Threading.Channels.Channel.CreateBounded<InAppLogMessage> (new global::System.Threading.Channels.BoundedChannelOptions (85) { FullMode = global::System.Threading.Channels.BoundedChannelFullMode.DropWrite }, OnEntryDropped);

            // Pump the incoming log entries into the window.
            _ = global::System.Threading.Tasks.Task.Run (PumpEntriesAsync);

            // Listen to log records.
            InAppLog.SetInAppLogger(OnLogRecord);
        }

        /// <summary>
        /// Closing event.
        /// </summary>
        /// <param name="e">Required, event args.</param>
        protected override
        void
        OnClosing (
            global::System.ComponentModel.CancelEventArgs e
        )
        {
            // Cancelling first stops the pump loop and aborts its pending WaitToReadAsync before
            // the channel is completed.
            _cancellation.Cancel ();
            _ = _entryChannel.Writer.TryComplete (default);
            base.OnClosing (e);
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.BeginInvoke, because it changes the bound
        /// collection and scrolls the viewer.
        /// </summary>
        private
        void
        AddEntries (
            InAppLogMessage[] items
        )
        {
            var source = _entryStore.GetEntries ();

            source.AddRange (items.Select (entry => new LogEntry (timestamp: entry.When, source: entry.Source, message: entry.Message)));

            // Keeps only the newest 100 entries; for example, 95 stored plus a batch of 20 gives
            // 115, so the first 15 are removed.
            if (source.Count > 100)
            {
                source.RemoveRange (0, source.Count - 100);
            }

            if (autoScrollCheckBox.IsChecked.GetValueOrDefault ())
            {
                // The search runs on the first auto-scroll and its result is stored even when no
                // ScrollViewer was found.
                _scrollViewerHandle ??= new ScrollViewerHandle (FindScrollViewer (logTreeView));

                if (_scrollViewerHandle is var handle && handle is not null)
                {
                    handle.ScrollViewer?.ScrollToBottom ();
                }
            }
        }

        /// <summary>
        /// Searches breadth-first from the given element and returns the shallowest ScrollViewer in
        /// its visual tree, or null if there is none.
        /// </summary>
        private static global::System.Windows.Controls.ScrollViewer? FindScrollViewer (System.Windows.DependencyObject dependencyObject)
        {
            Queue<DependencyObject> frontier = new (new DependencyObject[] { dependencyObject });
            do
            {
                DependencyObject dep = frontier.Dequeue ();
                if (dep is ScrollViewer scrollViewer)
                {
                    return scrollViewer;
                }

                for (int index = 0; index < VisualTreeHelper.GetChildrenCount (dep); index++)
                {
                    frontier.Enqueue (VisualTreeHelper.GetChild (dep, index));
                }
            }
            while (frontier.Count > 0);

            return null;
        }

        private
        void
        OnCopyExecuted (
            System.Object? sender,
            System.Windows.Input.ExecutedRoutedEventArgs e
        )
        {
            var sb = new StringBuilder ();

            // Only selected items that are LogEntry are copied, so the store root item is skipped.
            foreach (var next in logTreeView.SelectedItems.OfType<LogEntry> ())
            {
                next.WriteTo (sb);
            }

            Clipboard.SetText (sb.ToString ());
        }

        private void OnEntryDropped (InAppLogMessage entry)
        {
            _hasDroppedEntries = true;
        }

        /// <summary>
        /// The pool gives out reusable batch buffers, so a new array is not allocated for every
        /// wake-up.
        /// </summary>
        private async Task PumpEntriesAsync ()
        {
            var pool = ArrayPool<InAppLogMessage>.Create ();
            var reader = _entryChannel.Reader;

            while (!_cancellation.IsCancellationRequested)
            {
                // A false result means the channel is completed and no more data will arrive; the
                // loop then checks the cancellation flag again.
                if (!await reader.WaitToReadAsync (_cancellation.Token))
                {
                    continue;
                }

                InAppLogMessage[]? entries = null;
                try
                {
                    // Rent can return an array longer than 20, and the loop fills up to the
                    // array's real length.
                    entries = pool.Rent (20);
                    var length = entries.Length;
                    // Count starts at -1 and ends at the index of the last filled slot; for
                    // example, 3 reads leave count at 2, and the batch is slots 0 to 2.
                    var count = -1;
                    var j = 0;
                    while (j < length && reader.TryRead (out var entry))
                    {
                        entries[j] = entry;
                        count++;

                        j++;
                    }

                    // Update the log window with the next batch of logs.
                    if (count > -1)
                    {
                        // The batch is copied out of the rented array because that array goes back
                        // to the pool before the UI thread runs AddEntries.
                        var batch = entries[0..(count + 1)].ToArray ();
                        _ = Dispatcher.BeginInvoke (new Action (() => AddEntries (batch)));
                    }
                }
                finally
                {
                    // The array is returned without clearing, so old messages stay in it, but only
                    // slots freshly filled in each round are copied into a batch.
                    if (entries is not null) pool.Return (entries, clearArray: false);
                }
            }
        }

        private
        void
        OnLogRecord (
            InAppLogMessage entry
        )
        {
            // It either writes it, or not.
            _ = _entryChannel.Writer.TryWrite (entry);
        }

        /// <summary>
        /// Wraps the ScrollViewer, which may be null, so that a finished search can be told apart
        /// from one that has not run yet.
        /// </summary>
        private sealed record ScrollViewerHandle (global::System.Windows.Controls.ScrollViewer? ScrollViewer);

        private sealed class LogEntryStore
        {
            private readonly global::DynamicData.Binding.ObservableCollectionExtended<LogEntry> _entries = new global::DynamicData.Binding.ObservableCollectionExtended<LogEntry> ();

            public global::DynamicData.Binding.ObservableCollectionExtended<LogEntry> GetEntries (
            ) => _entries;
        }

        private sealed class LogEntry
        {
            private readonly global::System.DateTime _time;
            private readonly global::System.String _source;
            private readonly global::System.String _message;

            public LogEntry (
                global::System.DateTime timestamp,
                global::System.String source,
                global::System.String message
            )
            {
                _time = timestamp;
                _source = source;
                _message = message;
            }

            public global::System.DateTime Time => _time;
            public global::System.String Source => _source;
            public global::System.String Message => _message;

            public void WriteTo (
                global::System.Text.StringBuilder sb
            )
            {
                // Writes one line per entry: the formatted time, a separator, the source, another
                // separator and the message, ending with a newline.
                _ = sb.Append (this.Time.ToString (StringTable.Lookup (-274440218)));
                _ = sb.Append (StringTable.Lookup (-274344354));
                _ = sb.Append (this.Source);
                _ = sb.Append (StringTable.Lookup (-274385254));
                _ = sb.AppendLine (this.Message);
            }
        }

        /// <summary>
        /// Gives the tree list a two-level shape, with the store as parent and the log entries as
        /// children.
        /// </summary>
        private sealed class LogTreeAdapter : global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemAdapter
        {
            public LogTreeAdapter (
            )
            {
            }

            public override
            bool
            CanHaveChildren (
                global::ActiproSoftware.Windows.Controls.Grids.TreeListBox treeListView,
                global::System.Object item
            ) => item is LogEntryStore;

            public override
            global::System.Collections.IEnumerable?
            GetChildren (
                global::ActiproSoftware.Windows.Controls.Grids.TreeListBox treeListView,
                global::System.Object item
            ) => item is LogEntryStore group ? group.GetEntries () : null;
        }
    }
}
