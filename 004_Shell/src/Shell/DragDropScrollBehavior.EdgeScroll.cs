namespace Shell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

public static partial class DragDropScrollBehavior
{
  /// <summary>
  /// Height of the band at the top and bottom edge in which a drag scrolls, and the step per
  /// drag-over event.
  /// </summary>
  private const double EdgeBand = 20.0;

  private static void OnPreviewDragOver(object sender, DragEventArgs e)
  {
    FrameworkElement element = (FrameworkElement) sender;
    ScrollViewer scrollViewer = DragDropScrollBehavior.FindScrollViewer(element);
    if (scrollViewer == null)
      return;
    double y = e.GetPosition(element).Y;
    if (y < EdgeBand)
      scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - EdgeBand);
    else if (y > element.ActualHeight - EdgeBand)
      scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + EdgeBand);
  }

  private static ScrollViewer FindScrollViewer(DependencyObject element)
  {
    if (element is ScrollViewer scrollViewer)
      return scrollViewer;
    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
    {
      ScrollViewer found = DragDropScrollBehavior.FindScrollViewer(VisualTreeHelper.GetChild(element, i));
      if (found != null)
        return found;
    }
    return null;
  }
}
