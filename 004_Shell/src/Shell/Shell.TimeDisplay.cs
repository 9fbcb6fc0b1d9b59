namespace Shell
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ReactiveUI;

    internal sealed partial class TimeDisplayView
    {
        /// <summary>
        /// While shown, every change of the time, its fallback, the time settings or the zone
        /// override redraws the view.
        /// </summary>
        private void OnActivated(CompositeDisposable disposables)
        {
            LogActivation();
            var updater = new DisplayUpdater { owner = this };
            this.WhenAnyValue(v => v.DisplayedTime, v => v.TimeContext, v => v.OverrideTimeZoneToShow, v => v.DisplayedTimeOrFallback)
                .Select(t => (t.Item1, t.Item2.CurrentTimeSettings, t.Item3, t.Item4))
                .ObserveOnDispatcher()
                .Subscribe(updater.RenderFromTuple)
                .DisposeWith(disposables);
            Disposable.Create(LogDeactivation).DisposeWith(disposables);
        }
    }

    /// <summary>
    /// The details popup of a shown time: the time in each zone the views can show.
    /// </summary>
    internal sealed class TimeInfoPanel : Border
    {
        private TimeDetails? shownInfo;

        public TimeInfoPanel()
        {
            Padding = new Thickness(6);
            Background = SystemColors.ControlBrush;
        }

        public TimeDetails? ShownInfo
        {
            get => shownInfo;
            set
            {
                shownInfo = value;
                var lines = new StackPanel();
                if (value is { } info)
                {
                    foreach (var zone in new[] { TimeReference.Origin, TimeReference.UTC, TimeReference.Local })
                    {
                        var (text, offset) = info.Second.FormatTimestamp(info.First, zone, true);
                        lines.Children.Add(new TextBlock { Text = ClockFonts.GetFontForZone(zone).Item1 + " " + text + " (" + offset + ")" });
                    }
                }

                Child = lines;
            }
        }
    }
}
