/*
 * Registers one attached dependency property, owned by this static class, that holds a
 * CombinedTabInfo and defaults to null.
 */
using System.Windows;

public static class AttachedStateProperties
{
    public static global::System.Windows.DependencyProperty StateProperty = global::System.Windows.DependencyProperty.RegisterAttached(global::StringTable.Lookup(-274396568), typeof (global::Shell.DocumentTabHeaderView.CombinedTabInfo), typeof (global::AttachedStateProperties), new global::System.Windows.UIPropertyMetadata(null));
}
