#nullable enable
public sealed partial class BlipRuleEditorSource
{
    private sealed partial class RuleCommandContext
    {
        /// <summary>
        /// Hands a busy report to the callbacks' handler.
        /// </summary>
        internal void ReportBusy(bool busy) => Callbacks.BusyChangedHandler?.Invoke(busy);
    }

    private sealed partial class BadgeUpdater
    {
        /// <summary>
        /// The request names only the panel; no service reaches the updater, so its count is never
        /// shown.
        /// </summary>
        public BadgeUpdater(BadgeRequest request)
        {
            this.request = request;
            lifetime = new Obvilin.Service.Shared.Lifetime();
        }
    }
}
