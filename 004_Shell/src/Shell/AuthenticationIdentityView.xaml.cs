/*
 * Shows an authentication challenge as one of several panel layouts. The AuthenticationIdentity
 * dependency property holds the challenge. Its change callback and the constructor both call
 * UpdateView, which reads the current value and sets the visibility and text of the named XAML
 * elements. UpdateView checks its branches in order: both records present, only the full record, a
 * faulted state, then an empty fallback. A null challenge also gives the empty layout. No state is
 * kept outside the property and the elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// AuthenticationIdentityView.xaml 的交互逻辑
    /// </summary>
    public sealed partial class AuthenticationStatusView : UserControl
    {
        public AuthenticationStatusView()
        {
            // InitializeComponent must run first because UpdateView touches named elements that
            // exist only after the XAML loads.
            InitializeComponent();

            // The property's default is null at this point, so this first pass shows the
            // empty-state layout.
            this.UpdateView();
        }

        #region Property

        /// <summary>
        /// The null default together with the callback below means any change to the stored value,
        /// including clearing it to null, redraws the panel through UpdateView.
        /// </summary>
        internal static readonly DependencyProperty AuthenticationIdentityProperty = DependencyProperty.Register(
            "AuthenticationIdentity",
            typeof(AuthChallenge),
            typeof(AuthenticationStatusView),
            new PropertyMetadata(null, (d, e) =>
            {
                // The callback is static, so the sender is cast back to the view to reach its
                // instance method.
                if (d is AuthenticationStatusView view)
                {
                    view.UpdateView();
                }
            }));

        #endregion


        #region Action

        private void UpdateView()
        {
            var identity = this.AuthenticationIdentity;

            if (identity != null)
            {
                // This branch needs both records to be non-null. Item2 of each supplies the
                // displayed text: FullRecord feeds the primary value and ShortRecord feeds the
                // secondary value.
                if (identity.ShortRecord is { } thirdInfo
                    && identity.FullRecord is { } organInfo)
                {
                    this.EmptyStateText.Visibility = Visibility.Collapsed;
                    this.PrimaryLabel.Visibility = Visibility.Visible;
                    this.PrimaryValue.Visibility = Visibility.Visible;
                    this.PrimaryValue.Text = organInfo.Item2;
                    this.SecondaryLabel.Visibility = Visibility.Visible;
                    this.SecondaryValue.Visibility = Visibility.Visible;
                    this.SecondaryValue.Text = thirdInfo.Item2;
                    this.TertiaryLabel.Visibility = Visibility.Collapsed;
                    this.ErrorText.Text = string.Empty;
                    this.ErrorText.Visibility = Visibility.Collapsed;
                    this.ActionLabel.Visibility = Visibility.Collapsed;
                    this.ActionHint.Visibility = Visibility.Collapsed;
                }
                else if (identity.FullRecord is { } organInfo2)
                {
                    this.EmptyStateText.Visibility = Visibility.Collapsed;
                    this.PrimaryLabel.Visibility = Visibility.Visible;
                    this.PrimaryValue.Visibility = Visibility.Visible;
                    this.PrimaryValue.Text = organInfo2.Item2;
                    this.SecondaryLabel.Visibility = Visibility.Visible;
                    this.SecondaryValue.Visibility = Visibility.Collapsed;
                    this.SecondaryValue.Text = string.Empty;
                    this.TertiaryLabel.Visibility = Visibility.Visible;
                    this.ErrorText.Text = string.Empty;
                    this.ErrorText.Visibility = Visibility.Collapsed;
                    this.ActionLabel.Visibility = Visibility.Collapsed;
                    this.ActionHint.Visibility = Visibility.Collapsed;
                }
                else if (identity.GetState() == DefaultMarker.Faulted)
                {
                    this.EmptyStateText.Visibility = Visibility.Collapsed;
                    this.PrimaryLabel.Visibility = Visibility.Collapsed;
                    this.SecondaryLabel.Visibility = Visibility.Collapsed;
                    this.SecondaryValue.Visibility = Visibility.Collapsed;
                    this.TertiaryLabel.Visibility = Visibility.Collapsed;
                    this.PrimaryValue.Text = string.Empty;
                    this.SecondaryValue.Text = string.Empty;
                    this.ErrorText.Text = string.Empty;
                    this.ErrorText.Visibility = Visibility.Collapsed;
                    this.ActionLabel.Visibility = Visibility.Visible;
                    this.ActionHint.Visibility = Visibility.Visible;
                }
                else
                {
                    this.EmptyStateText.Visibility = Visibility.Visible;
                    this.PrimaryLabel.Visibility = Visibility.Collapsed;
                    this.SecondaryLabel.Visibility = Visibility.Collapsed;
                    this.SecondaryValue.Visibility = Visibility.Collapsed;
                    this.TertiaryLabel.Visibility = Visibility.Collapsed;
                    this.PrimaryValue.Text = string.Empty;
                    this.SecondaryValue.Text = string.Empty;
                    this.ErrorText.Text = string.Empty;
                    this.ErrorText.Visibility = this.ErrorText.Text == string.Empty ? Visibility.Collapsed : Visibility.Visible;
                    this.ActionLabel.Visibility = Visibility.Collapsed;
                    this.ActionHint.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.EmptyStateText.Visibility = Visibility.Visible;
                this.PrimaryLabel.Visibility = Visibility.Collapsed;
                this.SecondaryLabel.Visibility = Visibility.Collapsed;
                this.SecondaryValue.Visibility = Visibility.Collapsed;
                this.TertiaryLabel.Visibility = Visibility.Collapsed;
                this.PrimaryValue.Text = string.Empty;
                this.SecondaryValue.Text = string.Empty;
                this.ErrorText.Text = string.Empty;
                this.ErrorText.Visibility = Visibility.Collapsed;
                this.ActionLabel.Visibility = Visibility.Collapsed;
                this.ActionHint.Visibility = Visibility.Collapsed;
            }
        }

        #endregion


        #region Property

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue. Bindings and styles write the
        /// dependency property directly, so logic placed here would be skipped; it belongs in the
        /// change callback instead.
        /// </summary>
        internal AuthChallenge? AuthenticationIdentity
        {
            get
            {
                return (AuthChallenge?)this.GetValue(AuthenticationIdentityProperty);
            }

            set
            {
                this.SetValue(AuthenticationIdentityProperty, value);
            }
        }

        #endregion

    }
}
