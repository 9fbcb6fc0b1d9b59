#nullable enable

public sealed partial class ServiceSettingsSection
{
    private sealed partial class ServiceActionHandler
    {
        /// <summary>
        /// The handler keeps the request's panel; no status reaches it through the request, so the
        /// panel keeps the badges it has.
        /// </summary>
        public ServiceActionHandler(BadgeRequest request)
        {
            m_request = request;
        }
    }
}
