/*
 * Shows an upgrade's outcome as an icon and a text line taken from an
 * ActualUpgradeStatusViewModel. Each time the property is set to a non-null model, both blocks
 * take the model's visibility and text. Both also get a style looked up by a key built from the
 * model's OutcomeMode.
 */
using System.Windows;
using System.Windows.Controls;
using Obvilin.Console.Windows.Controls;

namespace Shell
{
    public sealed partial class UpgradeOutcomeView : UserControl
    {
        // Using a DependencyProperty as the backing store for ActualUpgradeStatusViewModel.  This enables animation, styling, binding, etc.
		public static readonly DependencyProperty ActualUpgradeStatusProperty = DependencyProperty.Register("ActualUpgradeStatusViewModel", typeof(ActualUpgradeStatusViewModel), typeof(UpgradeOutcomeView), new UIPropertyMetadata(null, ActualUpgradeStatusViewModelChanged));
		/// <summary>
		/// A second name for the same registered property, so code using either field reads and
		/// writes one value.
		/// </summary>
		public static readonly DependencyProperty ActualUpgradeStatusViewModelProperty = ActualUpgradeStatusProperty;

        public UpgradeOutcomeView()
        {
            InitializeComponent();
        }

        private static void ActualUpgradeStatusViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UpgradeOutcomeView)?.OnActualUpgradeStatusViewModelChanged();
        }

        private void OnActualUpgradeStatusViewModelChanged()
        {
            ActualUpgradeStatusViewModel? viewModel = ActualUpgradeStatusViewModel;
            // Clearing the view model returns early and keeps the last outcome on screen.
            if (viewModel is null)
            {
                return;
            }

            // For example, an OutcomeMode whose text is Warning gives the key
            // warningSimpleOutcomeStatus.
            string resourceKeyPrefix = $"{viewModel.OutcomeMode.ToString().ToLowerInvariant()}SimpleOutcomeStatus";

            OutcomeIconBlock.Visibility = viewModel.OutcomeIconVisibility;
            OutcomeIconBlock.Text = viewModel.OutcomeIcon;
            // SetResourceReference looks up the style as a dynamic resource, so it follows later
            // changes to the resource under that key. The text block uses the same key.
            OutcomeIconBlock.SetResourceReference(StyleProperty, resourceKeyPrefix);

            OutcomeTextBlock.Visibility = viewModel.OutcomeVisibility;
            OutcomeTextBlock.Text = viewModel.OutcomeText;
            OutcomeTextBlock.SetResourceReference(StyleProperty, resourceKeyPrefix);
        }

        public ActualUpgradeStatusViewModel? ActualUpgradeStatusViewModel
        {
            get { return (ActualUpgradeStatusViewModel)GetValue(ActualUpgradeStatusProperty); }
            set { SetValue(ActualUpgradeStatusProperty, value); }
        }
    }
}
