/*
 * Declares an empty abstract row base that derives from DependencyObject.
 */
using System.Windows;

namespace Obvilin.Client.Wpf.UserControls
{
	public abstract class SQLLoginFailRow : DependencyObject
	{
		protected SQLLoginFailRow()
		{
		}
	}
}
