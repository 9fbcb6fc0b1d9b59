// Stand-in for Actipro's wizard CommandButton (not the maker's code), written from the callers in this repo.
// A Button showing Title. With no Command, clicking it while its CommandParameter is the Name of a page
// of the enclosing Wizard shows that page.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Wizard
{
    public class CommandButton : Button
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(CommandButton), new PropertyMetadata(null, OnTitleChanged));

        /// <summary>The button's text (it becomes the Content unless other content was given).</summary>
        public string? Title
        {
            get => (string?)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (Command != null || CommandParameter is not string pageName || string.IsNullOrEmpty(pageName))
                return;
            var wizard = FindWizard();
            var page = wizard?.Items.OfType<WizardPage>().FirstOrDefault(p => p.Name == pageName);
            if (wizard != null && page != null)
                wizard.SelectedPage = page;
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (CommandButton)d;
            if (button.Content == null || Equals(button.Content, e.OldValue))
                button.SetCurrentValue(ContentProperty, e.NewValue);
        }

        private Wizard? FindWizard()
        {
            DependencyObject? current = this;
            while (current != null && current is not Wizard)
                current = (current is Visual ? VisualTreeHelper.GetParent(current) : null) ?? LogicalTreeHelper.GetParent(current);
            return current as Wizard;
        }
    }
}
