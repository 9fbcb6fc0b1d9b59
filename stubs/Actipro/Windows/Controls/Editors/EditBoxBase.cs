// Stand-in for Actipro's edit boxes (not the maker's code), written from the callers in this repo.
// A TextBox that edits a nullable value: the text shows Value (formatted with Format); typing and then
// pressing Enter or leaving the box parses the text into Value (clamped to Minimum/Maximum); text that
// does not parse is put back. Empty text means null. ValueChanged follows every change of Value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Editors
{
    public abstract class EditBoxBase<T> : TextBox
        where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(T?), typeof(EditBoxBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(T?), typeof(EditBoxBase<T>), new PropertyMetadata(null, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(T?), typeof(EditBoxBase<T>), new PropertyMetadata(null, OnRangeChanged));

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            nameof(Format), typeof(string), typeof(EditBoxBase<T>), new PropertyMetadata(null, OnFormatChanged));

        private bool updatingText;
        private bool edited;

        public event EventHandler? ValueChanged;

        public T? Value
        {
            get => (T?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public T? Minimum
        {
            get => (T?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public T? Maximum
        {
            get => (T?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>.NET format string for showing the value; null uses the editor's default.</summary>
        public string? Format
        {
            get => (string?)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        protected abstract string DefaultFormat { get; }

        protected abstract string FormatValue(T value, string format, CultureInfo culture);

        protected abstract bool TryParseValue(string text, string format, CultureInfo culture, out T value);

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            UpdateText();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!updatingText)
                edited = true;
            base.OnTextChanged(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && !IsReadOnly)
            {
                Commit();
                SelectAll();
            }
            else if (e.Key == Key.Escape)
            {
                UpdateText();
            }
            base.OnKeyDown(e);
        }

        private void Commit()
        {
            if (updatingText || IsReadOnly || !edited)
                return;
            edited = false;
            var text = Text?.Trim() ?? string.Empty;
            if (text.Length == 0)
                SetCurrentValue(ValueProperty, null);
            else if (TryParseValue(text, EffectiveFormat, CultureInfo.CurrentCulture, out var parsed))
                SetCurrentValue(ValueProperty, parsed);
            UpdateText();
        }

        private string EffectiveFormat => string.IsNullOrEmpty(Format) ? DefaultFormat : Format!;

        private void UpdateText()
        {
            updatingText = true;
            try
            {
                string text = string.Empty;
                if (Value is T value)
                {
                    try
                    {
                        text = FormatValue(value, EffectiveFormat, CultureInfo.CurrentCulture);
                    }
                    catch (FormatException)
                    {
                        text = FormatValue(value, DefaultFormat, CultureInfo.CurrentCulture);
                    }
                }
                SetCurrentValue(TextProperty, text);
                edited = false;
            }
            finally
            {
                updatingText = false;
            }
        }

        private static object? CoerceValue(DependencyObject d, object? baseValue)
        {
            var box = (EditBoxBase<T>)d;
            if (baseValue is not T value)
                return baseValue;
            if (box.Minimum is T min && value.CompareTo(min) < 0)
                return min;
            if (box.Maximum is T max && value.CompareTo(max) > 0)
                return max;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (EditBoxBase<T>)d;
            box.UpdateText();
            box.ValueChanged?.Invoke(box, EventArgs.Empty);
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditBoxBase<T>)d).UpdateText();
        }
    }
}
