using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// The busy overlay: an indeterminate progress bar that runs once started.
    /// </summary>
    public sealed class ActivityIndicator : ProgressBar
    {
        public void Start()
        {
            IsIndeterminate = true;
        }
    }
}
