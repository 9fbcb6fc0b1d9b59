/*
 * A WPF Image that picks its Source from three image properties according to two flags, IsSelected
 * and IsInactive. Changing any of the five dependency properties runs one shared callback that
 * calls UpdateImage, which chooses an image and sizes the control to it. When the control sits in
 * a visual tree under a DataGridRow, OnVisualParentChanged binds IsSelected to that row and
 * IsInactive to the enclosing DataGrid's keyboard focus, so the image follows row selection
 * without outside code. A lazily computed, process-wide flag can turn off the inactive variant.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using Obvilin.ClientCommon.Wpf;

namespace Obvilin.Client.Wpf
{
  public class SelectionAwareImage : Image
  {
    public SelectionAwareImage()
      : base()
    {
      // Stretch.None keeps the image at its own size, and UpdateImage then sets Width and Height
      // to match the chosen source.
      Stretch = Stretch.None;
      HorizontalAlignment = HorizontalAlignment.Center;
      VerticalAlignment = VerticalAlignment.Center;
      SnapsToDevicePixels = true;
    }
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
      bs.ow(-1381084217), typeof(bool), typeof(SelectionAwareImage), new UIPropertyMetadata(false, CommonPropertyChangedCallbackGuts));

    public static readonly DependencyProperty IsInactiveProperty = DependencyProperty.Register(
      bs.ow(-1381084202), typeof(bool), typeof(SelectionAwareImage), new UIPropertyMetadata(false, CommonPropertyChangedCallbackGuts));

    public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register(
      bs.ow(-1381084379), typeof(ImageSource), typeof(SelectionAwareImage), new UIPropertyMetadata(null, CommonPropertyChangedCallbackGuts));

    public static readonly DependencyProperty SelectedImageProperty = DependencyProperty.Register(
      bs.ow(-1381084357), typeof(ImageSource), typeof(SelectionAwareImage), new UIPropertyMetadata(null, CommonPropertyChangedCallbackGuts));

    public static readonly DependencyProperty SelectedInactiveImageProperty = DependencyProperty.Register(
      bs.ow(-1381084401), typeof(ImageSource), typeof(SelectionAwareImage), new UIPropertyMetadata(null, CommonPropertyChangedCallbackGuts));

    /// <summary>
    /// All five properties share this callback, and the type check skips any other
    /// DependencyObject.
    /// </summary>
    private static void CommonPropertyChangedCallbackGuts(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
      SelectionAwareImage image = dependencyObject as SelectionAwareImage;
      if (image != null)
      {
        image.UpdateImage();
      }
    }

    public bool IsSelected
    {
      get { return (bool)GetValue(IsSelectedProperty); }
      set { SetValue(IsSelectedProperty, value); }
    }

    public bool IsInactive
    {
      get { return (bool)GetValue(IsInactiveProperty); }
      set { SetValue(IsInactiveProperty, value); }
    }

    public ImageSource NormalImage
    {
      get { return (ImageSource)GetValue(NormalImageProperty); }
      set { SetValue(NormalImageProperty, value); }
    }

    public ImageSource SelectedImage
    {
      get { return (ImageSource)GetValue(SelectedImageProperty); }
      set { SetValue(SelectedImageProperty, value); }
    }

    public ImageSource SelectedInactiveImage
    {
      get { return (ImageSource)GetValue(SelectedInactiveImageProperty); }
      set { SetValue(SelectedInactiveImageProperty, value); }
    }

    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      base.OnVisualParentChanged(oldParent);

      var ancestor = VisualTreeHelper.GetParent(this);
      // The match compares exact types, so a class derived from DataGridRow is passed over and the
      // walk goes on to the root, which leaves no binding.
      while (ancestor != null && ancestor.GetType() != typeof(DataGridRow))
      {
        ancestor = VisualTreeHelper.GetParent(ancestor);
      }
      var dataGridRow = ancestor as DataGridRow;
      if (dataGridRow != null)
      {

        // Binding to the row instance by the property's name keeps IsSelected in step with that
        // row.
        SetBinding(IsSelectedProperty, new Binding(DataGridRow.IsSelectedProperty.Name) { Source = dataGridRow });

        var ancestor2 = VisualTreeHelper.GetParent(dataGridRow);
        while (ancestor2 != null && ancestor2.GetType() != typeof(DataGrid))
        {
          ancestor2 = VisualTreeHelper.GetParent(ancestor2);
        }
        var dataGrid = ancestor2 as DataGrid;
        if (dataGrid != null)
        {
          // IsInactive comes from whether keyboard focus is inside the grid, passed through
          // InvertBoolConverter.
          SetBinding(IsInactiveProperty, new Binding(UIElement.IsKeyboardFocusWithinProperty.Name) { Source = dataGrid, Converter = new InvertBoolConverter() });
        }
      }
    }

    /// <summary>
    /// Lazy runs DetectClassic once, on first use in UpdateImage, and every instance reuses the
    /// result.
    /// </summary>
    private static Lazy<bool> _classicDetected = new Lazy<bool>(DetectClassic);

    private static bool DetectClassic()
    {
      Type themeAero2Type;
      bool throwOnFail = false;
      // Passing false makes Type.GetType return null instead of throwing when the type cannot be
      // resolved, so the result is true only when the type loads.
      themeAero2Type = Type.GetType(bs.ow(-1381084309), throwOnFail);
      return (themeAero2Type != null);
    }

    private void UpdateImage()
    {
      ImageSource updatedImage = null;
      if (IsSelected)
      {
        // Example: a selected row with IsInactive true, SelectedInactiveImage set and the flag
        // false shows SelectedInactiveImage. If the flag is true, or there is no inactive image,
        // SelectedImage is used whatever IsInactive is.
        if (SelectedInactiveImage != null && !_classicDetected.Value)
        {
          if (IsInactive)
          {
            updatedImage = SelectedInactiveImage;
          }
          else
          {
            updatedImage = SelectedImage;
          }
        }
        else
        {
          updatedImage = SelectedImage;
        }
      }
      else
      {
        updatedImage = NormalImage;
      }

      // When the chosen image is null, the method returns early, so the previous Source and size
      // stay on screen.
      if (updatedImage == null)
      {
        return;
      }

      Width = updatedImage.Width;
      Height = updatedImage.Height;
      Source = updatedImage;

    }
  }
}
