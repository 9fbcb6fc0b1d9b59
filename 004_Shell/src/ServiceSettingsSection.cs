/*
 * Describes a settings panel whose label, group and description come from the string table.
 * CreateControl builds the settings view, and its view model sends changes to the service. Each
 * save sends the blocking-provider settings. Before that, it sends the shared-block settings, but
 * only when the client root advertises a matching additional capability at version 1 or above.
 * Convert wraps a badge request in a handler that shows a red badge for one status value and
 * clears badges otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

#nullable enable
public sealed partial class ServiceSettingsSection : IPanelDescriptor
{
    // Fields
    private readonly IReadOnlyList<(string, long)>? m_requiredCapabilities;

    private readonly IReadOnlyList<(string, long)>? m_optionalCapabilities;

    private readonly ICurrentValue<string> m_names;

    private readonly IReadOnlyList<ServiceConfigurationPhase>? m_children;

    public string Label => StringTable.Lookup(-274342717);

    public ICurrentValue<string> GetNames()
    {
        return m_names;
    }

    public string? Group => StringTable.Lookup(-274424368);

    public string GetDescription()
    {
        return StringTable.Lookup(-274424375);
    }

    public IReadOnlyList<ServiceConfigurationPhase>? Children => m_children;

    public BadgeElement? Convert(BadgeRequest request)
    {
        return new ServiceActionHandler(request);
    }

    public IReadOnlyList<(string, long)>? RequiredCapabilities => m_requiredCapabilities;

    public IReadOnlyList<(string, long)>? OptionalCapabilities => m_optionalCapabilities;

    public Control CreateControl(ClientServices services, BadgeElement? element)
    {
        // The message endpoint is read once, when the control is created, and every later save
        // reuses it.
        IServiceConfigurationConnection endpoint = services.GetMessages().Value;
        ServiceSettingsViewModel viewModel = new ServiceSettingsViewModel(services.GetSelection(), settings =>
        {
            // GetValueOrDefault turns a missing version into 0, so a capability without a version
            // does not qualify.
            if (services.GetClientRoot().Value.Configuration.Requirements.AdditionalCapabilities.ObservableCache.Items.Any(capability => capability.Capability == StringTable.Lookup(-274344613) && capability.Version.GetValueOrDefault() >= 1L))
            {
                endpoint.SendMessage(new BlipUpdateSharedBlockSettingsMessageToService(settings.GetSharedBlockDuration(), settings.GetSharedBlockThreshold(), settings.GetSharedBlockScope(), settings.ShareBlocks));
            }
            // Sent after the optional shared-block update, so it always follows that message on
            // the same endpoint.
            endpoint.SendMessage(new BlipChangeSetBlockingProviderSettingsMessageToService(settings.GetProviderSettings()));
        }, element);
        return new Shell.ServiceSettingsView { ViewModel = viewModel };
    }

    private sealed partial class ServiceActionHandler : BadgeElement
    {
        private readonly BadgeRequest m_request;

        private void UpdateBadges(string? status)
        {
            if (status == StringTable.Lookup(-274431234))
            {
                m_request.GetPanel().SetBadges(new Badge[] { new Badge(BadgeStyle.RedVibrant, StringTable.Lookup(-274424556), StringTable.Lookup(-274424570), null, null, BadgeStyle2.Badge) });
                return;
            }
            // Any other status, including null, clears the panel's badges by setting an empty
            // collection.
            m_request.GetPanel().SetBadges(BadgeCollection.Empty().GetItems());
        }

        public override void Execute()
        {
        }

        public override void Dispose()
        {
        }
    }
}
