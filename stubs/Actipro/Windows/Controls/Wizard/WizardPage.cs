// Stand-in for Actipro's WizardPage (not the maker's code), written from the callers in this repo.
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Wizard
{
    /// <summary>One page of a <see cref="Wizard"/>; its content is shown while it is the selected page.</summary>
    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(string), typeof(WizardPage), new PropertyMetadata(null, OnCaptionChanged));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description), typeof(string), typeof(WizardPage), new PropertyMetadata(null));

        public static readonly DependencyProperty NextButtonEnabledProperty = DependencyProperty.Register(
            nameof(NextButtonEnabled), typeof(bool), typeof(WizardPage), new PropertyMetadata(true, OnNextButtonEnabledChanged));

        public static readonly RoutedEvent SelectingEvent = EventManager.RegisterRoutedEvent(
            nameof(Selecting), RoutingStrategy.Direct, typeof(EventHandler<WizardSelectedPageChangeEventArgs>), typeof(WizardPage));

        public static readonly RoutedEvent UnselectedEvent = EventManager.RegisterRoutedEvent(
            nameof(Unselected), RoutingStrategy.Direct, typeof(EventHandler<WizardSelectedPageChangeEventArgs>), typeof(WizardPage));

        /// <summary>Raised when the page becomes the selected page, before it is shown.</summary>
        public event EventHandler<WizardSelectedPageChangeEventArgs> Selecting
        {
            add => AddHandler(SelectingEvent, value);
            remove => RemoveHandler(SelectingEvent, value);
        }

        /// <summary>Raised after another page has replaced this one.</summary>
        public event EventHandler<WizardSelectedPageChangeEventArgs> Unselected
        {
            add => AddHandler(UnselectedEvent, value);
            remove => RemoveHandler(UnselectedEvent, value);
        }

        /// <summary>The page's heading, also added to the window title.</summary>
        public string? Caption
        {
            get => (string?)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public string? Description
        {
            get => (string?)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        /// <summary>Whether the wizard's Next button is enabled on this page. True by default.</summary>
        public bool NextButtonEnabled
        {
            get => (bool)GetValue(NextButtonEnabledProperty);
            set => SetValue(NextButtonEnabledProperty, value);
        }

        private Wizard? Owner => ItemsControl.ItemsControlFromItemContainer(this) as Wizard ?? Parent as Wizard;

        private static void OnNextButtonEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardPage)d).Owner?.UpdateButtons();
        }

        private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var page = (WizardPage)d;
            if (page.Owner is Wizard wizard && ReferenceEquals(wizard.SelectedPage, page))
                wizard.UpdateWindowTitle();
        }
    }
}
