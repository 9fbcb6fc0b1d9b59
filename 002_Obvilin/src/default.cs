/*
 * Holds small helpers used around the blocking client. ByteBuffer is an index-addressed byte store
 * that passes every byte through EncodeByte on write and DecodeByte on read. Three generic
 * two-value records compare and hash by both values. BlockingProviderStore keeps a set of provider
 * names on disk and clears blocks for listed providers. GlobalBlacklistUpdater queues a job that
 * rewrites the local global-blacklist table and then publishes a change event. RegistryValueSetter
 * writes a fixed DWORD value under current-user keys.
 */
using System.Linq;

internal sealed partial class ByteBuffer : IBitReader, System.IDisposable {
    /// <summary>
    /// Holds bytes in encoded form. Callers see only decoded values through TryReadByte.
    /// </summary>
    private System.Collections.Generic.List<byte> items = new System.Collections.Generic.List<byte>();
    public ByteBuffer() {
    }
    [System.Runtime.CompilerServices.SpecialName]
    public int GetCount() => items.Count;
    public void Reset() => items.Clear();
    /// <summary>
    /// Returns a new, empty buffer and copies none of the stored bytes.
    /// </summary>
    public IBitReader Clone() => new ByteBuffer();
    public void Dispose() {
        Reset();
        // Nulling the list after clearing means any later call on this instance throws
        // NullReferenceException.
        items = null;
    }
    /// <summary>
    /// Reads the stored byte at index and decodes it with its position. An index at or past
    /// GetCount makes the List indexer throw ArgumentOutOfRangeException.
    /// </summary>
    public void TryReadByte(int index, out byte value) {
        value = DecodeByte(items[index], index);
    }
    /// <summary>
    /// Writes are position-dependent, so the index goes to EncodeByte together with the value.
    /// Writing past the end grows the list one slot at a time, so there are never gaps.
    /// </summary>
    public void SetByte(int index, ref byte value) {
        int count = items.Count;
        // Example: with 2 stored bytes and index 4, the loop appends encoded zeros at 2 and 3,
        // then appends the value at 4 when count reaches 4.
        while (true) {
            // The index is already stored, so overwrite it in place.
            if (count > index) {
                items[index] = EncodeByte(value, index);
                return;
            }
            // The index is exactly the next free slot, so append the value.
            if (count == index) {
                items.Add(EncodeByte(value, count));
                return;
            }
            // The index is further out, so fill the current slot with an encoded zero and move on.
            items.Add(EncodeByte(0, count));
            count++;
        }
    }
}
/// <summary>
/// Immutable pair whose equality and hash cover both values, so instances can serve as dictionary
/// keys or be compared by content.
/// </summary>
internal sealed class TypeInstancePair<T0, T1> {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 first;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 instanceValue;
    [System.Diagnostics.DebuggerHiddenAttribute]
    public TypeInstancePair(T0 first, T1 instance) {
        this.first = first;
        instanceValue = instance;
    }
    public T0 First {
        get => first;
    }
    public T1 instance {
        get => instanceValue;
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(StringResolver.GetString(2036265985));
        builder.Append(first);
        builder.Append(StringResolver.GetString(2036266004));
        builder.Append(instanceValue);
        builder.Append(StringResolver.GetString(2036266016));
        return builder.ToString();
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override bool Equals(object obj) {
        TypeInstancePair<T0, T1> other = obj as TypeInstancePair<T0, T1>;
        // Equality holds only for another instance of the same closed generic type whose two
        // values both match under their default comparers. A null or a different type gives false.
        return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(instanceValue, other.instanceValue);
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override int GetHashCode() {
        // Folds each value's hash into the seed by multiplying and adding. The arithmetic wraps on
        // overflow in the default unchecked context.
        int hash = 351551849;
        hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first);
        hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(instanceValue);
        return hash;
    }
}
/// <summary>
/// Same immutable, value-compared pair shape as the type above, with its own seed and ToString
/// text.
/// </summary>
internal sealed class KeyValueRecord<T0, T1> {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 key;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 value;
    [System.Diagnostics.DebuggerHiddenAttribute]
    public KeyValueRecord(T0 key, T1 value) {
        this.key = key;
        this.value = value;
    }
    public T0 Key {
        get => key;
    }
    public T1 Value {
        get => value;
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(StringResolver.GetString(2036265397));
        builder.Append(key);
        builder.Append(StringResolver.GetString(2036265400));
        builder.Append(value);
        builder.Append(StringResolver.GetString(2036266016));
        return builder.ToString();
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override bool Equals(object obj) {
        KeyValueRecord<T0, T1> other = obj as KeyValueRecord<T0, T1>;
        return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(key, other.key) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(value, other.value);
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override int GetHashCode() {
        int hash = 1822637649;
        hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(key);
        hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(value);
        return hash;
    }
}
/// <summary>
/// Carries a blocking client to event handlers.
/// </summary>
public sealed class PayloadEventArgs : System.EventArgs {
    private readonly IBlockingClient client;
    public PayloadEventArgs(IBlockingClient client) {
        this.client = client;
    }
    public IBlockingClient GetPayload() {
        return client;
    }
}
public static class BlockingProviderStore {
    /// <summary>
    /// This must stay above providerNames, because static initializers run in text order and
    /// LoadProviderNames reads this path.
    /// </summary>
    private static readonly string storePath = EnvironmentInfo.ResolveAssemblyPath(StringResolver.GetString(2036312054));
    private static readonly System.Collections.Generic.HashSet<string> providerNames = LoadProviderNames();
    /// <summary>
    /// Reads one provider name per line. A missing file or any exception while reading gives an
    /// empty set, so a bad file never stops the type from initializing.
    /// </summary>
    private static System.Collections.Generic.HashSet<string> LoadProviderNames() {
        try {
            if (System.IO.File.Exists(storePath)) {
                string[] lines = System.IO.File.ReadAllLines(storePath, System.Text.Encoding.UTF8);
                return new System.Collections.Generic.HashSet<string>(lines);
            }
        } catch {
        }
        return new System.Collections.Generic.HashSet<string>();
    }
    /// <summary>
    /// Adds the name and rewrites the whole file from the in-memory set. Duplicate names are
    /// absorbed by the set, so the file keeps one line per name.
    /// </summary>
    public static void SaveBlockingProvider(Obvilin.ProviderInterface.IBlockingProvider provider) {
        providerNames.Add(provider.ProviderName);
        System.IO.File.WriteAllLines(storePath, providerNames, System.Text.Encoding.UTF8);
    }
    /// <summary>
    /// Extension method. Only a provider that reports itself available and whose name was saved
    /// before gets its blocks replaced with an empty entry array and a no-op log, which clears
    /// them. Any other provider is left untouched.
    /// </summary>
    public static void ReplaceBlocksIfListed(this Obvilin.ProviderInterface.IBlockingProvider provider) {
        if (provider.CanRunInEnvironment == Obvilin.ProviderInterface.ProviderAvailabilityResult.IsAvailable) {
            if (providerNames.Contains(provider.ProviderName)) {
                provider.ReplaceBlocksWithNewBlocks(new Obvilin.ProviderInterface.IBlockingEntry[0], null, new BlockingProviderStore.NullProviderLog());
            }
        }
    }
    /// <summary>
    /// Log sink that discards every message, so provider calls made here produce no output.
    /// </summary>
    internal sealed class NullProviderLog : Obvilin.ProviderInterface.IProviderLog {
        public NullProviderLog() {
        }
        public void Log(string message, bool flag = false) {
        }
    }
}
/// <summary>
/// Runs blacklist updates through a serialized task queue, so two updates never apply concurrently
/// and they apply in the order they were requested.
/// </summary>
internal sealed class GlobalBlacklistUpdater {
    private Obvilin.Client.Universe host;
    private Obvilin.ClientCommon.Core.SerializedTaskQueue taskQueue;
    public GlobalBlacklistUpdater(Obvilin.Client.Universe host) {
        this.host = host;
        taskQueue = new Obvilin.ClientCommon.Core.SerializedTaskQueue();
    }
    /// <summary>
    /// Returns once the job is queued, and the database work runs later. The worker captures both
    /// the array and this updater, because the queued delegate needs the host's repository factory
    /// and event publisher.
    /// </summary>
    public void UpdateGlobalBlacklist(Obvilin.Common.BackendTypes.GlobalBlacklistInfoTransfer_v1[] entries) {
        GlobalBlacklistUpdater.UpdateWorker worker = new GlobalBlacklistUpdater.UpdateWorker();
        worker.entries = entries;
        worker.owner = this;
        taskQueue.RunBrief(StringResolver.GetString(2036237393), new System.Action(worker.RunUpdate), default(System.Threading.CancellationToken));
    }
    private sealed class UpdateWorker {
        public GlobalBlacklistUpdater owner;
        public Obvilin.Common.BackendTypes.GlobalBlacklistInfoTransfer_v1[] entries;
        public UpdateWorker() {
        }
        /// <summary>
        /// Builds a repository from the host's factory and hands it the converted entries. The
        /// repository both writes them and removes old ones. Only after that does it publish the
        /// recommendations-changed event, so listeners see the new data.
        /// </summary>
        public void RunUpdate() {
            Obvilin.Client.Repository.RepositoryFactory factory = owner.host.RepositoryFactory;
            Obvilin.Client.Repository.GlobalBlacklistRepository repository = new Obvilin.Client.Repository.GlobalBlacklistRepository(factory);
            // Maps each transfer record to a database row. Every row is enabled, gets the same
            // fixed region code, keeps the transfer's location text as its region description, and
            // gets a fresh Guid as its ID.
            repository.UpdateWithGlobalBlacklistEntriesAndCleanOutOldEntries(entries.Select(delegate(Obvilin.Common.BackendTypes.GlobalBlacklistInfoTransfer_v1 entry) {
                Obvilin.Client.LocalDatabase.GlobalBlacklistIPAddress address = new Obvilin.Client.LocalDatabase.GlobalBlacklistIPAddress();
                address.BlockCount = entry.BlockCount;
                address.ComputerCount = entry.ComputerCount;
                address.CustomerCount = entry.CustomerCount;
                address.Enabled = true;
                address.GeographicRegionCode = StringResolver.GetString(2036245967);
                address.GeographicRegionDescription = entry.GeographicLocation;
                address.IPAddress = entry.IPAddress;
                address.ResolvedHostname = entry.Hostname;
                address.Score = entry.Score;
                address.Timestamp = entry.Timestamp;
                address.GlobalBlacklistIPAddressID = System.Guid.NewGuid();
                return address;
            })
.ToArray());
            Obvilin.Client.BlacklistRecommendationsChangedServiceEvent changedEvent = new Obvilin.Client.BlacklistRecommendationsChangedServiceEvent(StringResolver.GetString(2036237346));
            owner.host.ServiceEventsPublisher.SendEvent(changedEvent, false);
        }
    }
}
/// <summary>
/// Another immutable two-value record with content-based Equals and GetHashCode and a formatted
/// ToString.
/// </summary>
internal sealed class TypeConstructorPair<T0, T1> {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 adTypeValue;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 constructor;
    [System.Diagnostics.DebuggerHiddenAttribute]
    public TypeConstructorPair(T0 adType, T1 constructor) {
        adTypeValue = adType;
        this.constructor = constructor;
    }
    public T0 adType {
        get => adTypeValue;
    }
    public T1 Constructor {
        get => constructor;
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(StringResolver.GetString(2036267601));
        builder.Append(adTypeValue);
        builder.Append(StringResolver.GetString(2036267585));
        builder.Append(constructor);
        builder.Append(StringResolver.GetString(2036266016));
        return builder.ToString();
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override bool Equals(object obj) {
        TypeConstructorPair<T0, T1> other = obj as TypeConstructorPair<T0, T1>;
        return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(adTypeValue, other.adTypeValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(constructor, other.constructor);
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override int GetHashCode() {
        int hash = 1725022481;
        hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(adTypeValue);
        hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(constructor);
        return hash;
    }
}
/// <summary>
/// Same pattern again: two read-only values, content equality over both, and a combined hash from
/// its own seed.
/// </summary>
internal sealed class ContinuousInstructionPair<T0, T1> {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 continuousValue;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 instructionValue;
    [System.Diagnostics.DebuggerHiddenAttribute]
    public ContinuousInstructionPair(T0 continuous, T1 instruction) {
        continuousValue = continuous;
        instructionValue = instruction;
    }
    public T0 continuous {
        get => continuousValue;
    }
    public T1 instruction {
        get => instructionValue;
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(StringResolver.GetString(2036268034));
        builder.Append(continuousValue);
        builder.Append(StringResolver.GetString(2036268056));
        builder.Append(instructionValue);
        builder.Append(StringResolver.GetString(2036266016));
        return builder.ToString();
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override bool Equals(object obj) {
        ContinuousInstructionPair<T0, T1> other = obj as ContinuousInstructionPair<T0, T1>;
        return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(continuousValue, other.continuousValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(instructionValue, other.instructionValue);
    }
    [System.Diagnostics.DebuggerHiddenAttribute]
    public override int GetHashCode() {
        int hash = 608701664;
        hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(continuousValue);
        hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(instructionValue);
        return hash;
    }
}
internal sealed class RegistryValueSetter {
    public RegistryValueSetter() {
    }
    /// <summary>
    /// Builds four key/value-name pairs, two first parts times two second parts, then sets each
    /// named value to 2 under the current user's hive.
    /// </summary>
    public static void ApplyRegistryValues() {
        System.Collections.Generic.List<System.Tuple<string, string>> settings;
        Microsoft.Win32.RegistryKey root;
        System.Collections.Generic.List<System.Tuple<string, string>> list = new System.Collections.Generic.List<System.Tuple<string, string>>();
        list.Add(System.Tuple.Create<string, string>(StringResolver.GetString(2036256158), StringResolver.GetString(2036256160)));
        list.Add(System.Tuple.Create<string, string>(StringResolver.GetString(2036256158), StringResolver.GetString(2036256180)));
        list.Add(System.Tuple.Create<string, string>(StringResolver.GetString(2036256185), StringResolver.GetString(2036256160)));
        list.Add(System.Tuple.Create<string, string>(StringResolver.GetString(2036256185), StringResolver.GetString(2036256180)));
        settings = list;
        root = Microsoft.Win32.Registry.CurrentUser;
        // Makes sure the base subkey exists before the loop opens the deeper keys built from it.
        RegistryKeyExtensions.GetOrCreateSubKey(root, StringResolver.GetString(2036256207), StringResolver.GetString(2036256281), false);
        foreach (System.Tuple<string, string> setting in settings) {
            SetDwordValue(root, StringResolver.GetString(2036256207), StringResolver.GetString(2036256281), setting, 2);
        }
    }
    /// <summary>
    /// Opens or creates the subkey named by the formatted base and sub paths plus the pair's first
    /// string. It writes the DWORD only when the value is missing or differs, so repeated runs
    /// leave a correct value alone.
    /// </summary>
    private static void SetDwordValue(Microsoft.Win32.RegistryKey root, string basePath, string subPath, System.Tuple<string, string> setting, int value) {
        Microsoft.Win32.RegistryKey key = RegistryKeyExtensions.GetOrCreateSubKey(root, string.Format(StringResolver.GetString(2036256298), basePath, subPath), setting.Item1, true);
        object current = key.GetValue(setting.Item2);
        // Convert.ToInt32 lets an existing value whose stored type differs still be compared
        // numerically with the target.
        if (current == null || System.Convert.ToInt32(current) != value) {
            key.SetValue(setting.Item2, value, Microsoft.Win32.RegistryValueKind.DWord);
        }
    }
}
