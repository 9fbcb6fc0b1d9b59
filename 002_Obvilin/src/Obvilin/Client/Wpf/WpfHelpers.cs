using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Obvilin.Client.Wpf {
	internal static class WpfHelpers {

		/// <summary>
		/// Strings for message boxes
		/// </summary>
		private static UIStringsHelper _generalUIStrings = new UIStringsHelper("gen"); // generic strings

		/// <summary>
		/// Invoke the Action on the dispatcher's thread, if required
		/// </summary>
		/// <param name="methodcall">method</param>
		/// <param name="priorityForCall">priority</param>
		public static void InvokeIfRequired(this DispatcherObject control, Action methodcall, DispatcherPriority priorityForCall = DispatcherPriority.Background) {
			// Invoke is synchronous: the caller blocks until the action has run, and the default
			// Background priority queues it behind input and rendering work.
			if ( control.Dispatcher.Thread != Thread.CurrentThread ) {
				control.Dispatcher.Invoke(priorityForCall, methodcall);

			} else {
				// On the dispatcher's own thread the action runs at once and the priority is
				// ignored.
				methodcall();
			}
		} // invokeIfRequired

		/// <summary>
		/// Crawls up the element tree and returns the element of the given type,
		/// that is closest to the given element, or null, if there is none.
		/// </summary>
		/// <typeparam name="T">Specific element type to find</typeparam>
		/// <param name="element">The element's parent you are looking for the type of</param>
		/// <returns>The parent, that is of the specified type, or null</returns>
		public static T FindVisualParent<T>(this UIElement element) where T : UIElement {
			// The search starts with the element itself, so an element that already is a T is
			// returned.
			var parent = element;
			while ( parent != null ) {
				var correctlyTyped = parent as T;
				if ( correctlyTyped != null ) {
					return correctlyTyped;
				}
				// A parent that is not a UIElement ends the search with null, even if a T sits
				// higher up.
				parent = VisualTreeHelper.GetParent(parent) as UIElement;
			}
			return null;
		} // end FindVisualParent

		/// <summary>
		/// Crawls up the logical tree and returns the element of the given type,
		/// that is closest to the given element, or null, if there is none.
		/// </summary>
		/// <typeparam name="T">Specific element type to find</typeparam>
		/// <param name="element">The element's parent you are looking for the type of</param>
		/// <returns>The parent, that is of the specified type, or null</returns>
		public static T FindLogicalParent<T>(this UIElement element) where T : UIElement {
			var parent = element;
			while ( parent != null ) {
				var correctlyTyped = parent as T;
				if ( correctlyTyped != null ) {
					return correctlyTyped;
				}
				// Logical parents may be content elements rather than UIElements; the cast then
				// yields null and stops the walk.
				parent = LogicalTreeHelper.GetParent(parent) as UIElement;
			}
			return null;
		} // end FindLogicalParent

		/// <summary>
		/// Display a MessageBox to inform that the user settings were saved
		/// </summary>
		/// <param name="msg">The message to show. null to show default message</param>
		public static void ShowSavedMsgBox(string msg = null) {
			// Only null selects the default text; an empty string is shown as given.
			string content = msg ?? _generalUIStrings.LocalizedString("_SettingsSaved");
			string caption = _generalUIStrings.LocalizedString("_SettingsTitle");
			MessageBox.Show(content, caption, MessageBoxButton.OK, MessageBoxImage.Information);
		} // end ShowSavedMsgBox

	} // end class
} // end namespace
