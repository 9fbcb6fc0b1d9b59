/*
 * Declares embedded COM interop types for the Windows Firewall API, covering only the rule
 * actions, directions, policy, product list and rule members this program uses. Each interface is
 * matched to its COM type by its Guid and TypeIdentifier. Members keep the COM vtable order, and
 * placeholder gap methods hold the slots of skipped members. Callers reach rules through
 * INetFwPolicy2.Rules, then add, remove or enumerate INetFwRule objects.
 */
namespace NetFwTypeLib
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_
    {
        /// <summary>
        /// Values follow declaration order: BLOCK is 0 and ALLOW is 1. MAX, at 2, marks the end of
        /// the range rather than an action.
        /// </summary>
        NET_FW_ACTION_BLOCK,
        NET_FW_ACTION_ALLOW,
        NET_FW_ACTION_MAX
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
    public enum NET_FW_RULE_DIRECTION_
    {
        /// <summary>
        /// Starts at 1, so OUT is 2 and the MAX end marker is 3. A zero direction is not a member.
        /// </summary>
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT,
        NET_FW_RULE_DIR_MAX
    }

    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), TypeIdentifier]
    public interface INetFwPolicy2
    {
        int CurrentProfileTypes { [DispId(1)] get; }
        /// <summary>
        /// The indexer maps to the COM FirewallEnabled property and is read or set per profile
        /// type.
        /// </summary>
        [IndexerName("FirewallEnabled")]
        bool this[[In] FirewallProfileType profileType] { [DispId(2)] get; [DispId(2)] [param: In] set; }
        /// <summary>
        /// Reserves eight vtable slots so that Rules lands at its COM position. The number after
        /// the underscore is the count of slots skipped.
        /// </summary>
        [SpecialName]
        void _VtblGap1_8();
        INetFwRules Rules { [DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, TypeIdentifier, Guid("39EB36E0-2097-40BD-8AF2-63A13B525362")]
    public interface INetFwProducts : IEnumerable
    {
        int Count { [DispId(1)] get; }
        [SpecialName]
        void _VtblGap1_1();
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetFwProduct Item([In] int index);
    }

    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), TypeIdentifier]
    public interface INetFwRule
    {
        string Name { [DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string Description { [DispId(2)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(2)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [SpecialName]
        void _VtblGap1_4();
        /// <summary>
        /// Holds an IP protocol number, such as 6 for TCP or 17 for UDP.
        /// </summary>
        int Protocol { [DispId(5)] get; [DispId(5)] [param: In] set; }
        string LocalPorts { [DispId(6)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(6)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [SpecialName]
        void _VtblGap2_4();
        string RemoteAddresses { [DispId(9)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(9)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [SpecialName]
        void _VtblGap3_2();
        NET_FW_RULE_DIRECTION_ Direction { [DispId(11)] get; [DispId(11)] [param: In] set; }
        [SpecialName]
        void _VtblGap4_2();
        string InterfaceTypes { [DispId(13)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(13)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        bool Enabled { [DispId(14)] get; [DispId(14)] [param: In] set; }
        string Grouping { [DispId(15)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(15)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [SpecialName]
        void _VtblGap5_4();
        NET_FW_ACTION_ Action { [DispId(18)] get; [DispId(18)] [param: In] set; }
    }

    [ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), TypeIdentifier]
    public interface INetFwRules : IEnumerable
    {
        int Count { [DispId(1)] get; }
        [DispId(2)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwRule rule);
        [DispId(3)]
        void Remove([In, MarshalAs(UnmanagedType.BStr)] string Name);
        [SpecialName]
        void _VtblGap1_1();
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }
}
