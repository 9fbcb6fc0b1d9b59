#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

namespace Shell
{
    /// <summary>
    /// The metrics panel: the last metrics the selected service reported, one row per metric key
    /// with its value.
    /// </summary>
    public sealed class MetricsPanelView : UserControl
    {
        private readonly ListView list = new ListView();

        public MetricsPanelView()
        {
            var view = new GridView();
            foreach (var column in new[] { nameof(MetricRow.Key), nameof(MetricRow.Value) })
            {
                view.Columns.Add(new GridViewColumn { DisplayMemberBinding = new Binding(column) });
            }
            list.View = view;
            Content = list;
            ViewModel = new MetricsPanelViewModel(rows => Dispatcher.BeginInvoke(new Action(() => list.ItemsSource = rows)));
        }

        public MetricsPanelViewModel ViewModel { get; }

        /// <summary>
        /// The connection of the service whose metrics are shown.
        /// </summary>
        public IServiceConfigurationConnection? Endpoint { get; set; }
    }

    public sealed record MetricRow(string Key, object? Value);

    /// <summary>
    /// Follows the selected service's latest metrics and hands them on as rows.
    /// </summary>
    public sealed class MetricsPanelViewModel
    {
        private readonly Action<IReadOnlyList<MetricRow>> showRows;
        private IDisposable? subscription;

        public MetricsPanelViewModel(Action<IReadOnlyList<MetricRow>> showRows)
        {
            this.showRows = showRows;
        }

        public void SetAvailableObvilinServiceSource(ICurrentValue<AvailableObvilinService> source)
        {
            subscription?.Dispose();
            subscription = source.AsObservable()
                .Select(service => service?.LatestKnownMetrics.AsObservable() ?? Observable.Return<(IReadOnlyList<BlipMetric>, DateTime)?>(null))
                .Switch()
                .Subscribe(metrics => showRows((metrics?.Item1 ?? Array.Empty<BlipMetric>()).Select(ToRow).ToList()));
        }

        private static MetricRow ToRow(BlipMetric metric) => metric switch
        {
            BlipBooleanMetric boolean => new MetricRow(metric.Key, boolean.Value),
            BlipLongMetric number => new MetricRow(metric.Key, number.Value),
            BlipTextMetric text => new MetricRow(metric.Key, text.Value),
            BlipEnumMetric choice => new MetricRow(metric.Key, choice.TextValue),
            _ => new MetricRow(metric.Key, null)
        };
    }
}
