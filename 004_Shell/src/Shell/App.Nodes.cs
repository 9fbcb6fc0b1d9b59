/*
 * Keeps a shared table of node profiles for the UI, tells listeners when it changes, and ties a
 * login window to a task that awaits its result. Writers replace the node table under a lock, then
 * bump a version counter and signal a notifier. A flusher loop waits on that notifier and, once
 * the version has moved past what it last saw, raises the change event once on the dispatcher, so
 * a burst of updates becomes one event. Listeners subscribe through a weak event manager, and each
 * nickname tracker recomputes one node's display string on every change. Incoming profile updates
 * are applied by cloning the stored profile and writing the copy back.
 */
using Obvilin.Console.Windows.Controls;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Obvilin.Service.Shared;
using Obvilin.Console.Windows;
using Obvilin.Console.Common;

namespace Shell {

    public sealed partial class App : Application
    {
        internal
        sealed
        partial class DispatcherContext
        {
            /// <summary>
            /// Adds or replaces the entry for node.NodeID; the table SetItem yields is assigned
            /// back, so a table already read through FindNode is not changed under its reader. The
            /// lock only serialises writers. The version bump and signal afterwards wake the
            /// flusher, which raises at most one event per new version it sees.
            /// </summary>
            public void SetNode(DemoProfile node)
            {
                lock (syncRoot)
                    nodes = nodes.SetItem(node.NodeID, node);

                Interlocked.Increment(ref version);
                notifier.Signal();
            }

            /// <summary>
            /// Lock-free add: combines the handler into the current delegate and publishes it with
            /// CompareExchange. If another thread changed changeHandlers meanwhile, the exchange
            /// returns a different delegate and the loop retries from it, so no concurrent add or
            /// remove is lost. Adding a handler twice makes it run twice.
            /// </summary>
            public void AddChangedHandler(EventHandler<NodesChangedEventArgs> handler)
            {
                EventHandler<NodesChangedEventArgs>? current = changeHandlers;
                EventHandler<NodesChangedEventArgs>? previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<NodesChangedEventArgs>?)Delegate.Combine(previous, handler);
                    current = Interlocked.CompareExchange(ref changeHandlers, combined, previous);
                } while (!ReferenceEquals(current, previous));
            }

            /// <summary>
            /// Mirror of AddChangedHandler using Delegate.Remove. Removing an absent handler leaves
            /// the delegate unchanged. For a handler added twice, Remove takes out its last
            /// occurrence only.
            /// </summary>
            public void RemoveChangedHandler(EventHandler<NodesChangedEventArgs> handler)
            {
                EventHandler<NodesChangedEventArgs>? current = changeHandlers;
                EventHandler<NodesChangedEventArgs>? previous;
                do
                {
                    previous = current;
                    var remaining = (EventHandler<NodesChangedEventArgs>?)Delegate.Remove(previous, handler);
                    current = Interlocked.CompareExchange(ref changeHandlers, remaining, previous);
                } while (!ReferenceEquals(current, previous));
            }

            /// <summary>
            /// Reads the published table without taking syncRoot; Volatile.Read ensures the latest
            /// table assigned by SetNode is seen. An unknown id gives null.
            /// </summary>
            public DemoProfile? FindNode(Guid nodeId)
            {
                if (Volatile.Read(ref nodes).TryGetValue(nodeId, out var node))
                    return node;
                return null;
            }

            /// <summary>
            /// Carries no data, so handlers must query the context again, for example through
            /// FindNode, to learn what changed.
            /// </summary>
            public sealed class NodesChangedEventArgs : EventArgs {}

            /// <summary>
            /// Lets listeners subscribe without the context keeping them alive. The manager hooks
            /// its own OnNodesChanged onto the context and forwards each event to the weakly held
            /// listeners.
            /// </summary>
            public
            sealed
            class NodesChangedWeakEventManager
                : WeakEventManager {

                NodesChangedWeakEventManager() {}

                public
                static
                void AddNodesChangedHandler(DispatcherContext source, EventHandler<NodesChangedEventArgs> handler)
                {
                    if (source == null) throw new ArgumentNullException(StringTable.Lookup(-274371940));
                    if (handler == null) throw new ArgumentNullException(StringTable.Lookup(-274371959));
                    GetCurrentManager().ProtectedAddHandler(source, handler);
                }

                public
                static
                void RemoveNodesChangedHandler(DispatcherContext source, EventHandler<NodesChangedEventArgs> handler)
                {
                    if (source == null) throw new ArgumentNullException(StringTable.Lookup(-274371914));
                    if (handler == null) throw new ArgumentNullException(StringTable.Lookup(-274371933));
                    GetCurrentManager().ProtectedRemoveHandler(source, handler);
                }

                /// <summary>
                /// Returns the single manager registered for this type, creating and registering it
                /// on first use.
                /// </summary>
                static
                NodesChangedWeakEventManager GetCurrentManager()
                {
                    var managerType = typeof(NodesChangedWeakEventManager);
                    var manager = (NodesChangedWeakEventManager?)WeakEventManager.GetCurrentManager(managerType);
                    if (manager == null)
                    {
                        manager = new NodesChangedWeakEventManager();
                        WeakEventManager.SetCurrentManager(managerType, manager);
                    }
                    return manager;
                }

                protected
                override
                ListenerList NewListenerList() => new ListenerList<NodesChangedEventArgs>();
                /// <summary>
                /// WeakEventManager calls this when a source gets its first listener; StopListening
                /// is the counterpart when listening on that source ends.
                /// </summary>
                protected
                override
                void StartListening(object source) => ((DispatcherContext)source).AddChangedHandler(OnNodesChanged);
                protected
                override
                void StopListening(object source) => ((DispatcherContext)source).RemoveChangedHandler(OnNodesChanged);
                void OnNodesChanged(object? sender, NodesChangedEventArgs e) => DeliverEvent(sender, e);
            }

            /// <summary>
            /// Turns producer signals into change events on the dispatcher thread. owner and
            /// dispatcher must be set before FlushAsync runs.
            /// </summary>
            internal
            sealed
            class ChangeFlusher
            {
                public DispatcherContext owner = null!;
                public Dispatcher dispatcher = null!;
                public Action? raiseChangedAction;

                /// <summary>
                /// The mode argument is not used. Any change just schedules a refresh of all
                /// listeners, since display strings depend on the mode.
                /// </summary>
                internal void OnNodeChanged(DisplayMode mode)
                {
                    Interlocked.Increment(ref owner.version);
                    owner.notifier.Signal();
                }

                internal
                async
                Task FlushAsync()
                {
                    // Version 0 counts as already delivered, so nothing is raised until the first
                    // increment.
                    var lastVersion = 0;

                    while (!dispatcher.HasShutdownStarted)
                    {
                        // With the 10-second timeout, the loop rechecks HasShutdownStarted even
                        // when nothing signals. A wakeup with an unchanged version falls to the
                        // continue below.
                        await owner.notifier.WaitAsync(TimeSpan.FromSeconds(10));

                        var currentVersion = Volatile.Read(ref owner.version);
                        // Several increments between wakeups collapse into one event. For example,
                        // if the version goes from 3 to 7 during one wait, RaiseChanged runs once
                        // and lastVersion becomes 7.
                        if (lastVersion >= currentVersion) continue;
                        lastVersion = currentVersion;

                        // Awaiting the dispatcher call means this loop has at most one
                        // RaiseChanged queued at a time. The delegate is created once and cached
                        // in raiseChangedAction.
                        await dispatcher.InvokeAsync(raiseChangedAction ??= new Action(RaiseChanged));
                    }
                }

                /// <summary>
                /// Runs on the dispatcher thread. If there are no subscribers, changeHandlers is
                /// null and nothing is raised.
                /// </summary>
                internal void RaiseChanged()
                    => owner.changeHandlers?.Invoke(owner, new NodesChangedEventArgs());
            }

            /// <summary>
            /// Publishes one node's display string as an observable value, recomputed whenever the
            /// context reports a change. Attach must come before any refresh, because Refresh
            /// dereferences registry.
            /// </summary>
            public
            sealed
            class NicknameTracker
            {
                readonly Guid nodeId;
                DispatcherContext? registry;
                MutableCurrentValue<string?> nickname = new MutableCurrentValue<string?>(null, Lifetime.AppLifetime);

                public NicknameTracker(Guid nodeId) => this.nodeId = nodeId;

                public ICurrentValue<string?> Nickname => nickname.CurrentValue;

                public void Attach(DispatcherContext registry)
                {
                    this.registry = registry;
                    // Going through the weak manager lets the tracker be collected while the
                    // context lives. The immediate Refresh fills the value without waiting for the
                    // next change.
                    NodesChangedWeakEventManager.AddNodesChangedHandler(registry, OnRegistryChanged);
                    Refresh();
                }

                void OnRegistryChanged(object? source, NodesChangedEventArgs unused) => Refresh();

                /// <summary>
                /// Blank strings count as missing. The base text is the label, else the name, else
                /// a fixed prefix followed by the id. Example: nickname "Ace", blank label, name
                /// "Box". NicknameInsteadOf gives "Ace", NeverNickname gives "Box", and the
                /// prefixed and suffixed modes combine "Ace" and "Box" with fixed separators. With
                /// no nickname, each named mode gives the base text. An unrecognised mode gives the
                /// prefix-and-id form, ignoring label and name.
                /// </summary>
                public static
                string? ComputeNickname(DemoProfile node, DisplayMode mode, Guid nodeId)
                {
                    var nick = NullIfBlank(node.GetNickname());
                    var label = NullIfBlank(node.GetLabel());
                    var name = NullIfBlank(node.Name);

                    var baseLabel = label ?? name ?? $"{StringTable.Lookup(-274379132)}{nodeId}";

                    return mode switch
                    {
                        DisplayMode.NicknameInsteadOf => nick ?? baseLabel,
                        DisplayMode.NicknamePrefixed  => nick != null
                                                             ? nick + StringTable.Lookup(-274371947) + baseLabel + StringTable.Lookup(-274358461)
                                                             : baseLabel,
                        DisplayMode.NicknameSuffixed  => nick != null
                                                             ? baseLabel + StringTable.Lookup(-274344354) + nick + StringTable.Lookup(-274344335)
                                                             : baseLabel,
                        DisplayMode.NeverNickname     => baseLabel,
                        _                             => $"{StringTable.Lookup(-274379132)}{nodeId}"
                    };
                }

                /// <summary>
                /// A node that is not found leaves the current value untouched. Update runs only
                /// when the text differs, so subscribers hear nothing for unchanged text.
                /// </summary>
                void Refresh()
                {
                    var entity = registry!.FindNode(nodeId);
                    if (entity != null)
                    {
                        var mode = registry.GetDisplayMode().Value;
                        var newValue = ComputeNickname(entity, mode, nodeId);
                        if (newValue != nickname.Value)
                            nickname.Update(newValue);
                    }
                }

                /// <summary>
                /// Treats null, empty and whitespace-only strings alike.
                /// </summary>
                internal static
                string? NullIfBlank(string? v) => string.IsNullOrWhiteSpace(v) ? null : v;
            }

            /// <summary>
            /// Applies one profile update to the context. A stored profile is never edited in
            /// place: a clone is changed and written back through SetNode. owner must be set before
            /// Handle is called.
            /// </summary>
            internal
            sealed
            class NodeChangeHandler
            {
                public Guid nodeId;
                public ChangeFlusher owner = null!;

                internal void Handle(NodeProfileUpdate updateEvent)
                {
                    Guid id = updateEvent.NodeID;
                    var registry = owner.owner;

                    // The snapshot decides between editing an existing profile and creating a new
                    // one. The lookup and the later SetNode are separate steps.
                    if (Volatile.Read(ref registry.nodes).TryGetValue(id, out var existing))
                    {
                        // Cases are tested in order, and the first matching pattern wins.
                        switch (updateEvent)
                        {
                            case NodeColorUpdate colorUpdate:
                            {
                                var node = existing.Clone();
                                var color = colorUpdate.GetColor();
                                // A null colour clears the stored colour; it is not ignored.
                                node.SetColor(color == null ? default(HexColor?) : new HexColor(color));
                                registry.SetNode(node);
                                return;
                            }
                            case NodeEvent nameUpdate:
                            {
                                // A conditional name update is dropped when the node already has a
                                // name. A null name is always dropped, so names are never cleared
                                // here.
                                if (nameUpdate.OnlyIfUnnamed() && existing.Name != null)
                                    return;
                                var name = nameUpdate.GetName();
                                if (name == null)
                                    return;
                                var node = existing.Clone();
                                node.Name = name;
                                registry.SetNode(node);
                                return;
                            }
                            case NodeNicknameUpdate dataUpdate:
                            {
                                var node = existing.Clone();
                                node.SetNickname(dataUpdate.GetNickname());
                                registry.SetNode(node);
                                return;
                            }
                            case NodeLabelUpdate symbolUpdate:
                            {
                                // Unlike names, a null label is applied and clears the label,
                                // unless the update is conditional and a label already exists.
                                if (symbolUpdate.OnlyIfUnlabeled() && existing.GetLabel() != null)
                                    return;
                                var node = existing.Clone();
                                node.SetLabel(symbolUpdate.GetLabel());
                                registry.SetNode(node);
                                return;
                            }
                            // Any other update type throws instead of being ignored.
                            default:
                                throw new ArgumentOutOfRangeException(StringTable.Lookup(-274371997));
                        }
                    }
                    else
                    {
                        // An unseen node gets a profile holding only this update's field. Non-name
                        // updates also get a default name from the string table. Conditional flags
                        // are not checked here.
                        switch (updateEvent)
                        {
                            case NodeColorUpdate colorUpdate:
                            {
                                var defaultName = StringTable.Lookup(-274358661);
                                var color = colorUpdate.GetColor();
                                registry.SetNode(new DemoProfile(id, defaultName, null, null, color == null ? default(HexColor?) : new HexColor(color)));
                                return;
                            }
                            // A null name creates no node.
                            case NodeEvent nameUpdate:
                            {
                                var name = nameUpdate.GetName();
                                if (name == null)
                                    return;
                                registry.SetNode(new DemoProfile(id, name, null, null, null));
                                return;
                            }
                            case NodeNicknameUpdate dataUpdate:
                                registry.SetNode(new DemoProfile(id, StringTable.Lookup(-274358661), null, dataUpdate.GetNickname(), null));
                                return;
                            case NodeLabelUpdate symbolUpdate:
                                registry.SetNode(new DemoProfile(id, StringTable.Lookup(-274358661), symbolUpdate.GetLabel(), null, null));
                                return;
                            default:
                                throw new ArgumentOutOfRangeException(StringTable.Lookup(-274371992));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a login window for one session and lets callers await the outcome. Complete
        /// supplies the result; ResolveAsync stays pending until then.
        /// </summary>
        internal
        sealed
        class LoginCoordinator {
            SessionKey context;
            AuthenticationTicketInformation account;
            TaskCompletionSource<AuthenticationTicketInformation?> resultSource;

            public LoginCoordinator(SessionKey context, AuthenticationTicketInformation account)
            {
                this.context = context;
                this.account = account;
                // RunContinuationsAsynchronously keeps awaiters of the result from running inline
                // inside Complete.
                resultSource = new TaskCompletionSource<AuthenticationTicketInformation?>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            /// <summary>
            /// Queues the window's creation and display on the UI dispatcher without waiting.
            /// onWindowShown receives a callback that, when invoked, queues a focus request for
            /// that window.
            /// </summary>
            public
            void ShowLoginWindow(Action<Action> onWindowShown)
            {
                var dispatcher = App.Current().Dispatcher;
                dispatcher.BeginInvoke(new Action(() =>
                {
                    SessionKey.LoginAccount info = context.GetAccount();
                    // With no user on the session, the label is a fixed table string and the
                    // discriminant falls back to the account's.
                    string label = info.User == null ? StringTable.Lookup(-274371118) : info.Account.Name;
                    var viewModel = new LoginAccountViewModel
                    {
                        LoginVerification = new LoginVerificationInfo(info.LoginEmail, info.User?.Discriminant ?? info.Account.Discriminant, label, context.GetId())
                    };
                    var window = new LoginAccountView { ViewModel = viewModel };
                    window.SetCommandMap(App.Current().GetDirectoryClient());
                    window.Show();
                    onWindowShown(() => dispatcher.BeginInvoke(new Action(() => window.Focus())));
                }));
            }

            /// <summary>
            /// A non-null result is first recorded with the activity tracker for this session, then
            /// published; null is published as-is. TrySetResult keeps only the first published
            /// result.
            /// </summary>
            public
            void Complete(AuthenticationTicketInformation? result)
            {
                if (result != null)
                {
                    App.Current().GetActivityTracker().CompleteLogin(context.GetId(), context, result);
                    resultSource.TrySetResult(result);
                    return;
                }
                resultSource.TrySetResult(null);
            }

            /// <summary>
            /// Task.Run starts the wait on the thread pool rather than on the caller's context.
            /// </summary>
            public
            Task<AuthenticationTicketInformation?> ResolveAsync() => Task.Run<AuthenticationTicketInformation?>(ResolveAsyncCore);

            async
            Task<AuthenticationTicketInformation?> ResolveAsyncCore() => await resultSource.Task;
        }
    }
}
