using System.Collections.ObjectModel;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// A row of the data tree: a key, a value text, and the rows below it when it has any.
    /// </summary>
    internal abstract partial class BlipElementAsTreeListViewItem
    {
        public abstract bool HasKids { get; }

        public abstract ObservableCollection<BlipElementAsTreeListViewItem>? Kids { get; }

        public abstract string Key { get; }

        public abstract string? Value { get; }

        /// <summary>
        /// The text copied for this row; the value text unless a row gives a fuller one.
        /// </summary>
        public virtual string? DetailedValueForCopy => Value;

        /// <summary>
        /// The data group a row stands for; rows that are not groups have none.
        /// </summary>
        internal virtual Obvilin.Service.Shared.IHasGroupPath? TryGetGroup() => null;
    }
}
