namespace Obvilin.ClientCommon.Core
{
    using Obvilin.ClientCommon.WPF;

    /// <summary>
    /// Whether the settings window is in manual mode, in which addresses are masked on screen.
    /// </summary>
    public static class ManualMode
    {
        private static readonly MutableCurrentValue<bool> _isManualMode = new MutableCurrentValue<bool>(false);

        public static CurrentValue<bool> CurrentIsManualModelValue
        {
            get { return _isManualMode.CurrentValue; }
        }

        /// <summary>
        /// Also sets ManualModeDependencyObject.Shared, on its dispatcher, for the bindings.
        /// </summary>
        public static void SetIsManualMode(bool isManualMode)
        {
            _isManualMode.Value = isManualMode;
            var shared = ManualModeDependencyObject.Shared;
            shared.Dispatcher.Invoke(new System.Action(() => shared.IsManualMode = isManualMode));
        }
    }
}
