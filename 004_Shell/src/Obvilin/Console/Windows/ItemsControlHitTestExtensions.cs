using ActiproSoftware.Windows.Controls.Grids;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obvilin.Console.Windows;

/// <summary>
/// Hit-testing utilities for item controls.
/// </summary>
public static class ItemsControlHitTestExtensions
{
    /// <summary>
    /// Finds the actual <see cref="TreeListViewItem"/> contained by a
    /// <see cref="TreeListView"/>, from a point relative to the TreeListView.
    /// </summary>
    /// <param name="control">The TreeListView.</param>
    /// <param name="point">The point relative to the TreeListView.</param>
    /// <returns>The control, or null if there isn't one.</returns>
    public static object? GetItemAtPoint(this TreeListView control, Point point)
    {
        return FindItemContainer<TreeListViewItem>(control, point);
    }

    /// <summary>
    /// Finds the actual <see cref="TreeListViewItem"/> contained by a
    /// <see cref="TreeListView"/>, from mouse button information relative to the
    /// control.
    /// </summary>
    /// <param name="control">The TreeListView.</param>
    /// <param name="args">
    /// The mouse event information relative to the TreeListView.
    /// </param>
    /// <returns>The control, or null if there isn't one.</returns>
    public static object? GetItemAtMouseEvent(this TreeListView control, MouseButtonEventArgs args)
    {
        // GetPosition(control) gives coordinates relative to the control, which is what the hit
        // test expects.
        return FindItemContainer<TreeListViewItem>(control, args.GetPosition(control));
    }

    /// <summary>
    /// Finds the actual <see cref="TreeListBoxItem"/> contained by a
    /// <see cref="TreeListBox"/>, from a point relative to the TreeListBox.
    /// </summary>
    /// <param name="control">The TreeListBox.</param>
    /// <param name="point">The point relative to the TreeListBox.</param>
    /// <returns>The control, or null if there isn't one.</returns>
    public static object? GetItemAtPoint(this TreeListBox control, Point point)
    {
        return FindItemContainer<TreeListBoxItem>(control, point);
    }

    /// <summary>
    /// Finds the actual <see cref="TreeListBoxItem"/> contained by a
    /// <see cref="TreeListBox"/>, from mouse button information relative to the
    /// TreeListBox.
    /// </summary>
    /// <param name="control">The TreeListBox.</param>
    /// <param name="args">
    /// The mouse event information relative to the TreeListBox.
    /// </param>
    /// <returns>The control, or null if there isn't one.</returns>
    public static object? GetItemAtMouseEvent(this TreeListBox control, MouseButtonEventArgs args)
    {
        return FindItemContainer<TreeListBoxItem>(control, args.GetPosition(control));
    }

    /// <summary>
    /// Finds the actual <see cref="ListBoxItem"/> contained by a
    /// <see cref="ListBox"/>, from a point relative to the ListBox.
    /// </summary>
    /// <param name="control">The ListBox.</param>
    /// <param name="point">The point relative to the ListBox.</param>
    /// <returns>The control, or null if there isn't one.</returns>
    public static object? GetItemAtPoint(this ListBox control, Point point)
    {
        return FindItemContainer<ListBoxItem>(control, point);
    }

    /// <summary>
    /// Finds the actual <see cref="ListBoxItem"/> contained by a
    /// <see cref="ListBox"/>, from mouse button information relative to the
    /// ListBox.
    /// </summary>
    /// <param name="control">The ListBox.</param>
    /// <param name="args">
    /// The mouse event information relative to the ListBox.
    /// </param>
    /// <returns>The control, or null if there isn't one.</returns>
    public static object? GetItemAtMouseEvent(this ListBox control, MouseButtonEventArgs args)
    {
        return FindItemContainer<ListBoxItem>(control, args.GetPosition(control));
    }

    /// <summary>
    /// Returns the nearest ancestor of type ItemContainer above whatever visual lies under the
    /// point. In nested lists, the innermost container wins. Returns null if nothing is hit or no
    /// such ancestor exists.
    /// </summary>
    public static ItemContainer? FindItemContainer<ItemContainer>(
        this ItemsControl control, Point point)
        where ItemContainer : DependencyObject
    {
        // The point must be relative to control. HitTest yields null when no visual lies at that
        // point.
        DependencyObject? visual = VisualTreeHelper.HitTest(control, point)?.VisualHit;
        if (visual == null)
            return null;
        // The loop stops at the tree root even if it is not a container, so the final "as" cast
        // turns that case into null.
        while (VisualTreeHelper.GetParent(visual) != null &&
               visual is not ItemContainer)
            visual = VisualTreeHelper.GetParent(visual);
        return visual as ItemContainer;
    }
}
