#pragma warning disable CS1591

namespace Shell
{
    using Obvilin.Console.Windows;
    using Obvilin.Console.Windows.Controls;
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ReactiveUI;
    
    
    public sealed class AccountDistributedBlockView : 
        DistributedBlockViewBase, 
        System.Windows.Markup.IComponentConnector {
        
        internal NetworkTrackingView Theme;
        
        internal System.Windows.Controls.Grid RootGrid;
        
        internal System.Windows.Controls.RadioButton PerLicenseGroupRadio;
        
        internal System.Windows.Controls.RadioButton PerAccountRadio;
        
        internal System.Windows.Controls.RadioButton DisabledRadio;
        
        internal System.Windows.Controls.Button SaveButton;
        
        bool contentLoaded;
        
        public AccountDistributedBlockView()
        {
            this.InitializeComponent();
            Theme.Attach(RootGrid, null, false);
            this.WhenActivated(d =>
            {
                var applyCommand = ReactiveCommand.CreateFromTask(async () =>
                {
                    using var _ = this.Theme.TrackItem(StringTable.Lookup(-274425184), TrackingKind.Default, null);
                    
                    var result = await this.ViewModel.CurrentEditedObvilinAccount.ApplyDistributedBlocksSettingsAsync(this.ViewModel.DistributedBlocksBucketScope);
                    if (result is true)
                    {
                        this.ViewModel.MarkAsInitialState();
                    }
                }, this.WhenAnyValue(x => x.ViewModel.HasUnsavedChangesFromInitialState));
                this.SaveButton.CommandParameter = Unit.Default;
                this.SaveButton.Command = applyCommand;
                {
                    var isUpdating = false;
                    this.WhenAnyValue(x => x.ViewModel.DistributedBlocksBucketScope).Subscribe(scope =>
                    {
                        isUpdating = true;
                        if (scope is BucketScope.PerLicenseGroup)
                        {
                            this.PerLicenseGroupRadio.IsChecked = true;
                        }
                        else if (scope is BucketScope.PerAccount)
                        {
                            this.PerAccountRadio.IsChecked = true;
                        }
                        else if (scope is BucketScope.Disabled)
                        {
                            this.DisabledRadio.IsChecked = true;
                        }
                        isUpdating = false;
                    }).DisposeWith(d);
                    this.WhenAnyValue(x => x.PerLicenseGroupRadio.IsChecked, x => x.PerAccountRadio.IsChecked, x => x.DisabledRadio.IsChecked).Subscribe(checks =>
                    {
                        if (isUpdating)
                        {
                            return;
                        }
                        if (checks.Item1 is true)
                        {
                            this.ViewModel.DistributedBlocksBucketScope = BucketScope.PerLicenseGroup;
                        }
                        else if (checks.Item2 is true)
                        {
                            this.ViewModel.DistributedBlocksBucketScope = BucketScope.PerAccount;
                        }
                        else if (checks.Item3 is true)
                        {
                            this.ViewModel.DistributedBlocksBucketScope = BucketScope.Disabled;
                        }
                    }).DisposeWith(d);
                    this.OneWayBind(this.ViewModel, x => x.HasUnsavedChangesFromInitialState, x => x.SaveButton.IsEnabled);
                }
            });
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.Lookup(-274426668), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.0.0")]
        internal System.Delegate  CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.Theme = ((Shell.NetworkTrackingView)(target));
                return;
            case 2:
                this.RootGrid = ((System.Windows.Controls.Grid)(target));
                return;
            case 3:
                this.PerLicenseGroupRadio = ((System.Windows.Controls.RadioButton)(target));
                return;
            case 4:
                this.PerAccountRadio = ((System.Windows.Controls.RadioButton)(target));
                return;
            case 5:
                this.DisabledRadio = ((System.Windows.Controls.RadioButton)(target));
                return;
            case 6:
                this.SaveButton = ((System.Windows.Controls.Button)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
