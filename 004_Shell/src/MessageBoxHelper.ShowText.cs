using System.Windows;

internal static partial class MessageBoxHelper
{
    public static MessageBoxResult Show(string text) => Show(null, text);
}
