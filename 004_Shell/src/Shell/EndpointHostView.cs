using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Obvilin.Service.Shared;

namespace Shell
{
    /// <summary>
    /// Hosts the set-up view of the selected endpoint.
    /// </summary>
    public sealed partial class EndpointHostView : UserControl, IActivatableView, ICriteriaView
    {
        #region Fields

        private Lifetime dataModelScope;

        private EndpointDetailView serverSetupView;

        private IDisposable selectedEndpointSubscription;

        private NodeConnectionViewModel selectedEndpoint;

        private ILabeledItem authorizationContext;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="EndpointHostView"/> class.
        /// </summary>
        public EndpointHostView()
        {
            this.InitializeComponent();

            this.DataModel = new DataModelPanel();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the data model.
        /// </summary>
        public DataModelPanel DataModel { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the current endpoint.
        /// </summary>
        /// <returns></returns>
        public NodeConnectionViewModel GetCurrentEndpoint()
        {
            return this.selectedEndpoint;
        }

        /// <summary>
        /// Sets the selected endpoint.
        /// </summary>
        /// <param name="selectedEndpoint"></param>
        private void SetEndpoint(NodeConnectionViewModel selectedEndpoint)
        {
            this.selectedEndpoint = selectedEndpoint;
        }

        /// <summary>
        /// Binds the view to the stream of selected endpoints.
        /// </summary>
        /// <param name="endpoints"></param>
        public void BindEndpointStream(ICurrentValue<NodeConnectionViewModel> endpoints)
        {
            // A null current value is skipped so that selectedEndpoint keeps whatever it held
            // before binding.
            NodeConnectionViewModel selectedEndpoint = endpoints.Value;
            if (selectedEndpoint != null)
            {
                this.SetEndpoint(selectedEndpoint);
            }

            // Updates are marshalled to the dispatcher because the handler touches RootGrid and
            // PlaceholderLabel. The handler decides from the pushed value alone, so the earlier
            // SetEndpoint only covers GetCurrentEndpoint until the first push arrives.
            this.selectedEndpointSubscription = ((IObservable<NodeConnectionViewModel>)endpoints)
                                                .ObserveOnDispatcher()
                                                .Subscribe(this.OnSelectedEndpointChanged);
        }

        /// <summary>
        /// Called when the view is about to be closed.
        /// </summary>
        public void TearDown()
        {
            // The set-up view and its data model scope are released only when a set-up view
            // exists; the endpoint subscription is disposed in any case, so no later push
            // recreates the view. After the view is torn down the fields are null, so a second
            // call does nothing.
            if (this.serverSetupView is not null)
            {
                this.serverSetupView.TearDown();
                this.RootGrid.Children.Remove(this.serverSetupView);

                this.serverSetupView = null;

                Lifetime scope = this.dataModelScope;
                if (scope != null)
                {
                    scope.Dispose();
                    this.dataModelScope = null;
                }
            }

            this.selectedEndpointSubscription?.Dispose();
            this.selectedEndpointSubscription = null;
        }

        /// <summary>
        /// Sets the context that is passed to the set-up view once it exists.
        /// </summary>
        /// <param name="authorizationContext"></param>
        public void SetPendingContext(ILabeledItem authorizationContext)
        {
            this.authorizationContext = authorizationContext;
        }

        /// <summary>
        /// Passes the context to the set-up view.
        /// </summary>
        /// <param name="authorizationContext"></param>
        public void ApplyContext(ILabeledItem authorizationContext)
        {
            // With no set-up view yet, the context is dropped; SetPendingContext is the way to
            // hold one until a view exists.
            if (this.serverSetupView is not null)
            {
                this.serverSetupView.SetAuthorizationContext(authorizationContext);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called when the selected endpoint has changed.
        /// </summary>
        /// <param name="selectedEndpoint"></param>
        private void OnSelectedEndpointChanged(NodeConnectionViewModel selectedEndpoint)
        {
            if (selectedEndpoint is not null)
            {
                // Update the data model.
                if (selectedEndpoint.CurrentAccountAndLicenseGroup is not null)
                {
                    // Dispose the current data model scope.
                    this.dataModelScope?.Dispose();

                    // Create a new data model scope.
                    Lifetime scope = Lifetime.Forever.SubLifetime();
                    this.dataModelScope = scope;
                    // Only an endpoint whose CurrentAccountAndLicenseGroup is set gets a fresh scope
                    // and model pair; otherwise the previous scope and CombinedDataModel stay in
                    // place while the view switches endpoint.
                    this.DataModel.CombinedDataModel = new DataModelPanel.ModelPair(selectedEndpoint, scope);
                }

                this.SetEndpoint(selectedEndpoint);

                // Create the child view.
                if (this.serverSetupView is null)
                {
                    this.serverSetupView = new EndpointDetailView
                    {
                        SelectedEndpoint = selectedEndpoint,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };

                    this.RootGrid.Children.Add(this.serverSetupView);
                }
                else
                {
                    this.serverSetupView.SelectedEndpoint = selectedEndpoint;
                    // The view is kept and reused after a null selection removes it from the grid,
                    // so it must be added back here rather than recreated.
                    if (!this.RootGrid.Children.Contains(this.serverSetupView))
                    {
                        this.RootGrid.Children.Add(this.serverSetupView);
                    }
                }

                // Pass the pending context once.
                ILabeledItem authorizationContext = this.authorizationContext;
                // The pending context is cleared before it is handed over, so it reaches only the
                // first set-up view shown after SetPendingContext; later selection changes do not
                // resend it.
                if (authorizationContext is not null)
                {
                    this.authorizationContext = null;
                    this.serverSetupView.SetAuthorizationContext(authorizationContext);
                }

                // Hide the placeholder.
                this.PlaceholderLabel.Visibility = Visibility.Collapsed;
                return;
            }

            // Clear the child view.
            if (this.serverSetupView is not null)
            {
                // On a null selection the set-up view is only detached, not torn down, and the
                // field keeps it for reuse; only the data model scope is released.
                this.RootGrid.Children.Remove(this.serverSetupView);

                Lifetime scope = this.dataModelScope;
                if (scope != null)
                {
                    scope.Dispose();
                    this.dataModelScope = null;
                }
            }

            // Show the placeholder.
            this.PlaceholderLabel.Visibility = Visibility.Visible;
        }

        #endregion
    }
}
