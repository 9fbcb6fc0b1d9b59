/*
 * Shows key/value rows in a tree list whose root is a single KeyValueRoot; data reaches that root
 * either from a DynamicData observable cache or from a plain dictionary, and both are forwarded
 * unchanged. On load the tree gets its adapter and root, and the root's rows arrange it; tapping a
 * column header sorts those same rows by that column. The key and value column headers follow the
 * KeyName and ValueName dependency properties, falling back to their registered default strings
 * when set to null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;

namespace Shell
{
    public sealed partial class KeyValueDetailsView : UserControl
    {
        /// <summary>
        /// Created with the control, so SetCache or SetItems can run before OnLoaded attaches this
        /// root to the tree.
        /// </summary>
        private readonly KeyValueRoot _root = new KeyValueRoot();

        /// <summary>
        /// WPF can raise Loaded more than once, and each time the adapter and root are reassigned
        /// and the rows are rearranged.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            TreeListBox.ItemAdapter = new TreeChildrenAdapter2();
            TreeListBox.RootItem    = _root;


            _root.GetRows().ArrangeTreeList(TreeListBox);
        }

        public static readonly DependencyProperty EmptyContentProperty =
            DependencyProperty.Register(StringTable.Lookup(-274408827), typeof(string), typeof(KeyValueDetailsView), new UIPropertyMetadata(null));

        public string EmptyContent
        {
            get { return (string)GetValue(EmptyContentProperty); }
            set { SetValue(EmptyContentProperty, value); }
        }

        public static readonly DependencyProperty KeyNameProperty =
            DependencyProperty.Register(StringTable.Lookup(-274408774), typeof(string), typeof(KeyValueDetailsView), new UIPropertyMetadata(StringTable.Lookup(-274349364), KeyNamePropertyChanged));

        /// <summary>
        /// WPF does not call this for the registered default, so the key header changes here only
        /// when KeyName is set explicitly.
        /// </summary>
        private static void KeyNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as KeyValueDetailsView)?.UpdateKeyColumnHeader();
        }

        public static readonly DependencyProperty ValueNameProperty =
            DependencyProperty.Register(StringTable.Lookup(-274408796), typeof(string), typeof(KeyValueDetailsView), new UIPropertyMetadata(StringTable.Lookup(-274348573), ValueNamePropertyChanged));

        private void UpdateKeyColumnHeader()
        {
            // Null falls back to the same looked-up string used as the property default, so
            // clearing KeyName restores the default header.
            KeyColumn.Header = KeyName ?? StringTable.Lookup(-274349364);
        }

        private static void ValueNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as KeyValueDetailsView)?.UpdateValueColumnHeader();
        }

        private void UpdateValueColumnHeader()
        {
            // Same fallback as the key header, using the value property's own default string.
            ValueColumn.Header = ValueName ?? StringTable.Lookup(-274348573);
        }


        public string KeyName
        {
            get { return (string)GetValue(KeyNameProperty); }
            set { SetValue(KeyNameProperty, value); }
        }

        public string ValueName
        {
            get { return (string)GetValue(ValueNameProperty); }
            set { SetValue(ValueNameProperty, value); }
        }


        public void SetCache(IObservableCache<KeyValueItem, string> connect)
        {
            _root.SetCache(connect);
        }

        public void SetItems(IReadOnlyDictionary<string, string> data)
        {
            _root.SetItems(data);
        }

        private void OnColumnHeaderTapped(object? sender, TreeListViewColumnEventArgs e)
        {
            // Sorts the same row collection that OnLoaded arranged, using the tapped column as the
            // key.
            TreeListSorter.Sort<KeyValueItem, KeyValueColumn>(TreeListBox, e.Column, _root.GetRows());
        }
    }
}
