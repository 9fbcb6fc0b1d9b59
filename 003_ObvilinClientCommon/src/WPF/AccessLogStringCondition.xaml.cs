using System.Windows.Controls;

namespace Obvilin.ClientCommon.WPF {
    /// <summary>
    /// A text field of the access log condition: contains, or does not contain, the given text.
    /// The values are kept apart from the controls, so a search thread can read them.
    /// </summary>
    public partial class AccessLogStringCondition : UserControl {
        private volatile string _matchText = string.Empty;
        private volatile bool _invert;

        public AccessLogStringCondition() {
            InitializeComponent();
        }

        public string MatchText {
            get { return _matchText; }
        }

        public bool Invert {
            get { return _invert; }
        }

        public void SetFieldLabel(string label) {
            labelField.Content = label;
        }

        public void Reset() {
            txtBoxMatch.Text = string.Empty;
            comboMatch.SelectedIndex = 0;
        }

        private void TxtBoxMatch_OnTextChanged(object sender, TextChangedEventArgs e) {
            _matchText = txtBoxMatch.Text;
        }

        private void ComboMatch_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            _invert = comboMatch.SelectedIndex == 1;
        }
    }
}
