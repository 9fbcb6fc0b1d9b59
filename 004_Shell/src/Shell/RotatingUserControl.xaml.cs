/*
 * WPF user control code-behind whose constructor only loads its XAML-defined content.
 */
namespace Shell
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    
    
    public sealed partial class RotatingUserControl : System.Windows.Controls.UserControl {
        
        public RotatingUserControl() {
            // Named XAML elements stay null until this call builds them.
            this.InitializeComponent();
        }
    }
}
