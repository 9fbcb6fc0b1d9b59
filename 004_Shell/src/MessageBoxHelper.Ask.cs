using System.Windows;

internal static partial class MessageBoxHelper
{
    /// <summary>
    /// Asks with Yes, No and Cancel: the system box's Yes stands for the confirming caption, Cancel
    /// for the cancelling one, No for going ahead without the confirming choice. Closing the box
    /// cancels.
    /// </summary>
    public static MessageBoxResult Ask(string instruction, string caption, string text, string confirmCaption, string cancelCaption)
        => MessageBox.Show(instruction + "\n\n" + text, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
}
