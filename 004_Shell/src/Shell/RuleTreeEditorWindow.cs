/*
 * WPF window whose OnLoaded handler asks its ContentHost element to run a sample validation.
 */
using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// Interaction logic for cli_frm_PackageRequirementWindow.xaml
    /// </summary>
    public sealed partial class RuleTreeEditorWindow : System.Windows.Window
    {
        public RuleTreeEditorWindow()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // By this point the constructor's InitializeComponent has created ContentHost from the
            // markup.
            ContentHost.RunSampleValidation();
        }
    }
}
