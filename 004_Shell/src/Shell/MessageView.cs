/*
 * WPF user control whose constructor only loads its XAML-declared content.
 */
namespace Shell
{
    public sealed partial class MessageView : System.Windows.Controls.UserControl
    {

        public MessageView()
        {

            this.InitializeComponent();

        }
    }
}
