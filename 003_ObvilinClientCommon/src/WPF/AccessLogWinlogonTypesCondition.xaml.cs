using System.Linq;
using System.Windows.Controls;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;

namespace Obvilin.ClientCommon.WPF {
    /// <summary>
    /// The logon type condition of the access log: keeps logon observations of the ticked types;
    /// observations of other detectors pass.
    /// </summary>
    public partial class AccessLogWinlogonTypesCondition : UserControl, IConditionEditingUserControl<WinlogonDetectorObservation> {
        private WinlogonTypeViewModel[] _types;

        public AccessLogWinlogonTypesCondition() {
            InitializeComponent();
            ResetControl();
        }

        public IQueryable<TQueryObservation> ApplyConditions<TQueryObservation>(IQueryable<TQueryObservation> input) where TQueryObservation : BaseObservation {
            if (typeof(TQueryObservation) != typeof(WinlogonDetectorObservation)) {
                return input;
            }
            var selected = _types.Where(t => t.IsSelected).Select(t => (long?)t.ID).ToArray();
            return input.Where(o => selected.Contains(((WinlogonDetectorObservation)(BaseObservation)o).LogonType));
        }

        /// <summary>
        /// Every type ticked.
        /// </summary>
        public void ResetControl() {
            _types = WinlogonTypeViewModel.GetTypesFromIntegers(null);
            itemsLogonTypes.ItemsSource = _types;
        }

        public UserControl Control {
            get { return this; }
        }
    }
}
