/*
 * Frames one condition row: SetRowContent shows a control in the presenter and stores the callback
 * that the remove button later runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obvilin.ClientCommon.WPF {
    public partial class AccessLogConditionFrame : UserControl {
        private Action _removeAction;

        public AccessLogConditionFrame() {
            InitializeComponent();
        }

        public void SetRowContent(UserControl control, Action removeAction) {
            _removeAction = removeAction;
            contentPresenter.Content = control;
        }

        private void ButtonRemove_OnClick(object sender, RoutedEventArgs e) {
            // SetRowContent must have run first, since it is what sets this callback.
            _removeAction();
        }
    }
}
