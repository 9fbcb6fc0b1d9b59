using System;
using System.Collections.Generic;
using System.Windows;

namespace Obvilin.Client.Wpf
{
    /// <summary>
    /// Deferred cell control: holds a factory rather than an element, so each call to
    /// GenerateControl yields a fresh instance that can be parented in its own cell.
    /// </summary>
    public class FutureControl : IFutureControl, IComparable<FutureControl>, IComparable
    {
        Func<FrameworkElement> _generateControl;
        string _tooltip;
        string _copyText;
        int _sortableValue;
        static Comparer<int> _comparer = Comparer<int>.Default;

        /// <param name="generateControl">indicates a procedure that creates a new instance of the control</param>
        /// <param name="tooltip">indicates a tooltip to display for the control</param>
        /// <param name="copyText">indicates the text that is retrieved when the control's content is copied</param>
        /// <param name="sortableValue">allows sorting of this control between other controls</param>
        public FutureControl(Func<FrameworkElement> generateControl, string tooltip, string copyText, int sortableValue=0)
        {
            if (generateControl == null)
            {
                throw new ArgumentNullException(bs.ow(-1381084166));
            }
            _generateControl = generateControl;
            _tooltip = tooltip;
            _copyText = copyText;
            _sortableValue = sortableValue;
        }

        #region IFutureControl members

        public string CopyText { get { return _copyText; } }
        public string Tooltip { get { return _tooltip; } }

        public FrameworkElement GenerateControl() { return _generateControl(); }

        /// <summary>
        /// The value returned by this property is compared to those of other instances of this class, to determine sorting order. Higher numbers appear in lower sort order.
        /// </summary>
        public int SortableValue { get { return _sortableValue; } }

        #endregion

        #region IComparable<FutureControl>

        /// <summary>
        /// Plain ascending integer comparison of SortableValue; a null other throws
        /// NullReferenceException here, unlike the object overload.
        /// </summary>
        public int CompareTo(FutureControl other) { return _comparer.Compare(SortableValue, other.SortableValue); }

        /// <summary>
        /// Null sorts before this instance (returns 1); any non-FutureControl object compares as
        /// equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is FutureControl)
            {
                return CompareTo((FutureControl)obj);
            }
            else if (obj == null)
            {
                return 1;
            }
            return 0;
        }

        #endregion
    }
}
