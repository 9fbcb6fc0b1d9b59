namespace NetFwTypeLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Firewall profiles as flags, as CurrentProfileTypes reports them.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_PROFILE_TYPE2_")]
    public enum FirewallProfileType
    {
        Domain = 1,
        Private = 2,
        Public = 4,
        All = 0x7fffffff
    }

    /// <summary>
    /// IP protocol numbers as the firewall rule's Protocol takes them.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_IP_PROTOCOL_")]
    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17,
        NET_FW_IP_PROTOCOL_ANY = 256
    }

    /// <summary>
    /// A third-party product registered with the firewall; member order follows the COM vtable.
    /// </summary>
    [ComImport, Guid("71881699-18F4-458B-B892-3FFCE5E07F75"), TypeIdentifier]
    public interface INetFwProduct
    {
        object RuleCategories { [DispId(1)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(1)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        string DisplayName { [DispId(2)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(2)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string PathToSignedProductExe { [DispId(3)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
