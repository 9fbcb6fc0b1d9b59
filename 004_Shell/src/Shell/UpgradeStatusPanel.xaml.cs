/*
 * Shows one endpoint node's upgrade status in a WPF panel. Setting PotentialEndpointViewModel runs
 * UpdateNodeBinding, which binds AvailableOrCurrentUpgradeStatusInfo to the availability object
 * for that node. Each change of that property, or of CombinedInfoValue, runs RefreshStatus and
 * then ApplyStatus. ApplyStatus sets the text, the visibilities and the tooltip, pushes the
 * started flag that enables the action border, and binds the progress view one-way to a view model
 * held through a weak reference. Static reactive values are created once on first load and shared
 * by every panel. The action button starts the update for the current status.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Reactive;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obvilin.BlipData.Common;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;

namespace Shell
{
    /// <summary>
    /// Interaction logic for UpgradeStatusPanel.xaml
    /// </summary>
    public sealed partial class UpgradeStatusPanel : UserControl
    {
        /// <summary>
        /// Holds whether the service is started. It starts false, ApplyStatus writes it, and
        /// isStartedValue exposes it for the IsEnabled binding set up in OnLoaded.
        /// </summary>
        private readonly SerialCurrentValue<bool> isStarted;
        private readonly ReactiveValue<bool> isStartedValue;
        /// <summary>
        /// The node the panel is bound to. It is null while no view model is set or the view model
        /// has no node.
        /// </summary>
        private Guid? nodeId;

        /// <summary>
        /// Its change callback makes UpdateNodeBinding run each time the endpoint view model is set
        /// or replaced.
        /// </summary>
        public static readonly DependencyProperty PotentialEndpointViewModelProperty = DependencyProperty.Register(StringTable.Lookup(-274416420), propertyType: typeof(EndpointItemViewModel), ownerType: typeof(UpgradeStatusPanel), typeMetadata: new PropertyMetadata(propertyChangedCallback: OnPotentialEndpointViewModelChanged));

        private static void OnPotentialEndpointViewModelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is UpgradeStatusPanel panel)
            {
                panel.UpdateNodeBinding();
            }
        }

        private void UpdateNodeBinding()
        {
            var viewModel = PotentialEndpointViewModel;
            var newNodeId = viewModel?.NodeID;

            // Rebinding happens only when the node changes. A new view model for the same node, or
            // null followed by null, leaves the existing binding and the availability object it
            // came from in place.
            if (nodeId != newNodeId)
            {
                nodeId = newNodeId;
                // Another node's status must move the progress binding, so the view model bound
                // for the earlier node is let go before the new binding applies its status.
                boundViewModel = null;

                // In string concatenation a null node id becomes an empty string, so this line
                // also logs the reset case.
                log.Log(StringTable.Lookup(-274415824) + newNodeId + StringTable.Lookup(-274415803) + (viewModel == null ? StringTable.Lookup(-274374186) : StringTable.Lookup(-274415759)));

                if (newNodeId != null)
                {
                    // newNodeId was just checked for null, so this value is the real node id.
                    var id = newNodeId.GetValueOrDefault();
                    // The availability object becomes the binding Source. Later changes to its
                    // status property reach AvailableOrCurrentUpgradeStatusInfoProperty and,
                    // through its change callback, run ApplyStatus.
                    var availability = App.ServiceUpgradeAvailability.Get(id, viewModel);
                    var binding = new Binding()
                    {
                        Source = availability,
                        Path = new PropertyPath(StringTable.Lookup(-274415774))
                    };
                    SetBinding(AvailableOrCurrentUpgradeStatusInfoProperty, binding);
                }
                else
                {
                    // Clearing the binding returns the property to its registered default of null.
                    // That change runs ApplyStatus(null), which hides the panel's parts.
                    BindingOperations.ClearBinding(this, AvailableOrCurrentUpgradeStatusInfoProperty);
                }
            }
        }

        private static readonly InAppLogger log = InAppLog.MakeLogger(StringTable.Lookup(-274416413));

        public EndpointItemViewModel? PotentialEndpointViewModel
        {
            get
            {
                return (EndpointItemViewModel?)GetValue(PotentialEndpointViewModelProperty);
            }
            set
            {
                SetValue(PotentialEndpointViewModelProperty, value);
            }
        }

        private void RefreshStatus()
        {
            ApplyStatus(AvailableOrCurrentUpgradeStatusInfo);
        }

        /// <summary>
        /// A null info resets the whole panel. A non-null info fills it in and may move the
        /// progress binding, as the comments below explain.
        /// </summary>
        private void ApplyStatus(App.ServiceUpgradeAvailability.AvailableOrCurrentUpgradeStatusInfo? info)
        {
            log.Log(StringTable.Lookup(-274415685) + info?.VersionText);

            if (info != null)
            {
                // The info deconstructs into ten values. Only the first six are used. showInfo and
                // showProgress are locals, so the success check below can override them without
                // touching info.
                var (viewModel, versionText, showInfo, showProgress, showUpdate, toolTipText, _, _, _, _) = info;

                statusText.Text = versionText;

                // A final verdict of Success hides the "available" text and the progress view. For
                // example, with showInfo and showProgress both true and a Success verdict, both
                // views end up Collapsed.
                if (viewModel?.ActualUpgradeStatusViewModel?.FinalVerdict is { } finalVerdict && finalVerdict.FinalVerdict() == ActualUpgradeStatusViewModel.FinalVerdictValue.Success)
                {
                    showInfo = showProgress = false;
                }

                // The started flag changes only when an AvailableObvilinService is present.
                // Otherwise it keeps its last value, which is false from construction or after a
                // null status.
                if (info.AvailableObvilinService is { IsStarted: var started })
                {
                    isStarted.Succeed(started);
                }

                availableText.Visibility = showInfo ? Visibility.Visible : Visibility.Collapsed;
                progressView.Visibility = showProgress ? Visibility.Visible : Visibility.Collapsed;
                actionButton.Visibility = showUpdate ? Visibility.Visible : Visibility.Collapsed;

                // A tooltip is shown only for non-blank text, and it gets a fixed prefix. Empty or
                // whitespace text removes the tooltip.
                if (!string.IsNullOrWhiteSpace(toolTipText))
                {
                    actionButton.ToolTip = StringTable.Lookup(-274415631) + toolTipText;
                }
                else
                {
                    actionButton.ToolTip = null;
                }

                // Once a view model is bound, a status for a different live view model only
                // updates the text and visibility; the progress binding stays on the first one.
                // The binding moves only after the earlier view model has been collected, the
                // panel was reset by a null status or the panel switched to another node.
                if (boundViewModel != null && boundViewModel.TryGetTarget(out var existingViewModel))
                {
                    // This reference check decides whether the progress binding may move. A
                    // different live view model returns early, after the text and visibilities
                    // above are already applied.
                    if (existingViewModel != viewModel)
                    {
                        return;
                    }
                }

                // A weak reference lets the view model be collected while this panel still records
                // it. If viewModel is null, TryGetTarget later finds no target, so the next status
                // binds freely. The same view model arriving again is simply rebound.
                boundViewModel = new WeakReference<CurrentUpgradeStatusServiceViewModel>(viewModel);

                progressView.SetBinding(
                    UpgradeStatusView.ActualUpgradeStatusViewModelProperty,
                    new Binding(StringTable.Lookup(-274388226))
                    {
                        Source = viewModel,
                        Mode = BindingMode.OneWay
                    }
                );
                return;
            }

            // With no status, the started flag is forced to false, so the IsEnabled binding on
            // actionBorder turns the border off.
            isStarted.Succeed(false);

            statusText.Text = string.Empty;
            availableText.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            actionButton.Visibility = Visibility.Collapsed;
            actionButton.ToolTip = null;
            // Clearing the progress binding and forgetting the bound view model together let the
            // next non-null status bind any view model.
            BindingOperations.ClearBinding(progressView, UpgradeStatusView.ActualUpgradeStatusViewModelProperty);
            boundViewModel = null;
        }

        private WeakReference<CurrentUpgradeStatusServiceViewModel>? boundViewModel;
        /// <summary>
        /// These static fields are shared by all panels. OnLoaded fills them on first use and they
        /// then live as long as the app.
        /// </summary>
        private static ReactiveValue<ImmutableList<EndpointItemViewModel>>? itemsState;
        private static ReactiveValue<ImmutableList<UpgradeOptionCache.UpgradeEntry>>? endpointsState;
        private static ReactiveValue<Unit>? unitState;
        /// <summary>
        /// The converter holds no state, so one instance can serve every panel.
        /// </summary>
        private static readonly StatusInfoConverter statusInfoConverter = new StatusInfoConverter();

        public UpgradeStatusPanel()
        {
            InitializeComponent();
            // The flag starts false, so the action border stays disabled until a status reports a
            // started service.
            isStarted = new SerialCurrentValue<bool>(false, null);
            // The wrapper is tied to the app lifetime, not the control's lifetime.
            isStartedValue = new ReactiveValue<bool>(isStarted, Lifetime.AppLifetime);
        }

        private static void OnAvailableOrCurrentUpgradeStatusInfoChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is UpgradeStatusPanel panel)
            {
                panel.RefreshStatus();
            }
        }

        internal App.ServiceUpgradeAvailability.AvailableOrCurrentUpgradeStatusInfo? AvailableOrCurrentUpgradeStatusInfo
        {
            get
            {
                return (App.ServiceUpgradeAvailability.AvailableOrCurrentUpgradeStatusInfo?)GetValue(AvailableOrCurrentUpgradeStatusInfoProperty);
            }
            set
            {
                SetValue(AvailableOrCurrentUpgradeStatusInfoProperty, value);
            }
        }

        /// <summary>
        /// The default is null, which ApplyStatus treats as "no status". The change callback
        /// refreshes the panel on every new value.
        /// </summary>
        public static readonly DependencyProperty AvailableOrCurrentUpgradeStatusInfoProperty = DependencyProperty.Register(StringTable.Lookup(-274373243), typeof(App.ServiceUpgradeAvailability.AvailableOrCurrentUpgradeStatusInfo), typeof(UpgradeStatusPanel),
                new UIPropertyMetadata(null, OnAvailableOrCurrentUpgradeStatusInfoChanged));

        private static void OnCombinedInfoValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is UpgradeStatusPanel panel)
            {
                panel.RefreshStatus();
            }
        }

        public CombinedUpgradeInfo? CombinedInfoValue
        {
            get
            {
                return (CombinedUpgradeInfo?)GetValue(CombinedInfoValueProperty);
            }
            set
            {
                SetValue(CombinedInfoValueProperty, value);
            }
        }

        /// <summary>
        /// The change callback refreshes from AvailableOrCurrentUpgradeStatusInfo. The new
        /// CombinedInfoValue only triggers a redraw and is not read by ApplyStatus.
        /// </summary>
        public static readonly DependencyProperty CombinedInfoValueProperty = DependencyProperty.Register(StringTable.Lookup(-274415848), propertyType: typeof(CombinedUpgradeInfo), ownerType: typeof(UpgradeStatusPanel), typeMetadata: new UIPropertyMetadata(propertyChangedCallback: OnCombinedInfoValueChanged));

        /// <summary>
        /// Expects exactly one value, a EndpointItemViewModel; any other count or type yields null, which
        /// ApplyStatus treats as no status.
        /// </summary>
        private sealed class StatusInfoConverter : IMultiValueConverter
        {
            /// <summary>
            /// The one bound value must be an EndpointItemViewModel. Its node id and the model
            /// itself look up the availability object, and the result is that object's current
            /// status at the moment of conversion.
            /// </summary>
            public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                if (values.Length == 1)
                {
                    if (values[0] is EndpointItemViewModel viewModel)
                    {
                        return App.ServiceUpgradeAvailability.Get(viewModel.NodeID, viewModel).CurrentAvailableOrCurrentUpgradeStatusInfo;
                    }
                }

                return null;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                // The converter works in one direction only, so any two-way or write-back use
                // throws.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A data class with value equality over all seven fields, like a record. It has paired
        /// getters and setters, a shallow Clone, a Deconstruct with the seven values in constructor
        /// order, and a ToString that lists each field.
        /// </summary>
        public sealed class CombinedUpgradeInfo : IEquatable<CombinedUpgradeInfo>
        {
            private string name;
            private Guid nodeId;
            private AvailableObvilinService? status;
            private StartedUpgradeOption? upgradeOption;
            private ImmutableList<EndpointItemViewModel> items;
            private ImmutableList<UpgradeOptionCache.UpgradeEntry> endpoints;
            private CurrentUpgradeStatusServiceViewModel viewModel;

            public CombinedUpgradeInfo(string name, Guid nodeId, AvailableObvilinService? status, StartedUpgradeOption? upgradeOption, ImmutableList<EndpointItemViewModel> items, ImmutableList<UpgradeOptionCache.UpgradeEntry> endpoints, CurrentUpgradeStatusServiceViewModel viewModel)
            {
                this.name = name;
                this.nodeId = nodeId;
                this.status = status;
                this.upgradeOption = upgradeOption;
                this.items = items;
                this.endpoints = endpoints;
                this.viewModel = viewModel;
            }

            /// <summary>
            /// Used by Clone. It copies field references, so the clone shares the same lists,
            /// status objects and view model as the original.
            /// </summary>
            protected CombinedUpgradeInfo(CombinedUpgradeInfo original)
            {
                name = original.name;
                nodeId = original.nodeId;
                status = original.status;
                upgradeOption = original.upgradeOption;
                items = original.items;
                endpoints = original.endpoints;
                viewModel = original.viewModel;
            }

            /// <summary>
            /// Equals compares this type as well, so equality requires both sides to report
            /// CombinedUpgradeInfo.
            /// </summary>
            protected Type GetRuntimeType()
            {
                return typeof(CombinedUpgradeInfo);
            }

            public string GetName()
            {
                return name;
            }

            public void SetName(string value)
            {
                name = value;
            }

            public Guid NodeID
            {
                get
                {
                    return nodeId;
                }
                set
                {
                    nodeId = value;
                }
            }

            public AvailableObvilinService? Status
            {
                get
                {
                    return status;
                }
                set
                {
                    status = value;
                }
            }

            public StartedUpgradeOption? UpgradeOption
            {
                get
                {
                    return upgradeOption;
                }
                set
                {
                    upgradeOption = value;
                }
            }

            public ImmutableList<EndpointItemViewModel> GetItemList()
            {
                return items;
            }

            public void SetItemList(ImmutableList<EndpointItemViewModel> value)
            {
                items = value;
            }

            public ImmutableList<UpgradeOptionCache.UpgradeEntry> GetEndpointList()
            {
                return endpoints;
            }

            public void SetEndpointList(ImmutableList<UpgradeOptionCache.UpgradeEntry> value)
            {
                endpoints = value;
            }

            public CurrentUpgradeStatusServiceViewModel GetViewModel()
            {
                return viewModel;
            }

            public void SetViewModel(CurrentUpgradeStatusServiceViewModel value)
            {
                viewModel = value;
            }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder(StringTable.Lookup(-274389458));
                builder.Append(StringTable.Lookup(-274346812));
                // AppendFields always returns true, so a space is always written before the
                // closing brace.
                if (AppendFields(builder))
                {
                    builder.Append(' ');
                }

                builder.Append('}');
                return builder.ToString();
            }

            protected bool AppendFields(StringBuilder builder)
            {
                // Throws InsufficientExecutionStackException when the stack is nearly exhausted.
                // This guards against deep recursion through the nested ToString calls of the
                // appended objects.
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append(StringTable.Lookup(-274373386));
                // The casts to object make Append use the objects' ToString. Null values append
                // nothing.
                builder.Append((object)GetName());
                builder.Append(StringTable.Lookup(-274359206));
                builder.Append(NodeID.ToString());
                builder.Append(StringTable.Lookup(-274354835));
                builder.Append((object?)Status);
                builder.Append(StringTable.Lookup(-274373403));
                builder.Append((object?)UpgradeOption);
                builder.Append(StringTable.Lookup(-274372859));
                builder.Append((object)GetItemList());
                builder.Append(StringTable.Lookup(-274372832));
                builder.Append((object)GetEndpointList());
                builder.Append(StringTable.Lookup(-274372800));
                builder.Append((object)GetViewModel());
                return true;
            }

            public static bool operator !=(CombinedUpgradeInfo? left, CombinedUpgradeInfo? right)
            {
                return !(left == right);
            }

            public static bool operator ==(CombinedUpgradeInfo? left, CombinedUpgradeInfo? right)
            {
                // Reference equality comes first, so two nulls are equal. A null left operand
                // against a non-null right is unequal without calling Equals.
                return (object?)left == right || ((object?)left != null && left.Equals(right));
            }

            public override int GetHashCode()
            {
                // Hashes the type and then each field in the same order that Equals compares them,
                // multiplying by a fixed constant between steps. Instances that are equal under
                // Equals get the same hash.
                return ((((((EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType()) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(name)) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(nodeId)) * -1521134295 + EqualityComparer<AvailableObvilinService?>.Default.GetHashCode(status)) * -1521134295 + EqualityComparer<StartedUpgradeOption?>.Default.GetHashCode(upgradeOption)) * -1521134295 + EqualityComparer<ImmutableList<EndpointItemViewModel>>.Default.GetHashCode(items)) * -1521134295 + EqualityComparer<ImmutableList<UpgradeOptionCache.UpgradeEntry>>.Default.GetHashCode(endpoints)) * -1521134295 + EqualityComparer<CurrentUpgradeStatusServiceViewModel>.Default.GetHashCode(viewModel);
            }

            public override bool Equals(object? obj)
            {
                return Equals(obj as CombinedUpgradeInfo);
            }

            public bool Equals(CombinedUpgradeInfo? other)
            {
                // Both sides must share the runtime type and all seven fields must match under the
                // default comparer. The immutable lists and the view model fall back to that
                // type's own equality.
                return (object?)this == other || ((object?)other != null && GetRuntimeType() == other.GetRuntimeType() && EqualityComparer<string>.Default.Equals(name, other.name) && EqualityComparer<Guid>.Default.Equals(nodeId, other.nodeId) && EqualityComparer<AvailableObvilinService?>.Default.Equals(status, other.status) && EqualityComparer<StartedUpgradeOption?>.Default.Equals(upgradeOption, other.upgradeOption) && EqualityComparer<ImmutableList<EndpointItemViewModel>>.Default.Equals(items, other.items) && EqualityComparer<ImmutableList<UpgradeOptionCache.UpgradeEntry>>.Default.Equals(endpoints, other.endpoints) && EqualityComparer<CurrentUpgradeStatusServiceViewModel>.Default.Equals(viewModel, other.viewModel));
            }

            public CombinedUpgradeInfo Clone()
            {
                return new CombinedUpgradeInfo(this);
            }

            public void Deconstruct(out string name, out Guid nodeId, out AvailableObvilinService? status, out StartedUpgradeOption? upgradeOption, out ImmutableList<EndpointItemViewModel> items, out ImmutableList<UpgradeOptionCache.UpgradeEntry> endpoints, out CurrentUpgradeStatusServiceViewModel viewModel)
            {
                name = GetName();
                nodeId = NodeID;
                status = Status;
                upgradeOption = UpgradeOption;
                items = GetItemList();
                endpoints = GetEndpointList();
                viewModel = GetViewModel();
            }
        }

        public static void EnsureSharedStateInitialized()
        {
            // LazyInitializer may run the factory more than once under a race, but only one result
            // is stored and used.
            LazyInitializer.EnsureInitialized(ref unitState, CreateUnitState);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The static lambdas capture nothing. Each state is created once from the root view
            // model, whichever panel loads first.
            LazyInitializer.EnsureInitialized(ref itemsState, static () => new ReactiveValue<ImmutableList<EndpointItemViewModel>>(App.Current().GetRootViewModel().GetEndpointItems(), Lifetime.AppLifetime));
            LazyInitializer.EnsureInitialized(ref endpointsState, static () => new ReactiveValue<ImmutableList<UpgradeOptionCache.UpgradeEntry>>(App.Current().GetRootViewModel().GetUpgradeEntries(), Lifetime.AppLifetime));
            EnsureSharedStateInitialized();
            // actionBorder.IsEnabled follows the isStarted flag through the reactive wrapper.
            actionBorder.SetBinding(
                IsEnabledProperty,
                new Binding(StringTable.Lookup(-274348573))
                {
                    Source = isStartedValue
                }
            );
        }

        private static readonly Subject<Unit> nodeChanged = new Subject<Unit>();
        /// <summary>
        /// Holds one view model per node. A newer update for the same node replaces the earlier
        /// one.
        /// </summary>
        private static readonly Dictionary<Guid, CurrentUpgradeStatusServiceViewModel> viewModelsByNode = new Dictionary<Guid, CurrentUpgradeStatusServiceViewModel>();

        private static void OnNodeUpdated(NodeUpdate update)
        {
            // The entry is stored before the tick fires, so subscribers that react to the tick
            // already see the new view model.
            viewModelsByNode[update.NodeID] = update.GetViewModel();
            nodeChanged.OnNext(Unit.Default);
        }

        /// <summary>
        /// Ticks once for every stored node update.
        /// </summary>
        private static ReactiveValue<Unit> CreateUnitState() => new ReactiveValue<Unit>(nodeChanged.ToCurrentValue(Unit.Default), Lifetime.AppLifetime);

        /// <summary>
        /// A node's upgrade view model, replacing the one stored for that node.
        /// </summary>
        private sealed record NodeUpdate(Guid NodeID, CurrentUpgradeStatusServiceViewModel ViewModel)
        {
            /// <summary>
            /// Returns the positional ViewModel. OnNodeUpdated stores it under NodeID.
            /// </summary>
            public CurrentUpgradeStatusServiceViewModel GetViewModel() => ViewModel;
        }

        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            // With no current status there is nothing to start, so the click is ignored.
            if (AvailableOrCurrentUpgradeStatusInfo is { } info)
            {
                info.StartUpdate();
            }
        }
    }
}
