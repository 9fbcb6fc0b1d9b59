/*
 * Holds three string values for display, each stored as a WPF dependency property so data binding,
 * styles and change notification work on them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obvilin.ClientCommon
{
    public class StatusEntry : DependencyObject
    {
        public StatusEntry()
        {
        }

        /// <summary>
        /// Registered with a null default, so unset values read as null; the name string must match
        /// the wrapper property.
        /// </summary>
        public static readonly DependencyProperty EntryTypeProperty =
            DependencyProperty.Register("EntryType", typeof(string), typeof(StatusEntry), new UIPropertyMetadata(null));

        public static readonly DependencyProperty IPAddressProperty =
            DependencyProperty.Register("IPAddress", typeof(string), typeof(StatusEntry), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ExpirationDateProperty =
            DependencyProperty.Register("ExpirationDate", typeof(string), typeof(StatusEntry), new UIPropertyMetadata(null));

        public string EntryType
        {
            // Wrappers only forward to GetValue and SetValue; WPF binding updates bypass them, so
            // extra logic here would be skipped.
            get { return (string)GetValue(EntryTypeProperty); }
            set { SetValue(EntryTypeProperty, value); }
        }

        public string IPAddress
        {
            get { return (string)GetValue(IPAddressProperty); }
            set { SetValue(IPAddressProperty, value); }
        }

        public string ExpirationDate
        {
            get { return (string)GetValue(ExpirationDateProperty); }
            set { SetValue(ExpirationDateProperty, value); }
        }
    }
}
