/*
 * Defines immutable MessagePack message types whose integer keys fix the serialized field order,
 * plus helpers that hold or convert data for them. NameSegments joins name parts once, at
 * construction. SharedMemoryChannel pairs a named memory-mapped file with a named auto-reset
 * event. StringMatchFilter matches views by name. BlipMetricCollection flattens four typed metric
 * dictionaries into one list of BlipMetric, skipping excluded names.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Obvilin.Service.Shared;

/// <summary>
/// Usage is limited to classes, at most once each, and is not inherited by subclasses.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class ClassOnlyAttribute : Attribute {
    public ClassOnlyAttribute() {
    }
}

/// <summary>
/// Keys 0 to 2 set the wire positions of Owner, Token and Payload, so renumbering them breaks
/// reading of data already serialized.
/// </summary>
[MessagePack.MessagePackObject()]
public sealed class ItemBinding : MessageBase2 {
    private readonly AccountId _owner;
    private readonly Guid _token;
    private readonly TagRef _payload;
    public ItemBinding(AccountId owner, Guid token, TagRef payload) {
        _owner = owner;
        _token = token;
        _payload = payload;
    }
    [MessagePack.Key(0)]
    public AccountId Owner {
        get {
            return _owner;
        }
    }
    [MessagePack.Key(1)]
    public Guid Token {
        get {
            return _token;
        }
    }
    [MessagePack.Key(2)]
    public TagRef Payload {
        get {
            return _payload;
        }
    }
}
/// <summary>
/// Unlike ClassOnlyAttribute, this may be applied to one field several times.
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
internal sealed class FieldTagAttribute : Attribute {
    public FieldTagAttribute() {
    }
}
internal abstract class ObjectBase {
    protected ObjectBase() {
    }
}
public sealed class NameSegments {
    /// <summary>
    /// Assigned in the constructor through SetLastSegment, so the null-forgiving initializer is
    /// never observed once construction ends.
    /// </summary>
    private string _lastSegment = null!;
    private readonly IReadOnlyList<string> _segments;
    private readonly string _joinedName;
    /// <summary>
    /// The caller's array is stored as is. An empty or null array makes Last() throw, so at least
    /// one segment is required.
    /// </summary>
    public NameSegments(params string[] segments) {
        _segments = segments;
        SetLastSegment(segments.Last());
        // The joined name is computed once. With segments "a" and "b" it is "a", the string-table
        // separator, then "b".
        _joinedName = string.Join(StringTable.GetPropertyName(-1584592075), segments);
    }
    public string GetLastSegment() {
        return _lastSegment;
    }
    /// <summary>
    /// Only the last-segment value changes here; GetJoinedName and GetSegments keep the values
    /// built in the constructor.
    /// </summary>
    public void SetLastSegment(string segment) {
        _lastSegment = segment;
    }
    public IReadOnlyList<string> GetSegments() {
        return _segments;
    }
    public string GetJoinedName() {
        return _joinedName;
    }
}
/// <summary>
/// Create and open sides must share a name. The creating instance has to run first, because
/// OpenExisting fails if the mapping does not exist yet, and CreateNew fails if it already does.
/// </summary>
internal abstract class SharedMemoryChannel : DisposableBase {
    public readonly string Name;
    protected readonly int PendingState = 4;
    protected readonly int InitialState = 5;
    protected readonly System.Threading.EventWaitHandle Signal;
    protected MappedBuffer Mapping;
    protected int State;
    protected int Capacity;
    protected SharedMemoryChannel(string name, bool create) {
        Name = name;
        // The mapped file's name is the channel name plus a string-table suffix. When creating,
        // its size is 65536 bytes.
        var file = create ? System.IO.MemoryMappedFiles.MemoryMappedFile.CreateNew(name + StringTable.GetPropertyName(-1584559154), 65536L, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.ReadWrite) : System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(name + StringTable.GetPropertyName(-1584559154));
        Mapping = new MappedBuffer(file);
        // The event is named with a different suffix, so separate processes using the same channel
        // name share it. Auto-reset means each Set releases a single waiter.
        Signal = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, name + StringTable.GetPropertyName(-1584559167));
        // Capacity is read back from the mapping rather than assumed from the size requested
        // above, so it also holds when the file was opened rather than created.
        Capacity = Mapping.GetCapacity();
        // Every channel starts in InitialState whichever side created it.
        State = InitialState;
    }
    /// <summary>
    /// The mapping and the event are released after the base cleanup. Neither may be used once
    /// disposal has run.
    /// </summary>
    protected override void DisposeManaged() {
        base.DisposeManaged();
        Mapping.Dispose();
        Signal.Dispose();
    }
}

/// <summary>
/// Not derived from MessageBase2. The list is kept by reference, so later changes to the caller's
/// list show through Ids.
/// </summary>
[MessagePack.MessagePackObject()]
public sealed class GuidCollection {
    private readonly IReadOnlyList<Guid> _ids;
    public GuidCollection(System.Collections.Generic.IReadOnlyList<System.Guid> ids) {
        _ids = ids;
    }
    [MessagePack.Key(0)]
    public System.Collections.Generic.IReadOnlyList<System.Guid> Ids {
        get {
            return _ids;
        }
    }
}
[MessagePack.MessagePackObject()]
public sealed class GuidTriple : MessageBase2 {
    private readonly Guid _first;
    private readonly Guid _second;
    private readonly Guid _third;
    public GuidTriple(Guid first, System.Guid second, Guid third) {
        _first = first;
        _second = second;
        _third = third;
    }
    [MessagePack.Key(0)]
    public Guid First {
        get {
            return _first;
        }
    }
    [MessagePack.Key(1)]
    public Guid Second {
        get {
            return _second;
        }
    }
    [MessagePack.Key(2)]
    public Guid Third {
        get {
            return _third;
        }
    }
}
[MessagePack.MessagePackObject()]
public sealed class ItemGuidPair : MessageBase2 {
    private readonly AccountId _item;
    private readonly Guid _token;
    public ItemGuidPair(AccountId item, System.Guid token) {
        _item = item;
        _token = token;
    }
    [MessagePack.Key(0)]
    public AccountId Item {
        get {
            return _item;
        }
    }
    [MessagePack.Key(1)]
    public Guid Token {
        get {
            return _token;
        }
    }
}
[MessagePack.MessagePackObject()]
public sealed class MixedPair : MessageBase2 {
    private readonly ItemRef _left;
    private readonly AccountId _right;
    public MixedPair(ItemRef left, AccountId right) {
        _left = left;
        _right = right;
    }
    [MessagePack.Key(0)]
    public ItemRef Left {
        get {
            return _left;
        }
    }
    [MessagePack.Key(1)]
    public AccountId Right {
        get {
            return _right;
        }
    }
}
/// <summary>
/// Each element is a UnionMessage, so items of different message kinds can travel in one list under
/// key 0.
/// </summary>
[MessagePack.MessagePackObject()]
public sealed class ItemListMessage : PayloadBase {
    private readonly System.Collections.Generic.IReadOnlyList<UnionMessage> _items;
    public ItemListMessage(System.Collections.Generic.IReadOnlyList<UnionMessage> items) {
        _items = items;
    }
    [MessagePack.Key(0)]
    public System.Collections.Generic.IReadOnlyList<UnionMessage> Items {
        get {
            return _items;
        }
    }
}
public sealed class StringMatchFilter : Rule {
    private readonly string _text;
    public StringMatchFilter(string text) {
        _text = text;
    }
    public override string ToString() {
        // Wraps the filter text between two string-table fragments.
        return StringTable.GetPropertyName(-1584645208) + GetText() + StringTable.GetPropertyName(-1584590660);
    }
    public string GetText() {
        return _text;
    }
    /// <summary>
    /// An empty filter text matches every view. Otherwise the view name must equal the text
    /// ignoring case under invariant culture, so "Foo" matches "FOO" but not "Foo1".
    /// </summary>
    public override bool Matches(IObservationView view) {
        if (GetText() == string.Empty) {
            return true;
        }
        return view.GetName().Equals(GetText(), StringComparison.InvariantCultureIgnoreCase);
    }
    public override ConditionComponentMsgPack ToNode() {
        return new EmptyCondition(GetText());
    }
}
public sealed class BlipMetricCollection {
    private readonly int _count;
    private readonly System.Collections.Generic.IReadOnlyDictionary<EntryKey, EntryValue2> _enumMetrics = null!;
    private readonly System.Collections.Generic.IReadOnlyDictionary<EntryKey, long> _longMetrics = null!;
    private readonly System.Collections.Generic.IReadOnlyDictionary<EntryKey, string> _textMetrics = null!;
    private readonly System.Collections.Generic.IReadOnlyDictionary<EntryKey, bool> _booleanMetrics = null!;
    public BlipMetricCollection(System.Collections.Generic.IReadOnlyDictionary<EntryKey, bool> booleanMetrics, System.Collections.Generic.IReadOnlyDictionary<EntryKey, string> textMetrics, System.Collections.Generic.IReadOnlyDictionary<EntryKey, long> longMetrics, System.Collections.Generic.IReadOnlyDictionary<EntryKey, EntryValue2> enumMetrics, bool forClient) {
        _booleanMetrics = booleanMetrics;
        _textMetrics = textMetrics;
        _longMetrics = longMetrics;
        _enumMetrics = enumMetrics;
        // The total is fixed at construction and only sizes the list in ToBlipMetrics. With 2
        // boolean, 1 text, 3 long and 0 enum entries it is 6.
        _count = booleanMetrics.Count + textMetrics.Count + longMetrics.Count + enumMetrics.Count;
    }
    public int GetCount() {
        return _count;
    }
    public System.Collections.Generic.IReadOnlyDictionary<EntryKey, EntryValue2> GetEnumMetrics() {
        return _enumMetrics;
    }
    public System.Collections.Generic.IReadOnlyDictionary<EntryKey, long> GetLongMetrics() {
        return _longMetrics;
    }
    public System.Collections.Generic.IReadOnlyDictionary<EntryKey, string> GetTextMetrics() {
        return _textMetrics;
    }
    public System.Collections.Generic.IReadOnlyDictionary<EntryKey, bool> GetBooleanMetrics() {
        return _booleanMetrics;
    }
    /// <summary>
    /// A null exclusion set counts as empty. Results come grouped as enum, boolean, long, then text
    /// metrics, each group in its dictionary's enumeration order.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<Obvilin.Service.Shared.BlipMetric> ToBlipMetrics(System.Collections.Immutable.ImmutableHashSet<string>? excluded) {
        var skip = (excluded ?? System.Collections.Immutable.ImmutableHashSet<string>.Empty);
        var metrics = new List<Obvilin.Service.Shared.BlipMetric>(GetCount());
        foreach (var entry in GetEnumMetrics()) {
            // Exclusion compares the key's name using the set's own comparer. An excluded name is
            // left out, so the list can hold fewer items than GetCount reports.
            if (!skip.Contains(entry.Key.GetName())) {
                // Enum entries carry both the label and the value from EntryValue2, while the
                // other kinds carry a single value.
                metrics.Add(new Obvilin.Service.Shared.BlipEnumMetric(entry.Key.GetName(), entry.Value.GetLabel(), entry.Value.GetValue()));
            }
        }
        foreach (var entry in GetBooleanMetrics()) {
            if (!skip.Contains(entry.Key.GetName())) {
                metrics.Add(new Obvilin.Service.Shared.BlipBooleanMetric(entry.Key.GetName(), entry.Value));
            }
        }
        foreach (var entry in GetLongMetrics()) {
            if (!skip.Contains(entry.Key.GetName())) {
                metrics.Add(new Obvilin.Service.Shared.BlipLongMetric(entry.Key.GetName(), entry.Value));
            }
        }
        foreach (var entry in GetTextMetrics()) {
            if (!skip.Contains(entry.Key.GetName())) {
                metrics.Add(new Obvilin.Service.Shared.BlipTextMetric(entry.Key.GetName(), entry.Value));
            }
        }
        return metrics;
    }
}
/// <summary>
/// Key 0 holds the name and key 1 the timestamp.
/// </summary>
[MessagePack.MessagePackObject()]
public sealed class NamedTimestamp {
    private readonly string _name;
    private readonly System.DateTime _timestamp;
    public NamedTimestamp(string name, System.DateTime timestamp) {
        _name = name;
        _timestamp = timestamp;
    }
    [MessagePack.Key(0)]
    public string Name {
        get {
            return _name;
        }
    }
    [MessagePack.Key(1)]
    public System.DateTime Timestamp {
        get {
            return _timestamp;
        }
    }
}
