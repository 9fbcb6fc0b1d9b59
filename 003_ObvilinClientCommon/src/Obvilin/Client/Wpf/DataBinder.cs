/*
 * Evaluates a binding path against an object outside any UI by binding a private attached property
 * on a throwaway DependencyObject and reading the value back.
 */
using System.Windows;
using System.Windows.Data;

namespace Obvilin.Client.Wpf
{
    public static class DataBinder
    {
        static readonly DependencyProperty DummyProperty = DependencyProperty.RegisterAttached(bs.ow(-1381084178), typeof(object), typeof(DependencyObject), new UIPropertyMetadata(null));

        public static object Eval(object container, string expression)
        {
            Binding binding = new Binding(expression);
            binding.Source = container;
            DependencyObject dummy = new DependencyObject();
            BindingOperations.SetBinding(dummy, DummyProperty, binding);
            return dummy.GetValue(DummyProperty);
        }

        public static object Eval(object item, Binding b)
        {
            // Only the path of b is reused, so its converter, string format and other settings do
            // not affect the result.
            Binding newB = new Binding(b.Path.Path);
            newB.Source = item;
            DependencyObject dummy = new DependencyObject();
            BindingOperations.SetBinding(dummy, DummyProperty, newB);
            return dummy.GetValue(DummyProperty);
        }
    }


}
