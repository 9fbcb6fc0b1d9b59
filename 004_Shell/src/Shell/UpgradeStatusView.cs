/*
 * Draws an upgrade status bar from an ActualUpgradeStatusViewModel. When the property changes,
 * UpdateStatus picks one of three states and sets ProgressRectangle's fill and which of BusyText,
 * ProgressText and VerdictText is visible. A final verdict shows its message in colours taken from
 * resources named after the outcome. Busy or hidden progress shows stripes, and visible progress
 * fills the bar by its ratio. The details button sends the node ID over the ReactiveUI message
 * bus.
 */
using Obvilin.Console.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Shell
{
    public sealed partial class UpgradeStatusView : global::System.Windows.Controls.UserControl {
        /// <summary>
        /// The callback redraws the bar when a different view model is assigned; changes inside the
        /// same view model object do not pass through it.
        /// </summary>
        public static readonly global::System.Windows.DependencyProperty ActualUpgradeStatusViewModelProperty = global::System.Windows.DependencyProperty.Register(
                nameof(ActualUpgradeStatusViewModel),
                typeof(global::Obvilin.Console.Windows.Controls.ActualUpgradeStatusViewModel),
                typeof(UpgradeStatusView),
                new global::System.Windows.UIPropertyMetadata(propertyChangedCallback: OnActualUpgradeStatusViewModelChanged));

        /// <summary>
        /// Absolute mapping from (0,0) to (5,5) with Repeat makes the gradient repeat every 5 units
        /// along the diagonal. The doubled stop at 0.5 gives a hard edge between a faint 0x20-alpha
        /// band and a stronger 0x50-alpha band.
        /// </summary>
        private static global::System.Windows.Media.LinearGradientBrush StripedBrush = new global::System.Windows.Media.LinearGradientBrush(new global::System.Windows.Media.GradientStopCollection(new global::System.Windows.Media.GradientStop[]
    {
            new global::System.Windows.Media.GradientStop((global::System.Windows.Media.Color)global::System.Windows.Media.Color.FromArgb((byte)0x20, (byte)40, (byte)98, (byte)143), 0),
            new global::System.Windows.Media.GradientStop((global::System.Windows.Media.Color)global::System.Windows.Media.Color.FromArgb((byte)0x20, (byte)40, (byte)98, (byte)143), 0.5),
            new global::System.Windows.Media.GradientStop((global::System.Windows.Media.Color)global::System.Windows.Media.Color.FromArgb((byte)0x50, (byte)40, (byte)98, (byte)143), 0.5),
            new global::System.Windows.Media.GradientStop((global::System.Windows.Media.Color)global::System.Windows.Media.Color.FromArgb((byte)0x50, (byte)40, (byte)98, (byte)143), 1)}))
    {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(5, 5),
            MappingMode = BrushMappingMode.Absolute,
            SpreadMethod = GradientSpreadMethod.Repeat,
        };

        /// <summary>
        /// Same RGB as the stripes but with alpha 0x54; used solid for a verdict and a full bar,
        /// and as the filled part of a partial bar.
        /// </summary>
        private static readonly Color ProgressColor = Color.FromArgb((byte)0x54, (byte)40, (byte)98, (byte)143);

        private static readonly SolidColorBrush ProgressBrush = new SolidColorBrush(ProgressColor);

        public UpgradeStatusView()
        {
            InitializeComponent();
        }

        private static void OnActualUpgradeStatusViewModelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UpgradeStatusView view)
            {
                view.UpdateStatus();
            }
        }

        private void UpdateStatus()
        {
            if (ActualUpgradeStatusViewModel is ActualUpgradeStatusViewModel viewModel)
            {
                StatusBorder.Visibility = Visibility.Visible;
                ActualUpgradeStatusViewModel.Outcome objectMode;

                // A non-null FinalVerdict takes precedence over any progress state.
                if (viewModel.FinalVerdict is ActualUpgradeStatusViewModel.Verdict finalVerdict)
                {
                    VerdictText.Text = finalVerdict.Message;
                    ProgressRectangle.Fill = ProgressBrush;
                    objectMode = viewModel.OutcomeMode;

                    // The key is the outcome's name in lower case plus a suffix, so a member named
                    // Passed gives "passed_Fg" here and "passed_Fill" below; SetResourceReference
                    // looks keys up dynamically.
                    string outcomeResourceKey
                        = objectMode.ToString().ToLowerInvariant() + "_Fg";

                    VerdictText.SetResourceReference(
                        TextBlock.ForegroundProperty,
                        outcomeResourceKey);
                    objectMode = viewModel.OutcomeMode;

                    string outcomeBackgorundResourceKey
                        = objectMode.ToString().ToLowerInvariant() + "_Fill";

                    // This resource reference replaces the ProgressBrush fill set above.
                    ProgressRectangle.SetResourceReference(
                        Shape.FillProperty,
                        outcomeBackgorundResourceKey);
                    BusyText.Visibility
                        = Visibility.Collapsed;
                    ProgressText.Visibility
                        = Visibility.Collapsed;
                    VerdictText.Visibility
                        = Visibility.Visible;
                    return;
                }

                // Stripes cover both indeterminate progress and progress that the view model
                // hides.
                if (viewModel.ProgressIsIndeterminate || viewModel.ProgressVisibility != Visibility.Visible)
                {
                    ProgressRectangle.Fill = StripedBrush;
                    BusyText.Visibility = Visibility.Visible;
                    ProgressText.Visibility = Visibility.Collapsed;
                    VerdictText.Visibility = Visibility.Collapsed;
                    return;
                }

                if (viewModel.ProgressVisibility == Visibility.Visible)
                {
                    ProgressRectangle.Fill = CreateProgressBrush(viewModel.ProgressValue);
                    BusyText.Visibility = Visibility.Collapsed;
                    ProgressText.Visibility = Visibility.Visible;
                    VerdictText.Visibility = Visibility.Collapsed;
                    return;
                }
            }

            else
            {
                // The border is collapsed here, and shown again once a view model is assigned.
                StatusBorder.Visibility = Visibility.Collapsed;
            }
        }

        private static Brush CreateProgressBrush(
            double progressRatio)
        {
            // Exactly 1 reuses the shared solid brush instead of allocating a gradient.
            if (progressRatio == 1)
            {
                return ProgressBrush;
            }

            // The gradient runs from the right edge (offset 0) to the left. For 0.3 this ratio is
            // 0.7, so the right 70% stays transparent and the left 30% is filled; a ratio of 0
            // leaves the bar transparent.
            var untauntedRatio = 1 - progressRatio;

            return new LinearGradientBrush(new GradientStopCollection(new GradientStop[]
            {
            new GradientStop(Colors.Transparent, 0),
            new GradientStop(Colors.Transparent, untauntedRatio),
            new GradientStop(ProgressColor, untauntedRatio),
            new GradientStop(ProgressColor, 1)}))
            {
                StartPoint = new Point(1, 0),
                EndPoint = new Point(0, 0),
            };
        }

        public ActualUpgradeStatusViewModel ActualUpgradeStatusViewModel
        {
            get
            {
                return (ActualUpgradeStatusViewModel)GetValue(ActualUpgradeStatusViewModelProperty);
            }

            set
            {
                SetValue(ActualUpgradeStatusViewModelProperty, value);
            }
        }

        private void OnDetailsButtonClick(
            object sender,
            RoutedEventArgs e)
        {
            // Nothing is sent without a view model; otherwise a NodeSelectedMessage with its
            // NodeID goes out on the message bus.
            if (ActualUpgradeStatusViewModel is ActualUpgradeStatusViewModel actualUpgradeStatusViewModel)
            {
                ReactiveUI.MessageBus
                    .Current
                    .SendMessage(new NodeSelectedMessage(
                        actualUpgradeStatusViewModel.NodeID));
            }
        }
    }
}
