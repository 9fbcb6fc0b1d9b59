using System.Windows;

internal static partial class MessageBoxHelper
{
    /// <summary>
    /// Confirm over an owner window (the IP list editor asks over its own window).
    /// </summary>
    public static MessageBoxResult Confirm(Window? owner, string text, string caption, string confirmCaption, string cancelCaption)
        => owner is null ? Confirm(text, caption, confirmCaption, cancelCaption) : MessageBox.Show(owner, text, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question);
}
