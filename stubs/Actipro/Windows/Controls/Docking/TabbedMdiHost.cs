// Stand-in for Actipro's TabbedMdiHost (not the maker's code), written from the callers in this repo.
// A TabControl whose items are the open DocumentWindows, each in an AdvancedTabItem.
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class TabbedMdiHost : TabControl
    {
        public static readonly DependencyProperty TabItemContainerStyleProperty = DependencyProperty.Register(
            nameof(TabItemContainerStyle), typeof(Style), typeof(TabbedMdiHost), new PropertyMetadata(null, OnTabItemContainerStyleChanged));

        /// <summary>Style for the AdvancedTabItem of each document.</summary>
        public Style? TabItemContainerStyle
        {
            get => (Style?)GetValue(TabItemContainerStyleProperty);
            set => SetValue(TabItemContainerStyleProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new AdvancedTabItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is AdvancedTabItem;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is AdvancedTabItem tab && item is DocumentWindow window)
            {
                // The tab's bindings (its Header in particular) read the document window.
                tab.DataContext = window;
                tab.Window = window;
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            if (element is AdvancedTabItem tab)
                tab.Window = null;
            base.ClearContainerForItemOverride(element, item);
        }

        private static void OnTabItemContainerStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TabbedMdiHost)d).ItemContainerStyle = (Style?)e.NewValue;
        }
    }
}
