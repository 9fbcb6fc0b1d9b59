/*
 * Hosts an editable tree of rule conditions in a WPF control and rebuilds a list of validation
 * notes beneath it. Each LoadCriteria overload stores a refresh closure that turns
 * ConditionComponentMsgPack data into node models through BuildNode, with SplitPaths steering
 * highlight paths down to children, and then ShowNode places one FilterNodeHost in EditorPanel.
 * The ChangeNotifier calls OnTreeChanged and RequestRefresh. OnTreeChanged drops the cached clause
 * expansion when the tree signature no longer matches. RequestRefresh, queued on the dispatcher,
 * redraws NotesPanel from GetValidationNotes and updates isValid. Drag-and-drop queries pass
 * through to the host's group child, and TreeSignature turns a node tree into a comparable string
 * key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// Editor for a tree of rule conditions, with validation notes.
    /// </summary>
    public sealed partial class RuleTreeEditor : UserControl, IRuleHost, ICriteriaView
    {
        /// <summary>
        /// Pairs a tree signature with the result of RuleNodeFactory.ExpandClauses for that tree,
        /// so the expansion is recomputed only when the signature changes; null means no expansion
        /// is cached.
        /// </summary>
        private (TreeSignature, IReadOnlyList<IReadOnlyList<IFilterNodeModel>>)? cachedClauses;
        private int refreshCount;
        private readonly ChangeNotifier changeNotifier;
        private FilterMenuModel defaultMenuModel;
        /// <summary>
        /// Set by the refresh closure that LoadCriteria stores; stays null until the first load,
        /// and OnTreeChanged does nothing while it is null.
        /// </summary>
        private IFilterNodeModel currentNode;
        private readonly IObservable<Unit> changes;

        private readonly Guid instanceId = Guid.NewGuid();

        /// <summary>
        /// Starts false and is rewritten at the end of every dispatched refresh; EmptyStateStream
        /// hands out this same instance.
        /// </summary>
        private readonly MutableCurrentValue<bool> isValid = new MutableCurrentValue<bool>(false, null);
        private readonly Subject<Unit> changedSubject = new Subject<Unit>();
        /// <summary>
        /// Starts as a no-op, so an IsReadOnly change before any LoadCriteria call builds nothing;
        /// each LoadCriteria call replaces it.
        /// </summary>
        private Action refreshAction = () => { };
        /// <summary>
        /// Holds the child-teardown registration from the constructor; TearDown clears it, which
        /// disposes what it holds and leaves it empty, so a second TearDown has nothing left to
        /// run.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Creates an instance of the type.
        /// </summary>
        public RuleTreeEditor()
        {
            // Must run first because it creates EditorPanel and NotesPanel, which every other
            // member reads or fills.
            this.InitializeComponent();

            // Menu used by the three-argument LoadCriteria: the default fields, two value groups
            // with empty dictionaries, this control's id, and this control as host.
            this.defaultMenuModel = new FilterMenuModel(
                DefaultFields,
                ImmutableList.CreateRange(
                    new[]
                    {
                        new NamedValueGroups(StringTable.Lookup(-274393371), ImmutableDictionary<string, Obvilin.BlipData.Common.EnumeratedValueGroup>.Empty),
                        new NamedValueGroups(StringTable.Lookup(-274394879), ImmutableDictionary<string, Obvilin.BlipData.Common.EnumeratedValueGroup>.Empty),
                    }),
                this.GetInstanceId(),
                this,
                StringTable.Lookup(-274376979)
            );

            // Exposes the subject only as an observable, so subscribers cannot push values into
            // it.
            this.changes = this.changedSubject.AsObservable();
            // Hands the notifier the refresh and tree-change callbacks together with the change
            // stream; ShowNode later passes this notifier into every FilterNodeHost.
            this.changeNotifier = new ChangeNotifier(this.RequestRefresh, this.OnTreeChanged, this.changes);
            // Ties child teardown to TearDown(), so disposing this editor also tears down the
            // views currently in EditorPanel.
            this.disposables.Add(Disposable.Create(this.TearDownChildren));
        }

        /// <summary>
        /// The change callback reruns the last stored refresh closure. ShowNode reads IsReadOnly
        /// only when it creates a new host, so a rebuild is the way the new value reaches the tree.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            StringTable.Lookup(-274394845),
            typeof(bool),
            typeof(RuleTreeEditor),
            new UIPropertyMetadata(false, (target, args) =>
            {
                if (target is RuleTreeEditor editor)
                    editor.RunRefresh();
            }));

        /// <summary>
        /// These field descriptors are shared by all instances; the GetXField accessors below
        /// expose them, and GetValidationNotes checks clauses against BooleanField.
        /// </summary>
        private static readonly ConditionContext BooleanField = new ConditionContext(StringTable.Lookup(-274347161), null, null, ExtraFieldKind.Boolean, FieldCharacteristic.Generic);

        private static readonly ConditionContext TimestampField = new ConditionContext(StringTable.Lookup(-274394798), null, null, ExtraFieldKind.TimestampUTC, FieldCharacteristic.Generic);

        private static readonly ConditionContext UsernameField = new ConditionContext(StringTable.Lookup(-274347119), null, null, ExtraFieldKind.String, FieldCharacteristic.Username);

        private static readonly ConditionContext IpAddressField = new ConditionContext(StringTable.Lookup(-274347134), null, null, ExtraFieldKind.String, FieldCharacteristic.IPAddress);

        /// <summary>
        /// Default field order is username, IP address, boolean, timestamp and then a country-code
        /// field; the public LoadCriteria appends its extra fields after these five.
        /// </summary>
        private static readonly ImmutableList<ConditionContext> DefaultFields = ImmutableList.CreateRange(new[] { UsernameField, IpAddressField, BooleanField, TimestampField, new ConditionContext(StringTable.Lookup(-274366539), null, null, ExtraFieldKind.String, FieldCharacteristic.ISO3166_1CountryCode) });

        /// <summary>
        /// Calls TearDown on each child that is an ICriteriaView. It runs before ShowNode clears
        /// the panel and again through disposables, so children get the call before they are
        /// removed.
        /// </summary>
        private void TearDownChildren()
        {
            foreach (var child in this.EditorPanel.Children)
            {
                if (child is ICriteriaView editor)
                    editor.TearDown();
            }
        }

        public Guid GetInstanceId() => instanceId;

        /// <summary>
        /// Gets or sets whether the tree may only be viewed.
        /// </summary>
        public bool IsReadOnly
        {
            get => (bool)this.GetValue(IsReadOnlyProperty);
            set => this.SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// When a tree is loaded, compares its current signature with the cached one, discards the
        /// cached expansion on mismatch, and then signals the change stream. A matching signature
        /// keeps the cache.
        /// </summary>
        private void OnTreeChanged()
        {
            var node = this.currentNode;
            if (node != null)
            {
                var signature = TreeSignature.FromNodeTree(node);
                var cached = this.cachedClauses;
                if (cached.HasValue)
                {
                    if (cached.GetValueOrDefault().Item1 != signature)
                        this.cachedClauses = null;
                }

                this.changedSubject.OnNext(Unit.Default);
            }
        }

        /// <summary>
        /// Returns the live value that the last refresh set, not a copy.
        /// </summary>
        public ICurrentValue<bool> EmptyStateStream() => this.isValid;

        /// <summary>
        /// Counts the request and queues the real work with BeginInvoke, so it runs later on the UI
        /// thread and not inside the caller's change handling.
        /// </summary>
        private void RequestRefresh()
        {
            ++refreshCount;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only whether the host snapshot reported errors is kept (hadMessages); the list
                // is then emptied so the panel shows only notes from GetValidationNotes.
                var messages = this.GetCurrentSelection().Item2;
                this.NotesPanel.Children.Clear();
                var hadMessages = !messages.IsEmpty;
                messages = messages.Clear();
                var signature = TreeSignature.FromNodeTree(this.currentNode);
                // Expands clauses again when nothing is cached or the tree has changed since the
                // last expansion; otherwise it reuses the cached lists.
                if (!this.cachedClauses.HasValue || this.cachedClauses.Value.Item1 != signature)
                {
                    var expanded = RuleNodeFactory.ExpandClauses(this.currentNode);
                    this.cachedClauses = (signature, expanded);
                }

                var clauses = this.cachedClauses.Value.Item2;
                var targets = ImmutableList<LicenseAssignment>.Empty;
                // Collects notes in order and stops at the first note that carries a target. If
                // the first check yields a targeted note, a second note from the boolean check is
                // never shown, and at most one target is passed on.
                foreach (var (message, target) in this.GetValidationNotes(clauses))
                {
                    messages = messages.Add(message);
                    if (target != null)
                    {
                        targets = targets.Add(target);
                        break;
                    }
                }

                // Called on every refresh, with an empty list when no note had a target.
                this.changeNotifier.SetNoteTargets(targets);
                foreach (var message in messages)
                {
                    // Notes built from labelled parts keep their styling through the parts
                    // constructor; plain notes use the text alone.
                    var status = message.Parts != null
                        ? new StyledText(message.Parts, message.GetText(), false)
                        : new StyledText(message.GetText(), false);
                    this.NotesPanel.Children.Add(new ValidationNoteControl { ValidationNoteInfo = new ValidationStatus(status.Text, status.IsVisible()) });
                }

                // Non-short-circuit OR of "notes now" and "snapshot had errors". Example: no
                // snapshot errors and no notes gives changed false, so isValid becomes true; any
                // note or earlier error makes it false.
                var changed = !messages.IsEmpty | hadMessages;
                // An empty ValidationNoteControl is added when there are no notes, so the panel
                // never ends up empty after a refresh.
                if (messages.IsEmpty)
                    this.NotesPanel.Children.Add(new ValidationNoteControl());

                this.isValid.Update(!changed);
                // Signals the change stream after the notes and isValid are up to date.
                this.changedSubject.OnNext(Unit.Default);
            }));
        }

        /// <summary>
        /// Runs two checks over the expanded clauses and yields zero to two notes lazily. The first
        /// asks whether some clause lacks a ClearCommand, and the second asks whether some clause
        /// lacks the boolean field. In each check, a styled note targeting the first such clause is
        /// yielded when the missing node appears in some other clause; otherwise a plain note
        /// without a target is yielded. Example: clauses [[Clear],[Entry]] give a styled note whose
        /// target is [Entry]. An empty clause list yields nothing.
        /// </summary>
        private IEnumerable<(ValidationMessage, LicenseAssignment)> GetValidationNotes(IReadOnlyList<IReadOnlyList<IFilterNodeModel>> clauses)
        {
            // Null when every clause contains a ClearCommand, which skips the first check
            // entirely.
            var clauseWithoutEmpty = clauses.FirstOrDefault(clause => !clause.Any(IsSpecialRule));
            if (clauseWithoutEmpty != null)
            {
                if (clauses.SelectMany(clause => clause).Any(IsSpecialRule))
                {
                    yield return (
                        new ValidationMessage(
                            new[]
                            {
                                new FontLabel(null, StringTable.Lookup(-274393759)), new FontLabel(FontFamilies.PrimaryFont().Value, StringTable.Lookup(-274393674)), new FontLabel(null, StringTable.Lookup(-274393667))
                            },
                            StringTable.Lookup(-274394057)
                        ),
                        new LicenseAssignment(clauseWithoutEmpty, StringTable.Lookup(-274393674))
                    );
                }
                else
                {
                    yield return (new ValidationMessage(StringTable.Lookup(-274393918)), null);
                }
            }

            var booleanField = GetBooleanField();
            var clauseWithoutField = clauses.FirstOrDefault(clause => !clause.Any(node => MatchesField(node, booleanField)));
            // Every clause holds a boolean-field node, so the second check has nothing to report.
            if (clauseWithoutField == null)
                yield break;

            if (clauses.SelectMany(clause => clause).Any(node => MatchesField(node, booleanField)))
            {
                yield return (
                    new ValidationMessage(
                        new[]
                        {
                            new FontLabel(null, StringTable.Lookup(-274393759)), new FontLabel(FontFamilies.PrimaryFont().Value, StringTable.Lookup(-274393258)), new FontLabel(null, StringTable.Lookup(-274393251))
                        },
                        StringTable.Lookup(-274393127)
                    ),
                    new LicenseAssignment(clauseWithoutField, StringTable.Lookup(-274393258))
                );
            }
            else
            {
                yield return (new ValidationMessage(StringTable.Lookup(-274393489)), null);
            }
        }

        /// <summary>
        /// Only TypedValueEntry nodes can match. Both the DisplayName/DetectorInfoId pair and the
        /// ServiceUrl/Identifier pair of the context must be equal.
        /// </summary>
        private static bool MatchesField(IFilterNodeModel node, ConditionContext field) =>
            node is TypedValueEntry entry
            && entry.Context().DisplayName == field.DetectorInfoId
            && entry.Context().ServiceUrl == field.Identifier;

        /// <summary>
        /// Builds a fixed sample tree and loads it with the default menu. The root is an Or group
        /// holding an EmptyCondition, a record with a false boolean literal, an And group of two
        /// records and an Any group of one record.
        /// </summary>
        public void RunSampleValidation()
        {
            var sample = new ProofChain(
                CombineKind.Or,
                new ConditionComponentMsgPack[]
                {
                    new EmptyCondition(string.Empty), new ServiceConfigRecord(
                        null,
                        StringTable.Lookup(-274366866),
                        CombineMode.Equal,
                        new BoolLiteral(false),
                        ConditionComponentFieldOperatorFlags.None,
                        null
                    ),
                    new ProofChain(
                        CombineKind.And,
                        new ConditionComponentMsgPack[]
                        {
                            new ServiceConfigRecord(null, StringTable.Lookup(-274394804), CombineMode.Equal, new RuleValue(StringTable.Lookup(-274394755)), ConditionComponentFieldOperatorFlags.TypeSpecific1 | ConditionComponentFieldOperatorFlags.TypeSpecific2, null), new ServiceConfigRecord(
                                null,
                                StringTable.Lookup(-274394804),
                                CombineMode.Equal,
                                new RuleValue(StringTable.Lookup(-274394776)),
                                ConditionComponentFieldOperatorFlags.TypeSpecific1 | ConditionComponentFieldOperatorFlags.TypeSpecific2,
                                null
                            )
                        }
                    ),
                    new ProofChain(
                        CombineKind.Any,
                        new ConditionComponentMsgPack[]
                        {
                            new ServiceConfigRecord(
                                null,
                                StringTable.Lookup(-274394804),
                                CombineMode.Equal,
                                new RuleValue(StringTable.Lookup(-274394776)),
                                ConditionComponentFieldOperatorFlags.TypeSpecific1 | ConditionComponentFieldOperatorFlags.TypeSpecific2,
                                null
                            )
                        }
                    )
                }
            );
            // No highlight paths and false for the root flag, so no node in the sample is
            // highlighted.
            this.LoadCriteria(
                sample,
                ImmutableHashSet<ImmutableList<int>>.Empty,
                false
            );
        }

        /// <summary>
        /// Each path is a list of child indexes from the current node. For child index, returns the
        /// tails of paths that start with it, and whether some path is exactly [index], meaning
        /// that child itself is marked. Empty paths are skipped. Example: paths {[1,0],[1],[2]}
        /// with index 1 give ({[0]}, true), with index 2 give ({}, true), and with index 0 give
        /// ({}, false).
        /// </summary>
        private static (
            ImmutableHashSet<ImmutableList<int>>,
            bool
        ) SplitPaths(
            int index,
            ImmutableHashSet<ImmutableList<int>> paths
        )
        {
            var result = ImmutableHashSet<ImmutableList<int>>.Empty;
            var remaining = false;
            foreach (var tOld in paths)
            {
                switch (tOld.Count)
                {
                    case 0:

                        break;
                    default:
                        if (tOld[0] == index)
                        {
                            if (tOld.Count > 1)
                            {
                                var tNew = tOld.Skip(1).ToImmutableList();
                                result = result.Add(tNew);
                            }
                            else
                                remaining = true;
                        }

                        break;
                }
            }

            return ( result, remaining );
        }

        /// <summary>
        /// Turns the data recursively into node models, splitting paths for each child by position.
        /// Or maps to AllAndCommand, Any to AnyGroup and every other header to AllGroup. Records
        /// become TypedValueEntry and EmptyCondition becomes ClearCommand. Each node is highlighted
        /// when remaining is true.
        /// </summary>
        private IFilterNodeModel BuildNode(
            ConditionComponentMsgPack index,
            ImmutableHashSet<ImmutableList<int>> eligible,
            bool remaining
        )
        {
            switch (index)
            {
                case ProofChain group:
                    var children = group.Items
                        .Select((x, i) =>
                        {
                            var (childEligible, childRemaining) = SplitPaths(i, eligible);
                            return this.BuildNode(x, childEligible, childRemaining);
                        })
                        .ToArray();
                    switch (group.Header)
                    {
                        case CombineKind.Or:
                            var orNode = new AllAndCommand(children, this.GetInstanceId());
                            {
                                if (remaining)
                                    orNode.Highlight();
                            }

                            return orNode;
                        case CombineKind.Any:
                            var anyNode = new AnyGroup(children, this.GetInstanceId());
                            {
                                if (remaining)
                                    anyNode.Highlight();
                            }

                            return anyNode;
                        default:
                            var allNode = new AllGroup(children, this.GetInstanceId());
                            {
                                if (remaining)
                                    allNode.Highlight();
                            }

                            return allNode;
                    }

                case ServiceConfigRecord record:
                    var entry = new TypedValueEntry(record, this.GetInstanceId());
                    {
                        if (remaining)
                            entry.Highlight();
                    }

                    return entry;
                case EmptyCondition empty:
                    var clear = new ClearCommand(empty, this.GetInstanceId());
                    {
                        if (remaining)
                            clear.Highlight();
                    }

                    return clear;
            }

            // Reached for null and for any component type not matched above.
            throw new ArgumentOutOfRangeException(StringTable.Lookup(-274394726));
        }

        /// <summary>
        /// Builds a fresh menu from the default fields plus extraFields and loads the tree with
        /// nothing highlighted.
        /// </summary>
        public void LoadCriteria(
            ConditionComponentMsgPack index,
            ImmutableList<ConditionContext> extraFields,
            ImmutableList<NamedValueGroups> valueGroups,
            DetectorNameResolver resolver,
            string title
        )
        {
            var menuModel = new FilterMenuModel(
                DefaultFields.AddRange(extraFields).ToImmutableList(),
                valueGroups,
                this.GetInstanceId(),
                this,
                title
            );
            this.LoadCriteria(index, ImmutableHashSet<ImmutableList<int>>.Empty, false, menuModel, resolver);
        }

        /// <summary>
        /// Uses the constructor's default menu and a new DetectorNameResolver; paths and
        /// forceRebuild go straight to BuildNode for highlighting.
        /// </summary>
        public void LoadCriteria(
            ConditionComponentMsgPack index,
            ImmutableHashSet<ImmutableList<int>> paths,
            bool forceRebuild
        ) => this.LoadCriteria(index, paths, forceRebuild, this.defaultMenuModel, new DetectorNameResolver());

        /// <summary>
        /// Stores a closure over these arguments and runs it at once. A later IsReadOnly change
        /// reruns the same closure, which rebuilds from the index given here and replaces
        /// currentNode.
        /// </summary>
        private void LoadCriteria(
            ConditionComponentMsgPack index,
            ImmutableHashSet<ImmutableList<int>> paths,
            bool forceRebuild,
            FilterMenuModel options,
            DetectorNameResolver resolver
        )
        {
            this.refreshAction = () =>
            {
                var node = this.BuildNode(index, paths, forceRebuild);
                {
                    this.currentNode = node;
                    this.ShowNode(node, options, this.changeNotifier, resolver);
                }
            };
            this.RunRefresh();
        }

        private void RunRefresh() => this.refreshAction();

        internal static ConditionContext GetUsernameField() => UsernameField;

        internal static ConditionContext GetBooleanField() => BooleanField;

        internal static ConditionContext GetTimestampField() => TimestampField;

        internal static ConditionContext GetIpAddressField() => IpAddressField;

        public IObservable<Unit> GetChanges() => this.changes;

        /// <summary>
        /// Tears down the old children before clearing the panel, so their TearDown runs while they
        /// are still reachable, then adds one host carrying the current IsReadOnly value, this id,
        /// the node, menu, resolver and notifier.
        /// </summary>
        private void ShowNode(
            IFilterNodeModel node,
            FilterMenuModel options,
            ChangeNotifier notifier,
            DetectorNameResolver resolver
        )
        {
            this.TearDownChildren();
            this.EditorPanel.Children.Clear();
            var host = new FilterNodeHost
            {
                IsReadOnly = this.IsReadOnly
            };
            host.SetNodeId(this.GetInstanceId());
            host.AttachNode(
                node,
                0,
                options,
                resolver,
                notifier
            );
            this.EditorPanel.Children.Add(host);
        }

        /// <summary>
        /// Reads the first FilterNodeHost in EditorPanel; before any load there is none, and it
        /// returns (null, empty list).
        /// </summary>
        public (ConditionComponentMsgPack, ImmutableList<ValidationMessage>) GetCurrentSelection()
        {
            var host = this.EditorPanel.Children
                .OfType<FilterNodeHost>().FirstOrDefault();
            if (host != null)
            {
                var (node, errors) = host.GetSnapshot();
                return ( node, errors );
            }

            return ( null, ImmutableList<ValidationMessage>.Empty );
        }

        /// <summary>
        /// Returns the snapshot node only when the host reports no errors; otherwise, and when no
        /// host exists, it returns null.
        /// </summary>
        public ConditionComponentMsgPack GetCurrentNode()
        {
            var host = this.EditorPanel.Children
                .OfType<FilterNodeHost>().FirstOrDefault();
            if (host != null)
            {
                var (node, errors) = host.GetSnapshot();
                {
                    if (errors.IsEmpty)
                        return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Forwards to the host's group child and answers false when there is no host or no group
        /// child.
        /// </summary>
        public bool IsRuleAllowed(
            Guid source,
            Guid target
        )
        {
            var host = this.EditorPanel.Children
                .OfType<FilterNodeHost>().FirstOrDefault();
            if (host != null)
            {
                var group = host.GetGroupChild();
                {
                    if (group != null)
                        return group.IsDropAllowed(source, target);
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing when there is no host or group child to receive the move.
        /// </summary>
        public void ApplyRule(
            Guid source,
            DropPosition position,
            bool copy,
            Guid target
        )
        {
            var host = this.EditorPanel.Children
                .OfType<FilterNodeHost>().FirstOrDefault();
            if (host != null)
            {
                var group = host.GetGroupChild();
                {
                    if (group != null)
                        group.MoveItem(source, position, copy, target);
                }
            }
        }

        /// <summary>
        /// Returns (false, false) when there is no host or group child.
        /// </summary>
        public (bool, bool) GetRuleState(
            Guid source,
            Guid target
        )
        {
            var host = this.EditorPanel.Children
                .OfType<FilterNodeHost>().FirstOrDefault();
            if (host != null)
            {
                var group = host.GetGroupChild();
                {
                    if (group != null)
                        return group.GetMoveFlags(source, target);
                }
            }

            return ( false, false );
        }

        public void TearDown() => this.disposables.Clear();

        /// <summary>
        /// True only for ClearCommand nodes; GetValidationNotes treats these as the special rule.
        /// </summary>
        internal static bool IsSpecialRule(IFilterNodeModel node) => node is ClearCommand;

        /// <summary>
        /// Equality, hash and the operators all compare only the wrapped string. The static Equals
        /// used by == returns true for two nulls and false when only one side is null.
        /// </summary>
        private sealed class TreeSignature : IEquatable<TreeSignature>
        {
            private readonly string value;

            private TreeSignature(string skrimp) => this.value = skrimp;

            public bool Equals(TreeSignature skrimp)
            {
                switch (skrimp)
                {
                    case null: return false;
                    default:
                        if (ReferenceEquals(this, skrimp))
                            return true;
                        return this.GetSignature() == skrimp.GetSignature();
                }
            }

            public override bool Equals(object skrimp)
            {
                switch (skrimp)
                {
                    case null: return false;
                    default:
                        if (ReferenceEquals(this, skrimp))
                            return true;
                        if (skrimp.GetType() != this.GetType())
                            return false;
                        return this.Equals((TreeSignature)skrimp);
                }
            }

            public override int GetHashCode() => this.GetSignature().GetHashCode();

            public static bool operator ==(TreeSignature left, TreeSignature right) => Equals(left, right);

            public static bool operator !=(TreeSignature left, TreeSignature right) => !Equals(left, right);

            public string GetSignature() => this.value;

            /// <summary>
            /// Walks the tree depth-first with an explicit stack and appends each node's ToKey.
            /// Children of TreeNodeBase nodes are pushed in order, so they pop in reverse and the
            /// last child's subtree is appended first. The order is the same on every call, so
            /// equal trees give equal strings.
            /// </summary>
            public static TreeSignature FromNodeTree(IFilterNodeModel a)
            {
                var tos = new Stack<IFilterNodeModel>();
                {
                    tos.Push(a);
                }
                var b = new StringBuilder();
                while (tos.TryPop(out var c))
                {
                    {
                        b.Append(c.ToKey());
                    }
                    switch (c)
                    {
                        case TreeNodeBase fg:
                            foreach (var child in fg.GetChildItems())
                            {
                                {
                                    tos.Push(child);
                                }
                            }

                            break;
                    }
                }

                return new TreeSignature(b.ToString());
            }
        }
    }
}
