using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Reflection;
using System.Windows.Media;

namespace Obvilin.Client.Wpf {
	/// <summary>
	/// Extends the <see cref="Window"/> class by handy methods
	/// </summary>
	public static class WindowSetIconExtensions {

		private static ImageSource _icon = null;

		/// <summary>
		/// Sets the icon of the specified window to the Obvilin icon
		/// </summary>
		/// <param name="window">The window to set the icon for</param>
		public static void SetObvilinIcon(this Window window) {
			window.Icon = GetIcon();
		} // end SetObvilinIcon

		/// <summary>
		/// Returns the appropriate icon for the current OS
		/// </summary>
		/// <returns>Icon matching current OS</returns>
		private static ImageSource GetIcon() {
			// Loaded on first call, then the same ImageSource is shared by every window.
			if ( _icon == null ) {
				// icon
				string name = Environment.OSVersion.Version >= new Version(6, 0) ? "Icons/Obvilin_v6.ico" : "Icons/Obvilin_v5.ico";

				// load
				var bi = new System.Windows.Media.Imaging.BitmapImage();
				// Setting UriSource between BeginInit and EndInit makes the image load once, at
				// EndInit.
				bi.BeginInit();
				// The pack URI names the entry assembly, so the icon files must be resources of
				// the executable project, not of this library.
				bi.UriSource = new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().FullName + ";component/" + name);
				bi.EndInit();
				_icon = bi;
			}
			return _icon;
		} // end GetIcon

	} // end class

} // end namespace
