/*
 * A WPF window shows a web page in an embedded browser control, with a caller-given title and an
 * optional fixed size. OpenWindow creates the window, calls Configure and then shows it. Configure
 * navigates only when the url parses as an absolute URI. The navigation handler stops two
 * looked-up schemes from loading inside the window and passes their URLs to ExternalLauncher.
 * WindowSize is a mutable width and height pair with value equality.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Shell
{
#pragma warning disable CA5394
	public sealed partial class BrowserWindow : Window
	{
		public BrowserWindow()
		{
			InitializeComponent();
		}

		#region Public methods

		public void Configure(string title, string url, WindowSize? size)
		{
			Title = title;

			// A relative or malformed url is skipped without error, so the title and size are
			// still applied but the browser does not navigate.
			if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
			{
				Browser.Navigate(uri);
			}

			if (size != null)
			{
				var value = size.Value;

				// Setting the maximum to the same value stops the user from enlarging past it,
				// while the minimum is left as it is; a size of (800, 600) caps the window at 800
				// by 600.
				Width = value.Width();
				MaxWidth = value.Width();

				Height = value.Height();
				MaxHeight = value.Height();
			}
		}

		#endregion

		#region Public static methods

		/// <summary>
		/// Configure runs before Show so the title, size and first navigation are already set when
		/// the window appears.
		/// </summary>
		public static BrowserWindow OpenWindow(string title, string url, WindowSize? size)
		{
			var window = new BrowserWindow();

			window.Configure(title, url, size);
			window.Show();

			return window;
		}

		#endregion

		#region Private methods

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OnBrowserNavigating(object sender, NavigatingCancelEventArgs e)
		{
			// A matching navigation is cancelled before the control loads it, and its URL goes to
			// ExternalLauncher instead; any other scheme loads in the window.
			if (e.Uri.Scheme == StringTable.Lookup(-274440595) || e.Uri.Scheme == StringTable.Lookup(-274345989))
			{
				e.Cancel = true;

				ExternalLauncher.TryOpenUrl(e.Uri.ToString(), false);
			}
		}
		#endregion

		#region Structs/Enums

		/// <summary>
		/// As a struct, SetWidth and SetHeight change only the copy they are called on.
		/// </summary>
		public struct WindowSize : IEquatable<BrowserWindow.WindowSize>
		{
			public WindowSize(int width, int height)
			{
				_width = width;
				_height = height;
			}

			#region Public properties

			public int Width()
			{
				return _width;
			}

			public void SetWidth(int value)
			{
				_width = value;
			}

			public int Height()
			{
				return _height;
			}

			public void SetHeight(int value)
			{
				_height = value;
			}

			#endregion

			#region Public methods

			public override string ToString()
			{
				var builder = new System.Text.StringBuilder(StringTable.Lookup(-274440631));

				_ = builder.Append(StringTable.Lookup(-274346812));

				// PrintMembers always returns true, so a space always comes before the closing
				// brace.
				if (PrintMembers(builder))
				{
					_ = builder.Append(' ');
				}

				_ = builder.Append('}');

				return builder.ToString();
			}

			#endregion

			#region Public static methods

			public static bool operator !=(BrowserWindow.WindowSize left, BrowserWindow.WindowSize right)
			{
				return !(left == right);
			}

			public static bool operator ==(BrowserWindow.WindowSize left, BrowserWindow.WindowSize right)
			{
				return left.Equals(right);
			}

			#endregion

			#region Public methods

			public override int GetHashCode()
			{
				// Int hashes equal the values themselves, so for width 2 and height 3 the product
				// wraps in unchecked arithmetic: 2 * -1521134295 becomes 1252698706, plus 3 gives
				// 1252698709.
				return System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(_width) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(_height);
			}

			public override bool Equals(object obj)
			{
				return obj is BrowserWindow.WindowSize && Equals((BrowserWindow.WindowSize)obj);
			}

			public bool Equals(BrowserWindow.WindowSize other)
			{
				return System.Collections.Generic.EqualityComparer<int>.Default.Equals(_width, other._width) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(_height, other._height);
			}

			#endregion

			#region Public methods

			public void Deconstruct(out int width, out int height)
			{
				width = Width();

				height = Height();
			}

			#endregion

			#region Private methods

			private bool PrintMembers(System.Text.StringBuilder builder)
			{
				_ = builder.Append(StringTable.Lookup(-274440580));
				_ = builder.Append(Width().ToString());
				_ = builder.Append(StringTable.Lookup(-274383476));
				_ = builder.Append(Height().ToString());
				return true;
			}
			#endregion

			#region Fields

			private int _width;
			private int _height;
			#endregion
		}
		#endregion
	}
#pragma warning restore CA5394
}
