// Stand-in for Actipro's Wizard (not the maker's code), written from the callers in this repo.
// An ItemsControl of WizardPages that shows one page at a time under its Caption and Description,
// with Help, Back, Next and Cancel buttons (template parts, see Themes/Generic.xaml). Back returns
// to the pages shown before; Next goes to the following page in order while the page allows it;
// Cancel raises Cancel and, unless handled, closes the window.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ActiproSoftware.Windows.Controls.Wizard
{
    [TemplatePart(Name = BackButtonPartName, Type = typeof(ButtonBase))]
    [TemplatePart(Name = NextButtonPartName, Type = typeof(ButtonBase))]
    [TemplatePart(Name = CancelButtonPartName, Type = typeof(ButtonBase))]
    [TemplatePart(Name = HelpButtonPartName, Type = typeof(ButtonBase))]
    public class Wizard : ItemsControl
    {
        private const string BackButtonPartName = "PART_BackButton";
        private const string NextButtonPartName = "PART_NextButton";
        private const string CancelButtonPartName = "PART_CancelButton";
        private const string HelpButtonPartName = "PART_HelpButton";

        public static readonly DependencyProperty SelectedPageProperty = DependencyProperty.Register(
            nameof(SelectedPage), typeof(WizardPage), typeof(Wizard), new PropertyMetadata(null, OnSelectedPageChanged));

        public static readonly DependencyProperty WindowTitleBaseTextProperty = DependencyProperty.Register(
            nameof(WindowTitleBaseText), typeof(string), typeof(Wizard), new PropertyMetadata(null, OnWindowTitleBaseTextChanged));

        public static readonly RoutedEvent SelectedPageChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedPageChanged), RoutingStrategy.Direct, typeof(EventHandler<WizardSelectedPageChangeEventArgs>), typeof(Wizard));

        public static readonly RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent(
            nameof(Cancel), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Wizard));

        public static readonly RoutedEvent HelpEvent = EventManager.RegisterRoutedEvent(
            nameof(Help), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Wizard));

        private readonly Stack<WizardPage> history = new Stack<WizardPage>();
        private ButtonBase? backButton;
        private ButtonBase? nextButton;
        private ButtonBase? cancelButton;
        private ButtonBase? helpButton;
        private bool goingBack;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
            ItemsPanelProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)))));
        }

        public Wizard()
        {
            Loaded += (s, e) =>
            {
                if (SelectedPage == null)
                    SelectedPage = Pages.FirstOrDefault();
                UpdateWindowTitle();
            };
        }

        /// <summary>Raised after another page is shown.</summary>
        public event EventHandler<WizardSelectedPageChangeEventArgs> SelectedPageChanged
        {
            add => AddHandler(SelectedPageChangedEvent, value);
            remove => RemoveHandler(SelectedPageChangedEvent, value);
        }

        /// <summary>Raised by the Cancel button; unless a handler handles it, the window then closes.</summary>
        public event RoutedEventHandler Cancel
        {
            add => AddHandler(CancelEvent, value);
            remove => RemoveHandler(CancelEvent, value);
        }

        /// <summary>Raised by the Help button.</summary>
        public event RoutedEventHandler Help
        {
            add => AddHandler(HelpEvent, value);
            remove => RemoveHandler(HelpEvent, value);
        }

        /// <summary>The page shown; the first page once the wizard has loaded, if none was chosen.</summary>
        public WizardPage? SelectedPage
        {
            get => (WizardPage?)GetValue(SelectedPageProperty);
            set => SetValue(SelectedPageProperty, value);
        }

        /// <summary>The window title is this text, then " - " and the selected page's caption.</summary>
        public string? WindowTitleBaseText
        {
            get => (string?)GetValue(WindowTitleBaseTextProperty);
            set => SetValue(WindowTitleBaseTextProperty, value);
        }

        private IEnumerable<WizardPage> Pages => Items.OfType<WizardPage>();

        /// <summary>Shows the following page, if there is one.</summary>
        public void GoToNextPage()
        {
            var pages = Pages.ToList();
            int index = SelectedPage == null ? -1 : pages.IndexOf(SelectedPage);
            if (index + 1 < pages.Count)
                SelectedPage = pages[index + 1];
        }

        /// <summary>Shows <paramref name="page"/>. The stand-in ignores <paramref name="flags"/>.</summary>
        public void SetSelectedPage(WizardPage page, WizardPageSelectionFlags flags)
        {
            SelectedPage = page;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Hook(ref backButton, BackButtonPartName, OnBackClick);
            Hook(ref nextButton, NextButtonPartName, OnNextClick);
            Hook(ref cancelButton, CancelButtonPartName, OnCancelClick);
            Hook(ref helpButton, HelpButtonPartName, OnHelpClick);
            UpdateButtons();
        }

        internal void UpdateButtons()
        {
            var page = SelectedPage;
            var pages = Pages.ToList();
            if (backButton != null)
                backButton.IsEnabled = history.Count > 0;
            if (nextButton != null)
                nextButton.IsEnabled = page != null && page.NextButtonEnabled && pages.IndexOf(page) + 1 < pages.Count;
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is WizardPage;

        protected override DependencyObject GetContainerForItemOverride() => new WizardPage();

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            UpdatePageVisibility();
            UpdateButtons();
        }

        private static void OnSelectedPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wizard = (Wizard)d;
            var oldPage = (WizardPage?)e.OldValue;
            var newPage = (WizardPage?)e.NewValue;

            newPage?.RaiseEvent(new WizardSelectedPageChangeEventArgs(WizardPage.SelectingEvent, newPage, newPage));
            if (oldPage != null && !wizard.goingBack)
                wizard.history.Push(oldPage);
            wizard.UpdatePageVisibility();
            wizard.UpdateButtons();
            wizard.UpdateWindowTitle();
            oldPage?.RaiseEvent(new WizardSelectedPageChangeEventArgs(WizardPage.UnselectedEvent, oldPage, newPage));
            wizard.RaiseEvent(new WizardSelectedPageChangeEventArgs(SelectedPageChangedEvent, wizard, newPage));
        }

        private static void OnWindowTitleBaseTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Wizard)d).UpdateWindowTitle();
        }

        internal void UpdateWindowTitle()
        {
            var window = Window.GetWindow(this);
            if (window == null || WindowTitleBaseText == null)
                return;
            var caption = SelectedPage?.Caption;
            window.Title = string.IsNullOrEmpty(caption) ? WindowTitleBaseText : WindowTitleBaseText + " - " + caption;
        }

        private void UpdatePageVisibility()
        {
            foreach (var page in Pages)
                page.Visibility = ReferenceEquals(page, SelectedPage) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Hook(ref ButtonBase? field, string partName, RoutedEventHandler handler)
        {
            if (field != null)
                field.Click -= handler;
            field = GetTemplateChild(partName) as ButtonBase;
            if (field != null)
                field.Click += handler;
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            if (history.Count == 0)
                return;
            goingBack = true;
            try
            {
                SelectedPage = history.Pop();
            }
            finally
            {
                goingBack = false;
            }
        }

        private void OnNextClick(object sender, RoutedEventArgs e) => GoToNextPage();

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            var args = new RoutedEventArgs(CancelEvent, this);
            RaiseEvent(args);
            if (!args.Handled)
                Window.GetWindow(this)?.Close();
        }

        private void OnHelpClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(HelpEvent, this));
        }
    }

    /// <summary>How <see cref="Wizard.SetSelectedPage"/> moves to a page. The stand-in defines no flags of its own and ignores the value.</summary>
    [Flags]
    public enum WizardPageSelectionFlags
    {
        None = 0,
    }

    /// <summary>Data for page change events: which page is (or becomes) the selected one.</summary>
    public class WizardSelectedPageChangeEventArgs : RoutedEventArgs
    {
        public WizardSelectedPageChangeEventArgs(RoutedEvent routedEvent, object source, WizardPage? newSelectedPage)
            : base(routedEvent, source)
        {
            NewSelectedPage = newSelectedPage;
        }

        public WizardPage? NewSelectedPage { get; }
    }
}
