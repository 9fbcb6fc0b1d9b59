using System.Windows.Controls;

namespace Obvilin.ClientCommon.WPF {
    /// <summary>
    /// The outcome condition of the access log: any, successful only or failed only. The value is
    /// kept apart from the control, so a search thread can read it.
    /// </summary>
    public partial class AccessLogSuccessCondition : UserControl {
        private readonly object _lock = new object();
        private bool? _requireSuccess;

        public AccessLogSuccessCondition() {
            InitializeComponent();
        }

        /// <summary>
        /// Null for both outcomes.
        /// </summary>
        public bool? RequireSuccess {
            get { lock (_lock) { return _requireSuccess; } }
        }

        public void Reset() {
            comboSuccess.SelectedIndex = 0;
        }

        private void ComboSuccess_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            var index = comboSuccess.SelectedIndex;
            lock (_lock) {
                _requireSuccess = index == 1 ? true : index == 2 ? (bool?)false : null;
            }
        }
    }
}
