// Stand-in for Actipro's data filtering types (not the maker's code), written from the callers in this repo.
using System;

namespace ActiproSoftware.Windows.Data.Filtering
{
    /// <summary>Base for filters that compare a piece of text with <see cref="Value"/>.</summary>
    public abstract class StringFilterBase : IDataFilter
    {
        private bool isEnabled = true;
        private StringFilterOperation operation;
        private string? value;
        private bool isCaseSensitive;

        public event EventHandler? FilterChanged;

        /// <summary>True by default.</summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set => Set(ref isEnabled, value);
        }

        public StringFilterOperation Operation
        {
            get => operation;
            set => Set(ref operation, value);
        }

        /// <summary>The text looked for. Null or empty matches everything.</summary>
        public string? Value
        {
            get => value;
            set => Set(ref this.value, value);
        }

        public bool IsCaseSensitive
        {
            get => isCaseSensitive;
            set => Set(ref isCaseSensitive, value);
        }

        /// <summary>Decides for one item; <paramref name="context"/> is the tree control asking.</summary>
        public abstract DataFilterResult Filter(object item, object context);

        DataFilterResult IDataFilter.Filter(object item, object? context) => Filter(item, context!);

        /// <summary>True when <paramref name="text"/> satisfies <see cref="Operation"/> for <paramref name="filterValue"/>.</summary>
        protected bool FilterByString(string? text, string? filterValue)
        {
            if (string.IsNullOrEmpty(filterValue))
                return true;
            if (text == null)
                return false;

            var comparison = IsCaseSensitive ? StringComparison.Ordinal : StringComparison.CurrentCultureIgnoreCase;
            switch (Operation)
            {
                case StringFilterOperation.Contains:
                    return text.IndexOf(filterValue, comparison) >= 0;
                default:
                    return false;
            }
        }

        /// <summary>Raises <see cref="FilterChanged"/>.</summary>
        protected virtual void OnFilterChanged()
        {
            FilterChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Set<T>(ref T field, T newValue)
        {
            if (Equals(field, newValue))
                return;
            field = newValue;
            OnFilterChanged();
        }
    }
}
