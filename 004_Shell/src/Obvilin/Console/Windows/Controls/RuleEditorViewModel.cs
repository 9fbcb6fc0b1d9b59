using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace Obvilin.Console.Windows.Controls
{
  /// <summary>
  /// The rules panel of one service: its rule groups with their rules (the tree), the detector
  /// fields a condition can test, and the rule and group changes, each sent to the service as its
  /// message.
  /// </summary>
  public sealed class RuleEditorViewModel : ReactiveObject
  {
    private readonly Action<BlipMessageToService> send;
    private readonly ObservableCollection<FontTheme> groups = new ObservableCollection<FontTheme>();
    private readonly MutableCurrentValue<(ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>)?> detectorInfo =
      new MutableCurrentValue<(ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>)?>(null);
    private readonly MutableCurrentValue<string?> serverTimeZoneID = new MutableCurrentValue<string?>(null);

    /// <summary>
    /// The tree is rebuilt from the service's rules and rule groups on every change: groups by
    /// their order, each with its rules by their order in the group; rules with no group, or a
    /// group the service does not list, stand in an unnamed italic group. Rules whose stored form
    /// SyncRule rejects are not shown.
    /// </summary>
    public RuleEditorViewModel(ICurrentValue<DependencyHub> rootAndHelpers, Action<BlipMessageToService> send, ICurrentValue<bool> seesSharedBlocksControls, Lifetime lifetime)
    {
      this.send = send;
      lifetime.AtEnd(seesSharedBlocksControls.AsObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(sees => SeesSharedBlocksControls = sees).Dispose);
      RootModel = new BlipCounter(new ReadOnlyObservableCollection<FontTheme>(groups), lifetime);
      TranslationUtilities = rootAndHelpers.Value.GetDetectorNames();
      CreateItemGroupScope = new MutableCurrentValue<FontTheme?>(null, lifetime);

      var subscription = rootAndHelpers.AsObservable().Where(hub => hub != null).Select(hub =>
      {
        hub.Deconstruct(out var root, out _, out var ipInfoContext, out var translationUtilities);
        TranslationUtilities = translationUtilities;
        serverTimeZoneID.Update(ipInfoContext.GetTimeZoneId());
        var settings = root.Configuration.Settings;
        return Observable.CombineLatest(
          settings.Rules.ObservableCache.Connect().ToCollection(),
          settings.RuleGroups.ObservableCache.Connect().ToCollection(),
          settings.DetectorInfos.ObservableCache.Connect().ToCollection(),
          static (rules, ruleGroups, detectors) => (rules, ruleGroups, detectors));
      }).Switch().ObserveOn(RxApp.MainThreadScheduler).Subscribe(state =>
      {
        ShowRules(state.rules, state.ruleGroups);
        detectorInfo.Update(GetFields(state.detectors));
      });
      lifetime.AtEnd(subscription.Dispose);

      CreateItemCommand = ReactiveCommand.Create(() => { CurrentCreatingRuleModel = SyncRule.GetDefaultRule(); });
      SaveItemCommand = ReactiveCommand.Create(() => ItemSaverAction());
      CreateGroupCommand = ReactiveCommand.Create<BlipAddRuleGroupMessageToService>(message => send(message));
      RenameGroupCommand = ReactiveCommand.Create<BlipRenameRuleGroupMessageToService>(message => send(message));
    }

    private void ShowRules(IReadOnlyCollection<RuleInfo> rules, IReadOnlyCollection<RuleGroupInfo> ruleGroups)
    {
      var known = ruleGroups.Select(g => g.RuleGroupID).ToHashSet();
      var byGroup = rules
        .Select(r => (r.RuleGroupID is Guid id && known.Contains(id) ? id : Guid.Empty, rule: SyncRule.FromRuleInfo(r)))
        .Where(x => x.rule != null)
        .ToLookup(x => x.Item1, x => x.rule!);
      groups.Clear();
      foreach (var group in ruleGroups.OrderBy(g => g.Order ?? long.MaxValue))
        groups.Add(CreateGroup(group, FontStyles.Normal, byGroup[group.RuleGroupID]));
      if (byGroup.Contains(Guid.Empty))
        groups.Add(CreateGroup(new RuleGroupInfo(Guid.Empty, string.Empty, null), FontStyles.Italic, byGroup[Guid.Empty]));
    }

    private static FontTheme CreateGroup(RuleGroupInfo owner, FontStyle fontStyle, IEnumerable<SyncRule> rules)
    {
      var entries = rules.OrderBy(r => r.OrderInGroup).Select(r => new BlipItemNode(r)).ToArray();
      var group = new FontTheme(CurrentValue.Unchanging(entries.Length), fontStyle, owner.Name, owner);
      group.SetEntries(new ReadOnlyObservableCollection<BlipItemNode>(new ObservableCollection<BlipItemNode>(entries)));
      return group;
    }

    /// <summary>
    /// The fields of every detector whose kind and characteristic parse, and each detector's value
    /// groups, as the access log's view model reads them.
    /// </summary>
    private static (ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>) GetFields(IReadOnlyCollection<DetectorInfo> detectors)
    {
      var fields = ImmutableList<ConditionContext>.Empty;
      var valueGroups = ImmutableList<NamedValueGroups>.Empty;
      foreach (var detector in detectors)
      {
        valueGroups = valueGroups.Add(new NamedValueGroups(detector.Identifier, detector.EnumeratedValueGroups));
        foreach (var extra in detector.ExtraFields.Values)
        {
          if (Enum.TryParse<ExtraFieldKind>(extra.ExtraFieldType, out var kind) && Enum.TryParse<FieldCharacteristic>(extra.FieldCharacteristic, out var characteristic))
            fields = fields.Add(new ConditionContext(extra.Identifier, detector.Identifier, extra.EnumeratedValueGroupIdentifier, kind, characteristic));
        }
      }

      return (fields, valueGroups);
    }

    public BlipCounter RootModel { get; }

    [Reactive]
    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Whether the service takes a rule's share setting (its capability).
    /// </summary>
    [Reactive]
    public bool SeesSharedBlocksControls { get; set; }

    /// <summary>
    /// A new rule not yet saved (the default rule), or null.
    /// </summary>
    [Reactive]
    public SyncRule? CurrentCreatingRuleModel { get; set; }

    /// <summary>
    /// The group a new rule goes into: the selected group, or the selected rule's group.
    /// </summary>
    public MutableCurrentValue<FontTheme?> CreateItemGroupScope { get; }

    public ICurrentValue<(ImmutableList<ConditionContext>, ImmutableList<NamedValueGroups>)?> CurrentDetectorInfo => detectorInfo.CurrentValue;

    public DetectorNameResolver TranslationUtilities { get; private set; }

    public ICurrentValue<string?> ServerTimeZoneID => serverTimeZoneID.CurrentValue;

    public Action ItemSaverAction { get; set; } = () => { };

    public Action<Guid, Guid> SwapGroups { get; set; } = (a, b) => { };

    public Action<Guid, Guid> SwapItems { get; set; } = (a, b) => { };

    public ReactiveCommand<Unit, Unit> CreateItemCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveItemCommand { get; }

    public ReactiveCommand<BlipAddRuleGroupMessageToService, Unit> CreateGroupCommand { get; }

    public ReactiveCommand<BlipRenameRuleGroupMessageToService, Unit> RenameGroupCommand { get; }

    public void SetRule(BlipSetRuleMessageToService message) => send(message);

    public void DeleteRule(BlipDeleteRuleMessageToService message) => send(message);

    public void DeleteRuleGroup(BlipDeleteRuleGroupMessageToService message) => send(message);

    public void ReallySwapRules(BlipSwapRulesMessageToService message) => send(message);

    public void ReallySwapGroups(BlipSwapRuleGroupsMessageToService message) => send(message);

    public void ReallyMoveRule(BlipMoveRuleMessageToService message) => send(message);

    public void ReallyMoveRuleGroup(BlipMoveRuleGroupMessageToService message) => send(message);
  }
}
