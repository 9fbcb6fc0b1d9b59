/*
 * A condition row that shows a type's readable name, which SetTypeFriendlyName puts into its
 * label.
 */
using System.Windows.Controls;

namespace Obvilin.ClientCommon.WPF {
    public partial class AccessLogTypeCondition : UserControl {
        public AccessLogTypeCondition() {
            InitializeComponent();
        }

        public void SetTypeFriendlyName(string s) {
            labelType.Content = s;
        }
    }
}
