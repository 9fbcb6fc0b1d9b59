/*
 * Shows account info for one account. Setting CombinedDataModel to a ModelWrapper runs a property
 * callback, which subscribes to that account's Infos stream from the application's activity
 * tracker. Each item that arrives is written into ValueText on the UI dispatcher. The view holds
 * one subscription at a time and disposes it before making the next. ModelWrapper holds an
 * AccountStatusModel and compares and hashes by that model.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    public sealed partial class CombinedDataView : global::System.Windows.Controls.UserControl
    {
        public CombinedDataView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a null default and a change callback, so no subscription exists until a
        /// wrapper is set.
        /// </summary>
        public static readonly global::System.Windows.DependencyProperty CombinedDataModelProperty 
            = global::System.Windows.DependencyProperty.Register(
                nameof(CombinedDataModel),
                typeof(global::Shell.CombinedDataView.ModelWrapper),
                typeof(global::Shell.CombinedDataView),
                new global::System.Windows.PropertyMetadata(null, OnCombinedDataModelChanged));

        /// <summary>
        /// Each assignment of a different wrapper replaces the previous subscription with one for that account.
        /// </summary>
        private static void OnCombinedDataModelChanged(
            global::System.Windows.DependencyObject sender,
            global::System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (sender is CombinedDataView view)
            {
                view.SubscribeToInfos();
            }
        }

        /// <summary>
        /// Holds the live Infos subscription for the current wrapper, or null when none is
        /// assigned; only SubscribeToInfos replaces it.
        /// </summary>
        private IDisposable infoSubscription;

        private void SubscribeToInfos()
        {
            // Disposes the old subscription first so infos from the previous account stop reaching
            // ShowInfo, and clears the field so a null wrapper leaves nothing subscribed.
            infoSubscription?.Dispose();
            infoSubscription = null;
            if (CombinedDataModel is CombinedDataView.ModelWrapper dataModel)
            {
                // ObserveOnDispatcher delivers items on the dispatcher that is current when this
                // runs, which lets ShowInfo set ValueText without switching threads.
                infoSubscription = DispatcherObservable
                    .ObserveOnDispatcher(App
                        .Current()
                        .GetActivityTracker()
                        .ForAccount(dataModel
                            .GetModel()
                            .Id)
                        .Infos)
                    .Subscribe(ShowInfo);
            }
        }
        
        internal CombinedDataView.ModelWrapper CombinedDataModel
        {
            get
            {
                return (CombinedDataView.ModelWrapper)GetValue(
                    CombinedDataModelProperty);
            }
            set
            {
                SetValue(CombinedDataModelProperty, value);
            }
        }

        /// <summary>
        /// Equals and GetHashCode use only the wrapped model; the type check always matches because
        /// GetRuntimeType returns a fixed type. SetModel changes the model in place without raising
        /// the CombinedDataModel callback, so an existing subscription keeps its account.
        /// </summary>
        internal sealed class ModelWrapper : global::System.IEquatable<global::Shell.CombinedDataView.ModelWrapper>
        {
            private AccountStatusModel model;

            public ModelWrapper(
                AccountStatusModel showCopyOfDataModel)
            {
                model = showCopyOfDataModel;
            }

            protected ModelWrapper(global::Shell.CombinedDataView.ModelWrapper original)
            {
                model = original.model;
            }

            protected global::System.Type GetRuntimeType() => typeof(global::Shell.CombinedDataView.ModelWrapper);

            public AccountStatusModel GetModel()
            {
                return model;
            }

            public void SetModel(AccountStatusModel value)
            {
                model = value;
            }

            public override global::System.String ToString()
            {
                // Produces "cbb { ShowCopyOfDataModel = <model> }"; AppendModel always returns
                // true, so the space before the closing brace is always written.
                global::System.Text.StringBuilder stringBuilder = new("cbb");
                stringBuilder.Append(" { ");
                if (AppendModel(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected global::System.Boolean AppendModel(global::System.Text.StringBuilder builderc)
            {
                // Throws InsufficientExecutionStackException when the stack is nearly exhausted,
                // which guards against deep recursion while the model formats itself.
                global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

                builderc.Append("ShowCopyOfDataModel = ");
                builderc.Append((object)this.GetModel());
                return true;
            }

            public static global::System.Boolean operator !=(global::Shell.CombinedDataView.ModelWrapper l, global::Shell.CombinedDataView.ModelWrapper r)
                => !(l == r);

            public static global::System.Boolean operator ==(global::Shell.CombinedDataView.ModelWrapper l, global::Shell.CombinedDataView.ModelWrapper r)
                => (object)l == r || (l?.Equals(r) ?? false);

            public override global::System.Int32 GetHashCode()
            {
                unchecked
                {
                    // unchecked lets the multiply and add wrap on overflow instead of throwing;
                    // for example, a type hash of 1 and a model hash of 0 give -1521134295.
                    return (global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.GetRuntimeType()) * -1521134295 + global::System.Collections.Generic.EqualityComparer<AccountStatusModel>.Default.GetHashCode(this.model));
                }
            }

            public override global::System.Boolean Equals(global::System.Object obj)
                => Equals(obj as global::Shell.CombinedDataView.ModelWrapper);

            /// <summary>
            /// True for the same instance, or for a non-null wrapper whose model the default
            /// comparer deems equal.
            /// </summary>
            public global::System.Boolean Equals(global::Shell.CombinedDataView.ModelWrapper other)
                => ((object)this == other) || (other is not null && this.GetRuntimeType() == other.GetRuntimeType() && global::System.Collections.Generic.EqualityComparer<AccountStatusModel>.Default.Equals(this.model, other.model));

            public global::Shell.CombinedDataView.ModelWrapper Clone() => new global::Shell.CombinedDataView.ModelWrapper(this);

            public void ReadModel(out AccountStatusModel showCopyOfDataModel)
            {
                showCopyOfDataModel = this.GetModel();
            }
        }

        /// <summary>
        /// Replaces the shown text with each new info.
        /// </summary>
        private void ShowInfo(IUpgradeService.InfoValue<AppDataStore.AccountInfo> info)
        {
            ValueText.Text = info.Value.ToDisplayText();
        }
    }
}
