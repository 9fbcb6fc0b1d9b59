using System.Windows.Controls;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// The busy indicator the access investigation shows over its tree while it loads.
    /// </summary>
    public class CircularProgressBar : ProgressBar
    {
        public CircularProgressBar()
        {
            IsIndeterminate = true;
            Width = 60;
            Height = 12;
        }
    }

    /// <summary>
    /// The control the access investigation page may host inside itself (the page keeps none yet).
    /// </summary>
    internal sealed class InnerControl
    {
    }
}
