/*
 * Finds all descendants of type T under a WPF element, breadth-first, by walking either the visual
 * tree or the logical tree, lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal sealed partial class ControlBindingRegistry<TOwner, TKey, TNote>
    where TOwner : Control, IControlBinding<TKey, TNote>
    where TKey : struct, Enum
    where TNote : struct, Enum
{
    internal static IEnumerable<T> VisualDescendants<T>(FrameworkElement root) where T : DependencyObject
    {
        // The root is queued but never tested itself, so only its descendants can be yielded.
        var pending = new Queue<DependencyObject>(new FrameworkElement[] { root });
        while (pending.Count > 0)
        {
            var node = pending.Dequeue();
            var childCount = VisualTreeHelper.GetChildrenCount(node);
            for (var childIndex = 0; childIndex < childCount; childIndex++)
            {
                var child = VisualTreeHelper.GetChild(node, childIndex);
                if (child is T match)
                {
                    yield return match;
                }
                // Every child is queued whether or not it matched, so matches nested inside other
                // matches are found too.
                pending.Enqueue(child);
            }
        }
    }

    internal static IEnumerable<T> LogicalDescendants<T>(DependencyObject root) where T : DependencyObject
    {
        var pending = new Queue<DependencyObject>(new[] { root });
        while (pending.Any())
        {
            // Logical children can include plain content such as strings; OfType drops them, so
            // they are neither yielded nor walked.
            foreach (var node in LogicalTreeHelper.GetChildren(pending.Dequeue()).OfType<DependencyObject>())
            {
                if (node is T match)
                {
                    yield return match;
                }
                pending.Enqueue(node);
            }
        }
    }
}
