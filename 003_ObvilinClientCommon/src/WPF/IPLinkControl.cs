/*
 * Shows an IP range as a clickable dashed-underline hyperlink, or a dimmed "Not set" text when no
 * range is set. Assigning IPRange, HighlightBans or IPLinkHandler through their CLR setters, or a
 * change of visual parent, calls UpdateLabel. UpdateLabel rebuilds the hyperlink, restyles it for
 * the container it sits in, and may append a red dot whose visibility follows a status tracker
 * obtained from the handler. The control owns that tracker and disposes it when it is no longer
 * needed. Clicking the link opens a popup whose IPInfo content is loaded for the current range and
 * handler.
 */
using Obvilin.Common;
using Obvilin.ClientCommon.Wpf;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obvilin.ClientCommon.WPF {
	public class IPLinkControl : UserControl {
		/// <summary>
		/// Registered without a change callback; WPF bindings call SetValue directly, so only the
		/// CLR setter or IPRangeCoerceFromObject refreshes the label.
		/// </summary>
		public static readonly DependencyProperty IPRangeProperty = DependencyProperty.Register(
			"IPRange", typeof(IPRange), typeof(IPLinkControl), new UIPropertyMetadata(null, null));

		/// <summary>
		/// Accepts any object; its change callback turns the value into an IPRange and assigns it
		/// through the CLR setter, so binding here does rebuild the label.
		/// </summary>
		public static readonly DependencyProperty IPRangeCoerceFromObjectProperty = DependencyProperty.Register(
			"IPRangeCoerceFromObject", typeof(object), typeof(IPLinkControl), new UIPropertyMetadata(
				null, IPRangeCoerceFromObjectPropertyChangedCallback));

		/// <summary>
		/// Every hyperlink style trigger binds to this object's IsManualMode property by finding
		/// the nearest IPLinkControl ancestor; the constructor defaults it to the shared instance.
		/// </summary>
		public static readonly DependencyProperty ManualModeDependencyObjectProperty = DependencyProperty.Register(
			"ManualModeDependencyObject", typeof(ManualModeDependencyObject), typeof(IPLinkControl), new UIPropertyMetadata(null, null));

		/// <summary>
		/// Computed once, when the type is first used, and read only when choosing the
		/// selection-highlight trigger.
		/// </summary>
		private static readonly bool _isWindows10Or2016OrNewer = CalculateIsWin10Or2016();

		public static readonly DependencyProperty HighlightBansProperty = DependencyProperty.Register(
			"HighlightBans", typeof(bool), typeof(IPLinkControl), new UIPropertyMetadata(false, null));

		private static readonly BooleanToVisibilityCollapsedConverter _booleanToVisibilityCollapsedConverter = new BooleanToVisibilityCollapsedConverter();

		private static readonly BooleanToEmptyOrStringValueConverter _blockedRunTextValueConverter = new BooleanToEmptyOrStringValueConverter(
			"BLOCKED");

		/// <summary>
		/// Maps true to the given string and false to an empty string, and passes any non-bool
		/// value through unchanged; ConvertBack throws, so it only suits one-way bindings.
		/// </summary>
		private class BooleanToEmptyOrStringValueConverter : IValueConverter {
			private string _stringWhenTrue;

			public BooleanToEmptyOrStringValueConverter(string stringWhenTrue) {
				_stringWhenTrue = stringWhenTrue;
			}

			public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
				if (value is bool) {
					bool boolValue = (bool)value;
					if (!boolValue) {
						return String.Empty;
					}
					return _stringWhenTrue;
				}
				return value;
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
				throw new NotImplementedException();
			}
		}

		public static readonly DependencyProperty IPLinkHandlerProperty = DependencyProperty.Register(
			"IPLinkHandler", typeof(IIPLinkHandler), typeof(IPLinkControl), new UIPropertyMetadata(null, null));

		/// <summary>
		/// Set on the first UpdateLabel so that the fixed text and opacity of the two text blocks
		/// are set up only once.
		/// </summary>
		private bool _initedContents = false;
		/// <summary>
		/// Records which hyperlink last received a freshly built style; cleared together with
		/// _hyperlink.
		/// </summary>
		private Hyperlink _hyperlinkStylingAccurateAsOf = null;
		private Style _textBlockStyle = null;

		/// <summary>
		/// Both text blocks are reused across updates; UpdateLabel only swaps which one is the
		/// Content.
		/// </summary>
		private readonly TextBlock _textBlockValidValue = new TextBlock();
		private readonly TextBlock _textBlockEmpty = new TextBlock();

		private Hyperlink _hyperlink = null;

		/// <summary>
		/// Owned here: disposed when the range is cleared or changes, or when highlighting is
		/// turned off.
		/// </summary>
		private IPStatusTracker _ipStatusTracker = null;

		private static void IPRangeCoerceFromObjectPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
			IPLinkControl ipLinkControl = dependencyObject as IPLinkControl;
			if (ipLinkControl == null) {
				return;
			}
			object newValue = dependencyPropertyChangedEventArgs.NewValue;
			IPRange range = DataGridIPLinkColumn.ExtractRange(newValue);
			// Skips the assignment when the extracted range equals the current one under !=, which
			// avoids a needless rebuild of the label.
			if (range != ipLinkControl.IPRange) {
				ipLinkControl.IPRange = range;
			}
		}

		public IPLinkControl() {
			ManualModeDependencyObject = ManualModeDependencyObject.Shared;
		}

		public ManualModeDependencyObject ManualModeDependencyObject {
			get {
				return (ManualModeDependencyObject)GetValue(ManualModeDependencyObjectProperty);
			}
			set {
				SetValue(ManualModeDependencyObjectProperty, value);
			}
		}

		public object IPRangeCoerceFromObject {
			get {
				return GetValue(IPRangeCoerceFromObjectProperty);
			}
			set {
				SetValue(IPRangeCoerceFromObjectProperty, value);
			}
		}

		public IPRange IPRange {
			get {
				return (IPRange)GetValue(IPRangeProperty);
			}
			set {
				SetValue(IPRangeProperty, value);
				// UpdateLabel runs after SetValue so that it reads the new range.
				UpdateLabel();
			}
		}

		/// <summary>
		/// A plain field, not a dependency property; a new style only shows after the next
		/// UpdateLabel.
		/// </summary>
		public Style TextBlockStyle {
			get {
				return _textBlockStyle;
			}
			set {
				_textBlockStyle = value;
			}
		}

		/// <summary>
		/// Rebuilds on reparenting because the style chosen by UpdateHyperlinkStyles depends on
		/// which container is an ancestor.
		/// </summary>
		protected override void OnVisualParentChanged(DependencyObject oldParent) {
			base.OnVisualParentChanged(oldParent);
			UpdateLabel();
		}

		/// <summary>
		/// Starts at the element itself, so a match on the element is returned, then walks up the
		/// visual tree; it returns null at the root or at a parent that is not a UIElement.
		/// </summary>
		private static T FindVisualParent<T>(UIElement element) where T : UIElement {
			UIElement parent = element;
			while (parent != null) {
				T correctlyTyped = parent as T;
				if (correctlyTyped != null) {
					return correctlyTyped;
				}
				parent = System.Windows.Media.VisualTreeHelper.GetParent(parent) as UIElement;
			}
			return null;
		}

		private static bool CalculateIsWin10Or2016() {
			var windowsVersionGeneration = WindowsVersion.GetCurrentWindowsVersionAndGeneration();
			return windowsVersionGeneration.Item2 >= WindowsVersion.WindowsVersionGeneration.Win10;
		}

		/// <summary>
		/// Trigger order matters: when several triggers are true and set the same property, the one
		/// added later wins. The green not-manual setters come first, the white selected-row
		/// setters override them, and the manual-mode mask is added last so it overrides both.
		/// </summary>
		private void UpdateHyperlinkStyles() {
			Style hyperlinkMouseOverStyle = new Style(typeof(Hyperlink));
			// Each call yields a 1-pixel underline dashed 3 on and 2 off, plus a matching
			// foreground, both in the given brush.
			var getSetters = new Func<Brush, Setter[]>(brush => new[] {
				new Setter {
					Property = Hyperlink.TextDecorationsProperty,
					Value = new TextDecorationCollection {
						new TextDecoration(TextDecorationLocation.Underline, new Pen(brush, 1.0) { DashStyle = new DashStyle(new double[] { 3, 2 }, 0) }, 0, TextDecorationUnit.Pixel, TextDecorationUnit.Pixel)
					},
				},
				new Setter {
					Property = Hyperlink.ForegroundProperty,
					Value = brush,
				}
			});
			DataTrigger notManualModeTrigger = new DataTrigger {
				Binding = new Binding(ManualModeDependencyObjectProperty.Name + "." +
					ManualModeDependencyObject.IsManualModeProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(IPLinkControl), 1) },
				Value = false,
			};
			foreach (Setter setter in getSetters(Brushes.ForestGreen)) {
				notManualModeTrigger.Setters.Add(setter);
			}
			hyperlinkMouseOverStyle.Triggers.Add(notManualModeTrigger);
			if (!BackgroundDoesNotNeedHighlightedTextColor) {
				MultiDataTrigger customDataTrigger = null;
				// Containers are checked in a fixed order: data grid cell, then list box item,
				// then tree-list row. On Windows 10 or 2016 and newer the list and tree cases add
				// no white trigger, so customDataTrigger stays null.
				if (FindVisualParent<DataGridCell>(this) != null) {
					customDataTrigger = new MultiDataTrigger {
						Conditions = { new Condition(new Binding(DataGridCell.IsSelectedProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridCell), 1), NotifyOnSourceUpdated = true }, true),
						new Condition(new Binding(DataGrid.IsSelectionActiveProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1), NotifyOnSourceUpdated = true }, true),
						new Condition(new Binding(ManualModeDependencyObjectProperty.Name + "." +
					ManualModeDependencyObject.IsManualModeProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(IPLinkControl), 1) }, false), }
					};
				} else if (FindVisualParent<ListBoxItem>(this) != null) {
					if (!_isWindows10Or2016OrNewer) {
						customDataTrigger = new MultiDataTrigger {
							Conditions = { new Condition(new Binding(ListBoxItem.IsSelectedProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ListBoxItem), 1), NotifyOnSourceUpdated = true }, true),
						new Condition(new Binding(Selector.IsSelectionActiveProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ListBox), 1), NotifyOnSourceUpdated = true }, true),
						new Condition(new Binding(ManualModeDependencyObjectProperty.Name + "." +
					ManualModeDependencyObject.IsManualModeProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(IPLinkControl), 1) }, false), }
						};
					}
				} else if (FindVisualParent<ActiproSoftware.Windows.Controls.Grids.TreeListViewItem>(this) != null) {
					if (!_isWindows10Or2016OrNewer) {
						customDataTrigger = new MultiDataTrigger {
							Conditions = { new Condition(new Binding(ListBoxItem.IsSelectedProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ListBoxItem), 1), NotifyOnSourceUpdated = true }, true),
						new Condition(new Binding(Selector.IsSelectionActiveProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ListBox), 1), NotifyOnSourceUpdated = true }, true),
						new Condition(new Binding(ManualModeDependencyObjectProperty.Name + "." +
					ManualModeDependencyObject.IsManualModeProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(IPLinkControl), 1) }, false), }
						};
					}
				}
				if (customDataTrigger != null) {
					foreach (Setter setter in getSetters(Brushes.WhiteSmoke)) {
						customDataTrigger.Setters.Add(setter);
					}
					hyperlinkMouseOverStyle.Triggers.Add(customDataTrigger);
				}
			}
			hyperlinkMouseOverStyle.Triggers.Add(new DataTrigger {
				Binding = new Binding(ManualModeDependencyObjectProperty.Name + "." +
					ManualModeDependencyObject.IsManualModeProperty.Name) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(IPLinkControl), 1) },
				Value = true,
				Setters = { new Setter {
						Property = Hyperlink.ForegroundProperty,
						Value = ManualModeStyles.MaskBrush
					}, new Setter {
						Property = Hyperlink.BackgroundProperty,
						Value = ManualModeStyles.MaskBrush
					} }
			});
			_hyperlink.Style = null;
			_hyperlink.Style = hyperlinkMouseOverStyle;
			// Marks this hyperlink as carrying the style that was just built.
			_hyperlinkStylingAccurateAsOf = _hyperlink;
		}

		/// <summary>
		/// Both branches end by setting Content, so the control always shows one of the two text
		/// blocks. The non-null branch makes a new hyperlink on every call and styles it before
		/// placing it into the cleared inlines.
		/// </summary>
		private void UpdateLabel() {
			if (!_initedContents) {
				_initedContents = true;
				_textBlockEmpty.Opacity = 0.75;
				_textBlockEmpty.Text = "Not set";
				_textBlockValidValue.Text = String.Empty;
			}
			IPRange range = IPRange;
			if (range == null) {
				_textBlockEmpty.Style = _textBlockStyle;
				Content = _textBlockEmpty;
				// Without a range there is no link and no ban dot, so the tracker is released as
				// well.
				_hyperlink = null;
				_hyperlinkStylingAccurateAsOf = null;
				if (_ipStatusTracker != null) {
					_ipStatusTracker.Dispose();
					_ipStatusTracker = null;
				}
			} else {
				Hyperlink hyperlink = new Hyperlink(new Run(range.ToString()));
				hyperlink.Click += hl_Click;

				_hyperlink = hyperlink;
				UpdateHyperlinkStyles();

				// Clearing first keeps repeated updates from piling up old hyperlinks and dots.
				_textBlockValidValue.Inlines.Clear();
				_textBlockValidValue.Inlines.Add(hyperlink);
				_textBlockValidValue.Style = _textBlockStyle;

				if (IPLinkHandler != null && HighlightBans) {
					// A tracker is reused only while it tracks the same range; for example, a
					// change from one range to another disposes the old tracker and asks the
					// handler for a new one.
					if (_ipStatusTracker != null && _ipStatusTracker.IPRange != range) {
						_ipStatusTracker.Dispose();
						_ipStatusTracker = null;
					}
					if (_ipStatusTracker == null) {
						_ipStatusTracker = IPLinkHandler.GetIsBlockedOrBannedTracker(range);
					}

					// A 9×9 dot with a 3-pixel left gap after the link text; it is added on every
					// rebuild, and the binding decides whether it shows.
					Ellipse ellipse = new Ellipse();
					ellipse.Width = 9;
					ellipse.Height = 9;
					ellipse.Stroke = Brushes.WhiteSmoke;
					ellipse.StrokeThickness = 1;
					ellipse.Fill = Brushes.Firebrick;
					ellipse.Margin = new Thickness(3, 0, 0, 0);
					ellipse.ToolTip = range + " is blocked or banned";
					InlineUIContainer inline = new InlineUIContainer(ellipse);
					ellipse.VerticalAlignment = VerticalAlignment.Center;
					// Visibility follows the tracker's UpdateToken one-way through the shared
					// converter; the source is the tracker instance chosen above.
					ellipse.SetBinding(Ellipse.VisibilityProperty, new Binding("UpdateToken") { Mode = BindingMode.OneWay, Converter = _booleanToVisibilityCollapsedConverter, Source = _ipStatusTracker });
					_textBlockValidValue.Inlines.Add(inline);
				} else {
					// With no handler, or with highlighting off, no dot is added and any tracker
					// is released.
					if (_ipStatusTracker != null) {
						_ipStatusTracker.Dispose();
						_ipStatusTracker = null;
					}
				}

				Content = _textBlockValidValue;
			}
		}


		public bool HighlightBans {
			get {
				return (bool)(GetValue(HighlightBansProperty));
			}
			set {
				SetValue(HighlightBansProperty, value);
				UpdateLabel();
			}
		}

		public IIPLinkHandler IPLinkHandler {
			get {
				return (IIPLinkHandler)(GetValue(IPLinkHandlerProperty));
			}
			set {
				SetValue(IPLinkHandlerProperty, value);
				UpdateLabel();
			}
		}

		/// <summary>
		/// Read only while building the hyperlink style, so a change shows after the next
		/// UpdateLabel.
		/// </summary>
		public bool BackgroundDoesNotNeedHighlightedTextColor { get; set; }

		/// <summary>
		/// Each click builds a new popup below the control, shifted 4 px left and 3 px up.
		/// StaysOpen false closes it on an outside click, and IPInfo gets a callback that closes it
		/// too.
		/// </summary>
		private void hl_Click(object sender, RoutedEventArgs e) {
			Popup popup = new Popup();
			IPInfo ipInfo = new IPInfo();
			ipInfo.LoadForIPRange(IPRange, IPLinkHandler, () => {
				popup.IsOpen = false;
			});
			popup.AllowsTransparency = true;
			popup.Child = ipInfo;
			popup.PlacementTarget = this;
			popup.HorizontalOffset = -4;
			popup.VerticalOffset = -3;
			popup.Placement = PlacementMode.Bottom;
			popup.StaysOpen = false;
			popup.IsOpen = true;
		}
	}
}
