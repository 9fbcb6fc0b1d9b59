using System.Windows.Controls;

namespace Obvilin.ClientCommon.WPF {
    /// <summary>
    /// The address condition of the access log: the address text contains, or does not contain,
    /// the given text. The values are kept apart from the controls, so a search thread can read
    /// them.
    /// </summary>
    public partial class AccessLogIPCondition : UserControl {
        private volatile string _ipAddressText = string.Empty;
        private volatile bool _invert;

        public AccessLogIPCondition() {
            InitializeComponent();
        }

        public string IPAddressText {
            get { return _ipAddressText; }
        }

        public bool Invert {
            get { return _invert; }
        }

        public void Reset() {
            txtBoxIP.Text = string.Empty;
            comboIP.SelectedIndex = 0;
        }

        private void TxtBoxIP_OnTextChanged(object sender, TextChangedEventArgs e) {
            _ipAddressText = txtBoxIP.Text;
        }

        private void ComboIP_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            _invert = comboIP.SelectedIndex == 1;
        }
    }
}
