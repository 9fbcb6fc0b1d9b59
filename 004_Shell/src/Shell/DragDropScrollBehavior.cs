/*
 * Defines an attached boolean property, ScrollOnDragDrop. Setting it to true on a FrameworkElement
 * hooks OnPreviewDragOver to that element's PreviewDragOver event, and setting it to false unhooks
 * it. The Get and Set accessors reject a null target.
 */
namespace Shell;
using System;
using System.Windows;

public static partial class DragDropScrollBehavior
{
  /// <summary>
  /// The default is false, so no element gets the handler until the property is set to true.
  /// </summary>
  public static readonly DependencyProperty ScrollOnDragDropProperty = DependencyProperty.RegisterAttached(StringTable.Lookup(-274390340), typeof (bool), typeof (DragDropScrollBehavior), new PropertyMetadata((object) false, new PropertyChangedCallback(DragDropScrollBehavior.OnScrollOnDragDropChanged)));

  public static bool GetScrollOnDragDrop(DependencyObject obj)
  {
    if (obj == null)
      throw new ArgumentNullException(StringTable.Lookup(-274390315));
    return (bool) obj.GetValue(DragDropScrollBehavior.ScrollOnDragDropProperty);
  }

  public static void SetScrollOnDragDrop(DependencyObject obj, bool value)
  {
    if (obj == null)
      throw new ArgumentNullException(StringTable.Lookup(-274390334));
    obj.SetValue(DragDropScrollBehavior.ScrollOnDragDropProperty, (object) value);
  }

  private static void OnScrollOnDragDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    // Targets that are not FrameworkElements are ignored.
    FrameworkElement frameworkElement = d as FrameworkElement;
    if (frameworkElement == null)
      return;
    // Unhooking first means repeated true values leave one handler, not several; removing a
    // handler that was never added does nothing.
    DragDropScrollBehavior.Unsubscribe(frameworkElement);
    // Both false and a null value leave the element unhooked.
    if (!Equals(e.NewValue, (object) true))
      return;
    DragDropScrollBehavior.Subscribe(frameworkElement);
  }

  private static void Subscribe(FrameworkElement frameworkElement)
  {
    frameworkElement.PreviewDragOver += DragDropScrollBehavior.OnPreviewDragOver;
  }

  private static void Unsubscribe(FrameworkElement frameworkElement)
  {
    frameworkElement.PreviewDragOver -= DragDropScrollBehavior.OnPreviewDragOver;
  }
}
