/*
 * Describes a panel whose label, group and description come from the string table, and builds its
 * rule editor control. CreateControl joins a view model to the service configuration connection
 * for outgoing messages, to the selection's read-only flag and to the client root's capabilities,
 * and reports busy state when the view tears down. Convert supplies a BadgeUpdater that shows a
 * count as a badge on the panel. The nested classes fill their static delegate fields with ??= on
 * first use, so later calls reuse one delegate.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using System.Reactive.Disposables;
using System.Windows.Controls;
using Obvilin.BlipData.Common;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

public sealed partial class BlipRuleEditorSource : IPanelDescriptor
{
    private readonly IReadOnlyList<(string, long)>? entries;
    private readonly ICurrentValue<string> names;
    private readonly IReadOnlyList<ServiceConfigurationPhase>? rules;
    private readonly IReadOnlyList<(string, long)>? capabilities;

    public string Label => StringTable.Lookup(-274343201);

    public ICurrentValue<string> GetNames() => names;

    public string? Group => StringTable.Lookup(-274429210);

    public string GetDescription() => StringTable.Lookup(-274430702);

    /// <summary>
    /// Each call creates a new BadgeUpdater for the given request.
    /// </summary>
    public BadgeElement? Convert(BadgeRequest request) => new BadgeUpdater(request);

    public IReadOnlyList<ServiceConfigurationPhase>? Children => rules;

    public IReadOnlyList<(string, long)>? Capabilities => capabilities;

    public IReadOnlyList<(string, long)>? Entries => entries;

    public Control CreateControl(ClientServices services, BadgeElement? badge)
    {
        // Shared state for the view's callbacks. The lambdas and handlers below capture it, so it
        // lives as long as those subscriptions do.
        var state = new RuleCommandContext();
        state.editor = services;
        // The null-forgiving operator only silences the warning, so a null badge is stored without
        // a check.
        state.context = badge!;
        state.ruleSource = state.editor.GetMessages();
        state.host = new Shell.RuleEditorView();
        var readOnly = new ReadOnlyEditorState { Subject = new SerialCurrentValue<bool>(false), Context = state };
        // The send lambda reads state.ruleSource.Value each time a message is sent, so it always
        // uses the current connection rather than the one present at creation.
        readOnly.ViewModel = new RuleEditorViewModel(services.GetSessions(), message => state.ruleSource.Value.SendMessage(message), readOnly.Subject, services.GetContext());
        // The selection's Value is read once here, so this follows the read-only flag of the
        // service selected now and not later selections. The subscription is disposed when the
        // services context ends.
        services.GetContext().DisposeAtEnd(services.GetSelection().Value.IsReadOnly.Subscribe(readOnly.ApplyReadOnly));
        // The share box follows the service's capabilities (CapabilitiesHandler: any versioned one).
        readOnly.CapabilitiesHandler = readOnly.OnCapabilitiesChanged;
        // Where drops null roots. Switch drops the previous root's capability stream when a new
        // root arrives, so only the latest root's capabilities reach the handler.
        services.GetContext().DisposeAtEnd(services.GetClientRoot().AsObservable().Where(root => root != null)
            .Select(root => root.Configuration.Requirements.AdditionalCapabilities.ObservableCache.Connect().ToCollection()).Switch()
            .Subscribe(readOnly.CapabilitiesHandler));
        state.host.ViewModel = readOnly.ViewModel;
        state.Disposables = new CompositeDisposable();
        state.busyCallback = Callbacks.BusyChangedHandler ??= Callbacks.Instance.OnBusyChanged;
        state.busyCallback = state.ReportBusy;
        // The view starts out reported as not busy. The teardown action then reports true through
        // NotifyBusyDone.
        state.busyCallback(false);
        state.host.SetTeardownAction(state.NotifyBusyDone);
        return state.host;
    }

    private sealed class Callbacks
    {
        /// <summary>
        /// These are lazily cached delegates, filled with ??= where they are used.
        /// </summary>
        public static Action<bool>? BusyChangedHandler;
        public static Func<AdditionalCapability, bool>? CapabilityFilter;
        public static Func<AdditionalCapability, bool>? VersionedCapabilityFilter;
        public static Func<AvailableObvilinService, ICurrentValue<bool>>? ReadOnlyMapper;
        public static readonly Callbacks Instance = new();

        internal void OnBusyChanged(bool busy)
        {
        }

        internal bool HasCapability(AdditionalCapability capability) =>
            capability.Capability == StringTable.Lookup(-274344613);

        /// <summary>
        /// Returns true only for the capability name from the string table with a version of at
        /// least 1. A null version counts as 0, so it gives false, while version 2 gives true.
        /// </summary>
        internal bool IsCapabilityVersioned(AdditionalCapability capability)
        {
            if (capability.Capability == StringTable.Lookup(-274344613))
            {
                return capability.Version.GetValueOrDefault() >= 1L;
            }

            return false;
        }

        internal ICurrentValue<bool> GetReadOnly(AvailableObvilinService model) => model.IsReadOnly;
    }

    private sealed partial class RuleCommandContext
    {
        public CompositeDisposable Disposables = null!;
        public ClientServices editor = null!;
        public ICurrentValue<IServiceConfigurationConnection> ruleSource = null!;
        public Shell.RuleEditorView host = null!;
        public BadgeElement context = null!;
        public Action<bool> busyCallback = null!;
        public Action<BlipSetRuleMessageToService>? SetRuleHandler;
        public Action<BlipDeleteRuleMessageToService>? DeleteRuleHandler;
        public Action<BlipSwapRulesMessageToService>? SwapRulesHandler;
        public Action<BlipAddRuleGroupMessageToService>? AddRuleGroupHandler;
        public Action<BlipSwapRuleGroupsMessageToService>? SwapRuleGroupsHandler;
        public Action<BlipRenameRuleGroupMessageToService>? RenameRuleGroupHandler;
        public Action<BlipMoveRuleGroupMessageToService>? MoveRuleGroupHandler;
        public Action<BlipMoveRuleMessageToService>? MoveRuleHandler;
        public Action<BlipDeleteRuleGroupMessageToService>? DeleteRuleGroupHandler;

        /// <summary>
        /// Each Send method reads ruleSource.Value at call time and forwards the message unchanged.
        /// </summary>
        internal void SendSetRule(BlipSetRuleMessageToService message) => ruleSource.Value.SendMessage(message);

        internal void SendDeleteRule(BlipDeleteRuleMessageToService message) => ruleSource.Value.SendMessage(message);

        internal void SendSwapRules(BlipSwapRulesMessageToService message) => ruleSource.Value.SendMessage(message);

        internal void SendAddRuleGroup(BlipAddRuleGroupMessageToService message) => ruleSource.Value.SendMessage(message);

        internal void SendSwapRuleGroups(BlipSwapRuleGroupsMessageToService message) => ruleSource.Value.SendMessage(message);

        internal void SendRenameRuleGroup(BlipRenameRuleGroupMessageToService message) => ruleSource.Value.SendMessage(message);

        internal void SendMoveRuleGroup(BlipMoveRuleGroupMessageToService message) => ruleSource.Value.SendMessage(message);

        internal void SendMoveRule(BlipMoveRuleMessageToService message) => ruleSource.Value.SendMessage(message);

        internal void SendDeleteRuleGroup(BlipDeleteRuleGroupMessageToService message) => ruleSource.Value.SendMessage(message);

        /// <summary>
        /// Called as the view's teardown action and passes true to whatever busyCallback holds by
        /// then.
        /// </summary>
        internal void NotifyBusyDone()
        {
            busyCallback(true);
        }
    }

    private sealed class ReadOnlyEditorState
    {
        public SerialCurrentValue<bool> Subject = null!;
        public bool applied;
        public RuleEditorViewModel ViewModel = null!;
        public RuleCommandContext Context = null!;
        public Action<IReadOnlyCollection<AdditionalCapability>> CapabilitiesHandler = null!;

        /// <summary>
        /// Pushes into Subject, which the view model was built with, whether any capability in the
        /// collection is versioned. An empty collection pushes false.
        /// </summary>
        internal void OnCapabilitiesChanged(IReadOnlyCollection<AdditionalCapability> capabilities)
        {
            Subject.Succeed(capabilities.Any(Callbacks.VersionedCapabilityFilter ??= Callbacks.Instance.IsCapabilityVersioned));
        }

        /// <summary>
        /// Only the first value sets the view model's IsReadOnly. Every later value instead passes
        /// false to the context's busy callback.
        /// </summary>
        internal void ApplyReadOnly(bool isReadOnly)
        {
            if (applied)
            {
                Context.busyCallback(false);
                return;
            }

            ViewModel.IsReadOnly = isReadOnly;
            applied = true;
        }
    }

    private sealed partial class BadgeUpdater : BadgeElement
    {
        private readonly BadgeRequest request;
        private ICurrentValue<Obvilin.BlipData.ObvilinService.Client.Root>? root;
        private readonly Lifetime lifetime;

        /// <summary>
        /// Shows exactly one badge: Muted for a count of 0 and Highlighted for any other count,
        /// such as 3. The text and the tooltip use the same format string from the string table.
        /// </summary>
        private void ShowCount(int count)
        {
            PanelBase panel = request.GetPanel();
            var badges = new Badge[1];
            var style = count == 0 ? BadgeStyle.Muted : BadgeStyle.Highlighted;
            var text = count.ToString(StringTable.Lookup(-274345634));
            var toolTip = StringTable.Lookup(-274429340) + count.ToString(StringTable.Lookup(-274345634)) + StringTable.Lookup(-274429285);
            badges[0] = new Badge(style, text, toolTip, (string?)null, (System.Windows.Media.FontFamily?)null, BadgeStyle2.Badge);
            panel.SetBadges(badges);
        }

        public override void Execute()
        {
        }

        /// <summary>
        /// The null-conditional call lets Dispose run without error when lifetime is null. Clearing
        /// root drops the reference to the data model.
        /// </summary>
        public override void Dispose()
        {
            lifetime?.Dispose();
            root = null;
        }

        private void OnCountChanged(int count)
        {
            ShowCount(count);
        }

        internal sealed class Selectors
        {
            public static Func<AvailableObvilinService, ICurrentValue<Obvilin.BlipData.ObvilinService.Client.Root>>? SelectRoot;
            public static Func<RuleInfo, bool>? IsEnabledRule;
            public static Func<IReadOnlyCollection<RuleInfo>, int>? CountEnabled;
            public static readonly Selectors Instance = new();

            internal ICurrentValue<Obvilin.BlipData.ObvilinService.Client.Root> GetRoot(AvailableObvilinService model) => model.DataModel;

            /// <summary>
            /// Counts only rules whose Enabled is true; a null Enabled counts as false. For
            /// example, true, null and false give 1.
            /// </summary>
            internal int CountEnabledRules(IReadOnlyCollection<RuleInfo> rules) =>
                rules.Count(IsEnabledRule ??= Instance.IsRuleEnabled);

            internal bool IsRuleEnabled(RuleInfo rule) => rule.Enabled.GetValueOrDefault();
        }
    }
}
