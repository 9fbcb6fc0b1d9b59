using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using MessagePack;
using MessagePack.Formatters;
using Microsoft.Extensions.Logging;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using Obvilin.Console.Common;
using Shell;

/// <summary>
/// Where the console keeps its files: the app data store in the base folder under the user's
/// local application data, the daily logs in its log folder.
/// </summary>
internal sealed class AppPaths
{
    private readonly FolderPath baseFolder;
    private readonly FolderPath cacheFolder;

    public ResourceProvider GetResourceProvider() => new ResourceProvider();

    public AppPaths(AppOptions? options)
    {
        Options = options;
        baseFolder = new FolderPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), typeof(AppPaths).Assembly.GetName().Name!));
        cacheFolder = baseFolder.Child("logs");
        cacheFolder.EnsureDirectory();
    }

    /// <summary>
    /// Null: the console runs against the production directory.
    /// </summary>
    public AppOptions? Options { get; }

    public FolderPath GetBaseFolder() => baseFolder;

    public FolderPath GetLogFolder() => baseFolder;

    public FolderPath GetCacheFolder() => cacheFolder;
}

/// <summary>
/// A start against another directory than production.
/// </summary>
internal sealed class AppOptions
{
    private readonly bool isSecure;

    public AppOptions(bool isSecure)
    {
        this.isSecure = isSecure;
    }

    /// <summary>
    /// True: the debug directory environment is used.
    /// </summary>
    public bool GetIsSecure() => isSecure;

    /// <summary>
    /// True for the production directory, the primary environment.
    /// </summary>
    public bool GetIsPrimary() => !isSecure;

    /// <summary>
    /// The directory address of the environment.
    /// </summary>
    public string GetAddress() => (isSecure ? BlipObvilinNetworkEnvironment.Debug : BlipObvilinNetworkEnvironment.Production).DirectoryServer;
}

/// <summary>
/// The main window's model: the endpoint rows once the node list runs, and the preview versions
/// prepared from preview files (each file: version, channel and download key, one a line), which
/// every connected service is asked to prepare.
/// </summary>
internal sealed class RootViewModel
{
    private readonly SerialCurrentValue<System.Collections.Immutable.ImmutableList<EndpointItemViewModel>> endpointItems = new(System.Collections.Immutable.ImmutableList<EndpointItemViewModel>.Empty);
    private readonly MutableCurrentValue<System.Collections.Immutable.ImmutableList<UpgradeOptionCache.UpgradeEntry>> upgradeEntries = new(System.Collections.Immutable.ImmutableList<UpgradeOptionCache.UpgradeEntry>.Empty);

    public ICurrentValue<System.Collections.Immutable.ImmutableList<EndpointItemViewModel>> GetEndpointItems() => endpointItems.CurrentValue;

    public ICurrentValue<System.Collections.Immutable.ImmutableList<UpgradeOptionCache.UpgradeEntry>> GetUpgradeEntries() => upgradeEntries.CurrentValue;

    internal void SetEndpointItems(ICurrentValue<System.Collections.Immutable.ImmutableList<EndpointItemViewModel>> items) => endpointItems.Succeed(items);

    public void ApplyPreparePreview(string content)
    {
        var lines = content.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length < 3)
        {
            return;
        }

        var (version, channel, downloadKey) = (lines[0], lines[1], lines[2]);
        upgradeEntries.Update(upgradeEntries.Value.Add(new UpgradeOptionCache.UpgradeEntry(downloadKey, version, channel)));
        foreach (var item in endpointItems.Value)
        {
            item.AvailableObvilinServiceOverTimeForBinding?.CurrentServiceConfigurationEndpoint.Value?.SendMessage(new BlipPrepareSpecificVersionUpgradeMessageToService(version, channel, downloadKey));
        }
    }
}

/// <summary>
/// The app's requests to its main window and the outside world.
/// </summary>
internal sealed partial class Pipeline
{
    /// <summary>
    /// The product site the About window also opens; help topics are pages under it.
    /// </summary>
    private const string HelpAddress = "https://www.product.example/";

    public void ShowHelp()
    {
        ExternalLauncher.TryOpenUrl(HelpAddress, false);
    }

    public void ShowHelpTopic(string topicID)
    {
        ExternalLauncher.TryOpenUrl(HelpAddress + Uri.EscapeDataString(topicID), false);
    }

    /// <summary>
    /// Closing the console: the main window is closed, which shuts the app down.
    /// </summary>
    public void RequestClose()
    {
        Application.Current.MainWindow?.Close();
    }
}

/// <summary>
/// Node names the console has seen.
/// </summary>
internal sealed class NodeNameCache
{
}

/// <summary>
/// The stores a running console keeps.
/// </summary>
internal sealed class StorageBundle
{
}

/// <summary>
/// The main window's place for data the app keeps for it.
/// </summary>
internal sealed class MainWindow2
{
}

/// <summary>
/// What a client action is handed.
/// </summary>
internal sealed class ActionArgs
{
    public ActionArgs(string nodeName, bool isPrimary)
    {
        NodeName = nodeName;
        IsPrimary = isPrimary;
    }

    /// <summary>
    /// The node (data folder) to connect to.
    /// </summary>
    public string NodeName { get; }

    public bool IsPrimary { get; }
}

/// <summary>
/// A request for a signed-in session: its ID and the account it is for.
/// </summary>
internal sealed class SessionKey
{
    private readonly long id;
    private readonly LoginAccount account;

    public SessionKey(long id, LoginAccount account)
    {
        this.id = id;
        this.account = account;
    }

    public long GetId() => id;

    public LoginAccount GetAccount() => account;

    /// <summary>
    /// The account to sign in to, and the account user when a user of it signs in.
    /// </summary>
    internal sealed record LoginAccount(AccountName Account, AccountName? User, string LoginEmail);

    internal sealed record AccountName(string Name, string Discriminant);
}

/// <summary>
/// Registrations the shared code needs before it runs.
/// </summary>
internal static class StartupHooks
{
    internal static void Initialize()
    {
        RSACryptoHooks.Set(new PublicKeyHooks());
    }

    /// <summary>
    /// A node's public key is its RSA key's SubjectPublicKeyInfo.
    /// </summary>
    private sealed class PublicKeyHooks : IRSACryptoHooks
    {
        public byte[] GetPublicKey(RSA rsa) => rsa.ExportSubjectPublicKeyInfo();
    }
}

/// <summary>
/// The channel between console instances.
/// </summary>
internal sealed class BusEndpoint
{
    public BusEndpoint(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

/// <summary>
/// Handlers for the messages that arrive on the app's bus, by message name.
/// </summary>
internal static class MessageRouter
{
    private static BusEndpoint? endpoint;
    private static readonly ConcurrentDictionary<string, Delegate> handlers = new();

    public static void Initialize(BusEndpoint busEndpoint)
    {
        endpoint = busEndpoint;
    }

    public static void Register<TMessage>(string name, Action<TMessage> handler)
    {
        handlers[name] = handler;
    }
}

/// <summary>
/// Asks the console to show another session's state.
/// </summary>
[MessagePackObject(false)]
public sealed class SessionMessage : MessageBase2
{
}

/// <summary>
/// Tells the console its settings changed.
/// </summary>
[MessagePackObject(false)]
public sealed class ConfigMessage : MessageBase2
{
}

/// <summary>
/// The property changes of one view-model type.
/// </summary>
internal static partial class ChangeStream<T>
{
    /// <summary>
    /// Runs the type's static set-up before the first instance exists.
    /// </summary>
    public static void Initialize()
    {
    }
}

/// <summary>
/// How IP addresses are read and written as text.
/// </summary>
internal static class IPAddressParser
{
    private static Func<string, IPAddress> parse = IPAddress.Parse;
    private static Func<IPAddress, string> format = a => a.ToString();

    public static void Register(Func<string, IPAddress> parser, Func<IPAddress, string> formatter)
    {
        parse = parser;
        format = formatter;
    }

    public static IPAddress Parse(string text) => parse(text);

    public static string FormatIPAddress(IPAddress address) => format(address);
}

internal static class IPAddressConversions
{
    public static IPAddress Parse(string text) => IPAddress.Parse(text);

    public static string Format(IPAddress address) => address.ToString();
}

/// <summary>
/// Writes IP addresses in the Blip data as their text.
/// </summary>
internal sealed class BlipDataFormatter : IMessagePackFormatter<IPAddress?>
{
    public void Serialize(ref MessagePackWriter writer, IPAddress? value, MessagePackSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNil();
            return;
        }
        writer.Write(IPAddressParser.FormatIPAddress(value));
    }

    public IPAddress? Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        if (reader.TryReadNil())
        {
            return null;
        }
        return IPAddressParser.Parse(reader.ReadString()!);
    }
}

internal static class DialogHelper
{
    public static MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage image)
        => MessageBox.Show(text, caption, buttons, image);
}

internal static partial class MessageBoxHelper
{
    public static MessageBoxResult Show(Window? owner, string text, string caption, MessageBoxButton buttons, MessageBoxImage image = MessageBoxImage.None)
        => owner is null ? MessageBox.Show(text, caption, buttons, image) : MessageBox.Show(owner, text, caption, buttons, image);

    public static MessageBoxResult Show(Window? owner, string text)
        => owner is null ? MessageBox.Show(text) : MessageBox.Show(owner, text);

    /// <summary>
    /// Asks with OK and Cancel; the system box's own buttons stand for the confirming and the
    /// cancelling caption. Closing the box cancels.
    /// </summary>
    public static MessageBoxResult Confirm(string text, string caption, string confirmCaption, string cancelCaption)
        => MessageBox.Show(text, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question);
}
