// Stand-in for Actipro's VisualTreeHelperExtended (not the maker's code), written from the callers in this repo.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Media
{
    public static class VisualTreeHelperExtended
    {
        /// <summary>
        /// Returns the descendant of <paramref name="obj"/> that is an instance of <paramref name="type"/>
        /// and comes at position <paramref name="index"/> (0 = first) in breadth-first order, or null.
        /// </summary>
        public static DependencyObject? GetDescendant(DependencyObject obj, Type type, int index)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            if (type == null) throw new ArgumentNullException(nameof(type));

            var queue = new Queue<DependencyObject>();
            Enqueue(queue, obj);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (type.IsInstanceOfType(current) && index-- == 0)
                    return current;
                Enqueue(queue, current);
            }
            return null;
        }

        private static void Enqueue(Queue<DependencyObject> queue, DependencyObject parent)
        {
            if (parent is not Visual && parent is not System.Windows.Media.Media3D.Visual3D)
                return;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
                queue.Enqueue(VisualTreeHelper.GetChild(parent, i));
        }
    }
}
