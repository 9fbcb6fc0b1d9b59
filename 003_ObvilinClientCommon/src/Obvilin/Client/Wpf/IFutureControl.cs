namespace Obvilin.Client.Wpf
{
    using System.Windows;

    /// <summary>
    /// A cell control made on demand, with the text to copy and a value to sort by.
    /// </summary>
    public interface IFutureControl
    {
        string CopyText { get; }
        string Tooltip { get; }
        FrameworkElement GenerateControl();
        int SortableValue { get; }
    }
}
