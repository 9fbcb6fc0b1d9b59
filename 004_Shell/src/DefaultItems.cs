/// <summary>
/// What the console shows by default: the libraries the About window names, and the account tabs
/// that are on.
/// </summary>
internal static class DefaultItems
{
    public static readonly string[] Values =
    {
        "ReactiveUI", "DynamicData", "System.Reactive", "MessagePack", "Dapper", "Microsoft.Data.Sqlite",
        "NodaTime", "Newtonsoft.Json", "CsvHelper", "Sodium.Core", "Splat", "Microsoft.Web.WebView2",
    };

    public static bool ShowDistributedBlock() => true;

    public static bool ShowSharedBlock() => true;

    public static bool ShowIPLists() => true;
}
