/*
 * Runs a WPF dialog that sets up a service with an account, either against a service configuration
 * connection or by passing the result to a caller's callback. ShowForService or ShowForCallback
 * has to run before the dialog is used, because each one builds a fresh view model and registers
 * the submit-interaction handler that leads into DoTask. DoTask calls the callback when one was
 * given, and otherwise calls PerformAccountPairing on the stored endpoint. An association file can
 * be dropped on the window or picked in a file dialog; either way it is parsed and sent through
 * the view model's submit command, and the result decides which message box appears. The remaining
 * helpers turn view model state into visibility and text, and the nested SetUpResult carries the
 * outcome with value equality.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ReactiveUI;
using Obvilin.Console.Windows;
using Obvilin.Console.Windows.Windows;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// SetUpServiceWithAccountWindow.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class SetUpServiceWithAccountWindow : SetUpServiceWindowBase
    {
        /// <summary>
        /// Maps each control to the note control shown beside it; SetValidationNoteInfo acts on a
        /// control only when it appears both here and in _validationKeyToInfoMap.
        /// </summary>
        private Dictionary<Control, ValidationNoteControl> _validationNotes;
        private Dictionary<SetUpServiceWithAccountViewModel.AccountKey, Control> _keyToControlMap;
        private Dictionary<Control, SetUpServiceWithAccountViewModel.AccountKey> _controlToKeyMap;
        /// <summary>
        /// Holds the validation view per control; its ValidationNoteInfo is updated together with
        /// the matching note control.
        /// </summary>
        private Dictionary<Control, ValidationNoteView> _validationKeyToInfoMap;
        /// <summary>
        /// When non-null, DoTask hands the result here instead of using _serviceEndpoint;
        /// ShowForService clears it and ShowForCallback sets it.
        /// </summary>
        private Action<SetUpResult>? _submitAction;
        private IServiceConfigurationConnection? _serviceEndpoint;
        /// <summary>
        /// Handle returned by OpenConnection; ResetTracking disposes it and sets it back to null.
        /// </summary>
        private TrackingHandle? _trackingHandle;

        /// <summary>
        /// Collects subscriptions that are disposed in OnClosing.
        /// </summary>
        readonly System.Reactive.Disposables.CompositeDisposable _disposable = new System.Reactive.Disposables.CompositeDisposable();

        public SetUpServiceWithAccountWindow()
        {
            InitializeComponent();
            // Attaches the binder to the content grid; OnWindowClosed calls TearDown to undo this
            // attachment.
            AccountBinder.Attach(ContentGrid, null, false);

            _validationNotes = new Dictionary<Control, ValidationNoteControl>();
            _validationKeyToInfoMap = new Dictionary<Control, ValidationNoteView>();
            foreach (var control in _validationKeyToInfoMap.Keys)
            {
                SetValidationNoteInfo(control, null);
            }

            _keyToControlMap = new Dictionary<SetUpServiceWithAccountViewModel.AccountKey, Control>();
            _controlToKeyMap = _keyToControlMap.ToDictionary(item => item.Value, item => item.Key);
        }

        /// <summary>
        /// Passing null hides the note and clears its info; a non-null status shows the note with
        /// that status. Controls missing from either map are ignored.
        /// </summary>
        private void SetValidationNoteInfo(Control control, ValidationStatus? valueInfo)
        {
            if (_validationNotes.TryGetValue(control, out var validationNote) && _validationKeyToInfoMap.TryGetValue(control, out var t))
            {
                // The view is updated before the visible note, so both hold the same status
                // whether it is being set or cleared.
                t.ValidationNoteInfo = valueInfo;
                if (valueInfo is null)
                {
                    validationNote.Visibility = Visibility.Hidden;
                    validationNote.ValidationNoteInfo = null;
                }
                else
                {
                    validationNote.Visibility = Visibility.Visible;
                    validationNote.ValidationNoteInfo = valueInfo;
                }
            }
        }

        /// <summary>
        /// Accepts a drop only when it holds exactly one file whose extension matches the
        /// string-table entry, compared case-insensitively. Several files, or one file with a
        /// different extension, give null.
        /// </summary>
        private static string? GetPathFromArray(string[] files)
        {
            if (files.Length == 1)
            {
                if (Path.GetExtension(files[0]).Equals(StringTable.Lookup(-274442800), StringComparison.InvariantCultureIgnoreCase))
                {
                    return files[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Reports failure when the drag data has no file list or GetPathFromArray rejects it. The
        /// tuple lets callers test success and take the path in a single pattern.
        /// </summary>
        private static (bool Suceeded, string? FilePath) GetPath(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var result = GetPathFromArray((string[])e.Data.GetData(DataFormats.FileDrop));
                if (result is not null)
                {
                    return (true, result);
                }
            }
            return (false, null);
        }

        /// <summary>
        /// Shows the copy cursor only for an acceptable file. The event is marked handled even when
        /// the file is rejected, so a None effect is not overridden further along.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (!e.Handled)
            {
                if (GetPath(e).Suceeded)
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Repeats the OnDragEnter check on every move, because WPF asks for the effect again
        /// during the drag.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (!e.Handled)
            {
                if (GetPath(e).Suceeded)
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            }
        }
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (!e.Handled)
            {
                // The pattern matches only when GetPath succeeded and the path is non-null, so
                // LoadPasswordFile never gets a null path.
                if (GetPath(e) is (true, var path and not null))
                {
                    LoadPasswordFile(path);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reads the whole file and parses it. If parsing returns null the file is ignored without
        /// any message; a read failure from File.ReadAllBytes is not caught here.
        /// </summary>
        void LoadPasswordFile(string path)
        {
            var parsedFile = AssociationFileHandler.TryParseFile(File.ReadAllBytes(path));
            if (parsedFile is not null)
            {
                var account = parsedFile.Data;
                // Subscribing is what runs the ReactiveUI command; the command's bool? outcome
                // then goes to OnSubmitPasswordResult.
                ViewModel.SubmitCommand.Execute(new SetUpServiceWithAccountViewModel.SetUpRequest(account.AssociationKey, account.Remember)).Subscribe(result => { OnSubmitPasswordResult(result); });
            }
        }

        /// <summary>
        /// Stores the tracking handle so that the next ShowFor call disposes it through
        /// ResetTracking.
        /// </summary>
        public void OpenConnection(string serviceName)
        {
            _trackingHandle = AccountBinder.TrackItem(serviceName, TrackingKind.Default, null);
        }

        /// <summary>
        /// Acts only in Normal mode. True shows one of two messages, depending on IsSameAccount,
        /// and then closes the window; false does nothing; null shows a third message and leaves
        /// the window open.
        /// </summary>
        void OnSubmitPasswordResult(bool? result)
        {
            switch (ViewModel.Mode)
            {
                case SetUpMode.Normal:
                    {
                        if (result.HasValue)
                        {
                            if (result.Value)
                            {
                                if (ViewModel.IsSameAccount)
                                {
                                    MessageBoxHelper.Show(StringTable.Lookup(-274442803));
                                }
                                else
                                {
                                    MessageBoxHelper.Show(StringTable.Lookup(-274441337));
                                }
                                Close();
                            }
                        }
                        else
                        {
                            MessageBoxHelper.Show(StringTable.Lookup(-274402703));
                        }
                    }
                    break;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Disposes the subscriptions after the base handlers have run.
            _disposable.Dispose();
        }

        /// <summary>
        /// Pairs the account through the given endpoint. Clearing _submitAction first makes DoTask
        /// take the endpoint branch even if the window was last shown for a callback.
        /// </summary>
        public void ShowForService(IServiceConfigurationConnection serviceEndpoint, IReadOnlyList<AccountInfo> accountReadOnlyList, IReadOnlyList<ServiceInfo2> serviceReadOnlyList, Guid? initialGroupId)
        {
            ResetTracking();
            _submitAction = null;
            _serviceEndpoint = serviceEndpoint;

            // A new view model is built on every call, so state from an earlier showing is not
            // reused, and the submit handler is registered on this new instance.
            ViewModel = new SetUpServiceWithAccountViewModel(serviceEndpoint, accountReadOnlyList, serviceReadOnlyList, initialGroupId);
            ViewModel.SubmitInteraction.RegisterHandler(async context =>
            {
                await HandleServiceSubmitInteractionAsync(context);
            });
            // Drag-and-drop of association files is switched on here; ShowForCallback leaves
            // AllowDrop unchanged.
            AllowDrop = true;

            SetEnabled();
        }

        /// <summary>
        /// Shows the overlay again and releases any handle left from a previous OpenConnection.
        /// </summary>
        private void ResetTracking()
        {
            OverlayGrid.Visibility = Visibility.Visible;
            _trackingHandle?.Dispose();
            _trackingHandle = null;
        }

        /// <summary>
        /// Sends the outcome to submitAction instead of to an endpoint. _serviceEndpoint is not
        /// touched here.
        /// </summary>
        public void ShowForCallback(IReadOnlyList<AccountInfo> accountReadOnlyList, IReadOnlyList<ServiceInfo2> serviceReadOnlyList, Action<SetUpResult> submitAction, Guid? initialGroupId)
        {
            ResetTracking();
            _submitAction = submitAction;
            ViewModel = new SetUpServiceWithAccountViewModel(accountReadOnlyList, serviceReadOnlyList, initialGroupId);
            ViewModel.SubmitInteraction.RegisterHandler(async context =>
            {
                await HandleCallbackSubmitInteractionAsync(context);
            });

            SetEnabled();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            HelpAwareWindowChrome.ApplyChromeToWindow(this);
        }

        private void OnWindowClosed(object? sender, EventArgs e)
        {
            // Undoes the AccountBinder.Attach done in the constructor.
            AccountBinder.TearDown();
        }

        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = StringTable.Lookup(-274399861);
            // ShowDialog returns a nullable bool, so GetValueOrDefault treats a cancelled or
            // undecided dialog as false and loads nothing.
            if (dialog.ShowDialog(Window.GetWindow(this)).GetValueOrDefault())
            {
                LoadPasswordFile(dialog.FileName);
            }
        }

        /// <summary>
        /// Waits for DoTask and returns its value as the interaction output, which becomes the
        /// submit command's result.
        /// </summary>
        async Task HandleServiceSubmitInteractionAsync(IInteractionContext<SetUpServiceWithAccountViewModel.SetUpRequest, bool?> context)
        {
            var result = await DoTask(context.Input);
            context.SetOutput(result);
        }

        /// <summary>
        /// Visible only when the view is not confirming and the view model is not in generate mode;
        /// for example, isConfirm false with IsGenerate true gives Collapsed.
        /// </summary>
        Visibility IgnoreInWindowCreateMode(bool isConfirm)
        {
            if (!isConfirm)
            {
                if (!ViewModel.IsGenerate)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Visible only when isCreate is true and IsGenerate is false; every other combination
        /// collapses.
        /// </summary>
        Visibility Create(bool isCreate)
        {
            if (isCreate)
            {
                if (!ViewModel.IsGenerate)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Confirm mode ignores text and returns a fixed string. Otherwise a prefix is joined with
        /// text, or with a fallback string when text is null.
        /// </summary>
        private object GetHeaderContent(string? text)
        {
            if (ViewModel.Mode is SetUpMode.Confirm)
            {
                return StringTable.Lookup(-274443140);
            }
            return StringTable.Lookup(-274441259) + (text ?? StringTable.Lookup(-274386029));
        }

        /// <summary>
        /// Works like GetHeaderContent, except that outside Confirm mode IsChange chooses between
        /// two prefixes.
        /// </summary>
        private string GetPanelTitle(string? text)
        {
            if (ViewModel.Mode is SetUpMode.Confirm)
            {
                return StringTable.Lookup(-274443140);
            }
            else
            {
                if (ViewModel.IsChange)
                {
                    return StringTable.Lookup(-274443130) + (text ?? StringTable.Lookup(-274386029));
                }
                else
                {
                    return StringTable.Lookup(-274441259) + (text ?? StringTable.Lookup(-274386029));
                }
            }
        }

        /// <summary>
        /// Confirm mode has its own label; otherwise isGenerate chooses between two labels.
        /// </summary>
        private object GetSubmitButtonContent(bool isGenerate)
        {
            if (ViewModel.Mode is SetUpMode.Confirm)
            {
                return StringTable.Lookup(-274411883);
            }
            else
            {
                if (isGenerate)
                {
                    return StringTable.Lookup(-274443046);
                }
                else
                {
                    return StringTable.Lookup(-274443089);
                }
            }
        }

        #region Value Converter
        static Visibility ToVisibleWhenTrue(bool value)
        {
            if (value)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        static Visibility ToVisibleWhenFalse(bool value)
        {
            if (!value)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        static Visibility ToVisibleWhenNotBusy(bool isBusy)
        {
            if (!isBusy)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Returns Visible while the list is empty and Collapsed once it has at least one item.
        /// </summary>
        static Visibility ToComboVisibility(IReadOnlyList<ComboBoxItem> items)
        {
            if (items.Count == 0)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        static string EmptyIfNull(string? text)
        {
            return text ?? string.Empty;
        }
        #endregion

        /// <summary>
        /// The progress bar appears only while loading and not in generate mode, but the whole
        /// window is disabled during any load, whatever the mode.
        /// </summary>
        void SetLoadingPanel(bool isLoading)
        {
            LoadingProgressBar.Visibility = (isLoading && !ViewModel.IsGenerate) ? Visibility.Visible : Visibility.Collapsed;
            IsEnabled = !isLoading;
        }

        /// <summary>
        /// Same flow as HandleServiceSubmitInteractionAsync; DoTask itself tells the two modes
        /// apart by _submitAction.
        /// </summary>
        async Task HandleCallbackSubmitInteractionAsync(IInteractionContext<SetUpServiceWithAccountViewModel.SetUpRequest, bool?> context)
        {
            var result = await DoTask(context.Input);
            context.SetOutput(result);
        }

        /// <summary>
        /// Returns true whenever the callback or the pairing call finishes without throwing, so in
        /// Normal mode OnSubmitPasswordResult goes to its success branch.
        /// </summary>
        async Task<bool?> DoTask(SetUpServiceWithAccountViewModel.SetUpRequest form)
        {
            var accountName = form.GetAccountName();
            var isSameAccount = form.GetIsSameAccount();

            if (_submitAction is not null)
            {
                // The result carries the window found by Window.GetWindow, so the callback can use
                // it as owner for any dialogs it opens.
                _submitAction(new SetUpResult(accountName, isSameAccount, Window.GetWindow(this)));
            }
            else
            {
                _serviceEndpoint!.PerformAccountPairing(accountName, isSameAccount);
            }

            return true;
        }

        /// <summary>
        /// Mutable result with value equality over its account name, same-account flag and owner
        /// window. Changing a field through a setter also changes Equals and GetHashCode, so an
        /// instance should not be changed while it serves as a hash key.
        /// </summary>
        public sealed class SetUpResult : IEquatable<SetUpResult>
        {
            private string _accountName;
            private bool _isSameAccount;
            private Window _owner;

            public SetUpResult(string accountName, bool isSameAccount, Window owner)
            {
                _accountName = accountName;
                _isSameAccount = isSameAccount;
                _owner = owner;
            }

            /// <summary>
            /// Copy constructor used by Clone; it copies the fields directly, so the owner Window
            /// reference is shared and not duplicated.
            /// </summary>
            protected SetUpResult(SetUpResult original)
            {
                _accountName = original._accountName;
                _isSameAccount = original._isSameAccount;
                _owner = original._owner;
            }

            /// <summary>
            /// Mixed into Equals and GetHashCode, so equality also requires both sides to report
            /// the same result type.
            /// </summary>
            protected Type GetResultType()
            {
                return typeof(SetUpResult);
            }

            public string GetAccountName()
            {
                return _accountName;
            }

            public void SetAccountName(string accountName)
            {
                _accountName = accountName;
            }

            public bool GetIsSameAccount()
            {
                return _isSameAccount;
            }

            public void SetIsSameAccount(bool isSameAccount)
            {
                _isSameAccount = isSameAccount;
            }

            public Window GetOwner()
            {
                return _owner;
            }

            public void SetOwner(Window owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Builds a type name, an opening string and the property list, then closes with '}'.
            /// AppendProperties returns true, so a space always comes before the closing brace.
            /// </summary>
            public override string ToString()
            {
                var builder = new StringBuilder(StringTable.Lookup(-274442899));
                builder.Append(StringTable.Lookup(-274346812));
                if (AppendProperties(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            protected bool AppendProperties(StringBuilder builder)
            {
                // Throws InsufficientExecutionStackException when the stack is nearly exhausted,
                // rather than letting formatting overflow it.
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append(StringTable.Lookup(-274442950));
                builder.Append(GetAccountName());
                builder.Append(StringTable.Lookup(-274442880));
                builder.Append(GetIsSameAccount().ToString());
                builder.Append(StringTable.Lookup(-274442846));
                // Appends the owner through its own ToString.
                builder.Append(GetOwner());
                return true;
            }

            public static bool operator !=(SetUpResult? left, SetUpResult? right)
            {
                return !(left == right);
            }

            /// <summary>
            /// Two null references compare equal; a null on the left alone gives false; otherwise
            /// the typed Equals decides.
            /// </summary>
            public static bool operator ==(SetUpResult? left, SetUpResult? right)
            {
                return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
            }

            /// <summary>
            /// Starts from the type's hash, then for each field multiplies the running hash by the
            /// constant and adds the field's hash, in the same field order that Equals compares.
            /// </summary>
            public override int GetHashCode()
            {
                const int multiplier = -1521134295;
                var hash = EqualityComparer<Type>.Default.GetHashCode(GetResultType());
                hash = hash * multiplier + EqualityComparer<string>.Default.GetHashCode(_accountName);
                hash = hash * multiplier + EqualityComparer<bool>.Default.GetHashCode(_isSameAccount);
                hash = hash * multiplier + EqualityComparer<Window>.Default.GetHashCode(_owner);
                return hash;
            }

            public override bool Equals(object? obj)
            {
                // Any object that is not a SetUpResult becomes null through the as cast, and the
                // typed Equals then returns false.
                return Equals(obj as SetUpResult);
            }

            public bool Equals(SetUpResult? other)
            {
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                // Strings compare by ordinal value through the default comparer, while the owner
                // compares by Window's own Equals.
                return other is not null
                    && GetResultType() == other.GetResultType()
                    && EqualityComparer<string>.Default.Equals(_accountName, other._accountName)
                    && EqualityComparer<bool>.Default.Equals(_isSameAccount, other._isSameAccount)
                    && EqualityComparer<Window>.Default.Equals(_owner, other._owner);
            }

            public SetUpResult Clone()
            {
                return new SetUpResult(this);
            }

            /// <summary>
            /// Allows positional deconstruction, for example var (name, same, owner) = result;.
            /// </summary>
            public void Deconstruct(out string accountName, out bool isSameAccount, out Window owner)
            {
                accountName = GetAccountName();
                isSameAccount = GetIsSameAccount();
                owner = GetOwner();
            }
        }
    }
}
