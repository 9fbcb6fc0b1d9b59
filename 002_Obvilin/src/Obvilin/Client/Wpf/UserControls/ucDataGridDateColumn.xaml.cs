/*
 * A WPF user control that exposes a single two-way-bindable DateTime dependency property, plus
 * static get and set helpers that read or write the same property on any DependencyObject. The
 * control also raises INotifyPropertyChanged notifications through a protected helper.
 */
namespace Obvilin.Client.Wpf.UserControls
{
    public partial class ucDataGridDateColumn : global::System.Windows.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged
    {
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Bindings on this property are two-way unless a binding says otherwise. DateTime.Now is
        /// evaluated once, when the property is registered, so every instance without a set value
        /// reports that same moment.
        /// </summary>
        public static readonly global::System.Windows.DependencyProperty DateProperty = global::System.Windows.DependencyProperty.Register(global::StringResolver.GetString(2036333001), typeof(global::System.DateTime), typeof(global::System.Windows.Controls.UserControl), new global::System.Windows.FrameworkPropertyMetadata(global::System.DateTime.Now, global::System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new global::System.Windows.PropertyChangedCallback(dateChanged)));
        public ucDataGridDateColumn()
        {
            this.InitializeComponent();
        }
        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            global::System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new global::System.ComponentModel.PropertyChangedEventArgs(name));
        }
        public global::System.DateTime ReturnDate
        {
            // The value is read from the dependency property store, so it reflects whatever a
            // binding or SetValue last wrote.
            get { return global::System.Convert.ToDateTime(GetValue(DateProperty)); }
            set { SetValue(DateProperty, value); }
        }
        /// <summary>
        /// Attached-property style accessors that take any DependencyObject, so other elements can
        /// carry this date without being this control.
        /// </summary>
        public static global::System.DateTime GetPropertyName(global::System.Windows.DependencyObject obj)
        {
            return (global::System.DateTime)obj.GetValue(DateProperty);
        }
        public static void SetPropertyName(global::System.Windows.DependencyObject obj, global::System.DateTime value)
        {
            obj.SetValue(DateProperty, value);
        }
        private static void dateChanged(global::System.Windows.DependencyObject d, global::System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
