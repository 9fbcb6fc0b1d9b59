/*
 * Turns arbitrary values into display strings, and keeps a per-element copy key as a WPF attached
 * property that is read and written through the static get/set pair.
 */
using System;
using System.Windows;

namespace Shell
{
    public static class CopyableText
    {
        /// <summary>
        /// 标记元素的文本是可复制的，以及指定该文本的键名。键名作为复制的元素的描述。
        /// </summary>
        public static readonly DependencyProperty TextCopyableKeyProperty =
            DependencyProperty.RegisterAttached(StringTable.Lookup(-274423019), typeof(string),
                typeof(CopyableText));

        /// <summary>
        /// Checks string first, then ValidationMessage, then falls back to ToString; a null value
        /// yields String.Empty rather than null.
        /// </summary>
        public static string ToDisplayText(object value)
        {
            if (value is string str)
            {
                return str;
            }
            // Values of type ValidationMessage use their own text method instead of ToString.
            if (value is ValidationMessage message)
            {
                return message.GetText();
            }
            if (value != null)
            {
                return value.ToString()!;
            }
            return String.Empty;
        }

        public static void SetTextCopyableKey(DependencyObject element, string value)
        {
            element.SetValue(TextCopyableKeyProperty, value);
        }

        public static string? GetTextCopyableKey(DependencyObject element)
        {
            // The attached property is registered without metadata, so an element with no key set
            // returns null here.
            return (string)element.GetValue(TextCopyableKeyProperty);
        }
    }
}
