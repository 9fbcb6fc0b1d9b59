// Stand-in for Actipro's TreeListBoxItemAdapter (not the maker's code), written from the callers in this repo.
// Tells a TreeListBox/TreeListView how its items form a tree. Subclasses override the methods; the base
// reads children through ChildrenBinding or ChildrenPath and keeps expansion state itself.
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class TreeListBoxItemAdapter
    {
        private readonly ConditionalWeakTable<object, StrongBox<bool>> expandedStates = new ConditionalWeakTable<object, StrongBox<bool>>();
        private BindingEvaluator? evaluator;

        /// <summary>Binding from an item to its children; used by the base <see cref="GetChildren"/> before <see cref="ChildrenPath"/>.</summary>
        public BindingBase? ChildrenBinding { get; set; }

        /// <summary>Property path (dotted) from an item to its children; used by the base <see cref="GetChildren"/>.</summary>
        public string? ChildrenPath { get; set; }

        /// <summary>Whether items whose expansion was never set start expanded. The root item always starts expanded.</summary>
        public bool IsExpandedDefault { get; set; }

        /// <summary>The base answers true when <see cref="GetChildren"/> returns a sequence.</summary>
        public virtual bool CanHaveChildren(TreeListBox ownerControl, object item)
        {
            return GetChildren(ownerControl, item) != null;
        }

        /// <summary>The base reads <see cref="ChildrenBinding"/>, else <see cref="ChildrenPath"/>, else returns null.</summary>
        public virtual IEnumerable? GetChildren(TreeListBox ownerControl, object item)
        {
            if (item == null)
                return null;
            if (ChildrenBinding != null)
                return (evaluator ??= new BindingEvaluator()).Evaluate(ChildrenBinding, item) as IEnumerable;
            if (!string.IsNullOrEmpty(ChildrenPath))
                return ReadPath(item, ChildrenPath!) as IEnumerable;
            return null;
        }

        public virtual bool GetIsExpanded(TreeListBox ownerControl, object item)
        {
            if (item != null && expandedStates.TryGetValue(item, out var state))
                return state.Value;
            return IsExpandedDefault || (item != null && ReferenceEquals(item, ownerControl?.RootItem));
        }

        public virtual void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
        {
            if (item == null)
                return;
            expandedStates.Remove(item);
            expandedStates.Add(item, new StrongBox<bool>(value));
        }

        /// <summary>The text a DataFilter matches for an item; the base returns ToString().</summary>
        public virtual string? GetSearchText(TreeListBox ownerControl, object item)
        {
            return item?.ToString();
        }

        private static object? ReadPath(object source, string path)
        {
            object? current = source;
            foreach (var part in path.Split('.'))
            {
                if (current == null)
                    return null;
                var property = TypeDescriptor.GetProperties(current).Find(part, false);
                if (property == null)
                    return null;
                current = property.GetValue(current);
            }
            return current;
        }

        /// <summary>Evaluates a binding against one item by giving it that item as DataContext.</summary>
        private sealed class BindingEvaluator : FrameworkElement
        {
            private static readonly DependencyProperty ResultProperty = DependencyProperty.Register(
                "Result", typeof(object), typeof(BindingEvaluator), new PropertyMetadata(null));

            public object? Evaluate(BindingBase binding, object item)
            {
                DataContext = item;
                BindingOperations.SetBinding(this, ResultProperty, binding);
                try
                {
                    return GetValue(ResultProperty);
                }
                finally
                {
                    BindingOperations.ClearBinding(this, ResultProperty);
                    DataContext = null;
                }
            }
        }
    }
}
