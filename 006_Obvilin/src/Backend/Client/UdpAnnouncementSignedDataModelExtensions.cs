/*
 * Gives an announcement's NodeName, or its MachineName when NodeName is null.
 */
namespace Obvilin.Backend.Client
{
    public static class UdpAnnouncementSignedDataModelExtensions
    {
        public static string NodeNameOrMachineName(this UdpAnnouncementSignedDataModel m) => m.NodeName ?? m.MachineName;
    }
}
