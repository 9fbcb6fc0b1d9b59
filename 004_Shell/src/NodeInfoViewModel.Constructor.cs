using System;
using System.Windows;
using Obvilin.Backend.Client;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;

public sealed partial class NodeInfoViewModel
{
    /// <summary>
    /// A node the directory lists in one of the console's accounts, not (yet) connected: its name
    /// and licence group, and the fallback lamps and licence until a connection replaces the row.
    /// </summary>
    internal NodeInfoViewModel(DirectoryCollectedConsoleInfoModel account, DirectoryCollectedConsoleNodeInfoModel node, DirectoryCollectedConsoleLicenseGroupInfoModel licenseGroup, IUpgradeService licenseDatabase)
    {
        this.nodeId = node.NodeID;
        this.majorDetail = node.NodeName;
        this.machineName = node.NodeName;
        this.blockDetail = defaultBlockDetail;
        this.lampStatus = CurrentValue.Unchanging(defaultLampStatus);
        this.lampStatusObservable = this.lampStatus;
        this.engineStartedLampStatus = CurrentValue.Unchanging(defaultEngineStartedLampStatus);
        this.engineStartedLampStatusObservable = this.engineStartedLampStatus;
        this.engineStartedBadgeModels = CurrentValue.Unchanging(emptyBadges);
        this.engineStartedBadgeModelsObservable = this.engineStartedBadgeModels;
        this.licenseStatusData = CurrentValue.Unchanging(defaultLicenseStatus);
        this.licenseStatusDataObservable = this.licenseStatusData;
        this.osDetail = node.RelayPlatformID.ToString();
        this.versionDetail = string.Empty;
        this.isRelayVisibility = Visibility.Collapsed;
        this.isUdpVisibility = Visibility.Collapsed;
        this.connInfo = string.Empty;
        this.currentAccountAndLicenseGroup = new LicenseInfo(account.AccountID, licenseGroup.LicenseGroupID);
        this.licenseGroupIdGroupKey = new NullableLicenseGroupID(node.LicenseGroupID);
        this.currentEndpointAccountGroup = new EndpointAccountGroup(EndpointAccountGroupType.Associated, new AccountAndLicenseGroup(account.AccountID, node.LicenseGroupID));
        this.instanceId = Guid.NewGuid();
    }
}
