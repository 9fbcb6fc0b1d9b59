using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Reactive.Subjects;
using System.Threading.Tasks;

/// <summary>
/// The registry of detectors the rules read observations of: it turns the stored form of a
/// detector field back into a field conditions can read, keeps the observations and addresses
/// waiting for the rules, and tells the connection when a batch of them has been handled.
/// </summary>
internal sealed partial class ConditionConverter
{
    private readonly object gate = new object();
    private readonly ObservationBuffer observationBuffer = new ObservationBuffer();
    private readonly AddressFilter addressFilter = new AddressFilter();
    private readonly ChangeTracker changeTracker = new ChangeTracker();
    private ImmutableList<Detector> detectors = ImmutableList<Detector>.Empty;
    private ImmutableList<ConnectionEvents> dataSinks = ImmutableList<ConnectionEvents>.Empty;
    public void AddDataSink(ConnectionEvents sink)
    {
        lock (gate)
        {
            dataSinks = dataSinks.Add(sink);
        }
    }

    public void AddDetector(Detector detector)
    {
        lock (gate)
        {
            detectors = detectors.RemoveAll(known => known.GetName() == detector.GetName()).Add(detector);
        }
    }

    public IReadOnlyList<Detector> GetDetectors() => detectors;

    /// <summary>
    /// Loads the stored observation fields of every known detector.
    /// </summary>
    internal void LoadFrom(BlockDatabase repository)
    {
        repository.LoadEntries(detectors.ToArray());
    }

    /// <summary>
    /// A path names a detector and its field, separated by a dot; the field becomes readable by
    /// conditions. Null when either is unknown.
    /// </summary>
    public IFilterSource ResolveSource(string path, string kind)
    {
        int dot = path.IndexOf('.');
        string detectorName = dot < 0 ? path : path.Substring(0, dot);
        string fieldName = dot < 0 ? kind : path.Substring(dot + 1);
        var detector = detectors.FirstOrDefault(known => known.GetName() == detectorName);
        var field = detector?.GetFields().FirstOrDefault(item => item.GetIdentifier() == fieldName);
        return field?.ToFilterSource(detector.GetNames());
    }

    internal ObservationBuffer GetObservationBuffer() => observationBuffer;

    internal AddressFilter GetAddressFilter() => addressFilter;

    internal ChangeTracker GetChangeTracker() => changeTracker;
}

/// <summary>
/// Observations, and the addresses they came from, waiting to be handed to the rules.
/// </summary>
internal sealed class ObservationBuffer
{
    private readonly object gate = new object();
    private List<BlipObservationRecord> events = new List<BlipObservationRecord>();
    private ImmutableHashSet<IPAddress> addresses = ImmutableHashSet<IPAddress>.Empty.WithComparer(AddressComparer.GetInstance());

    public void Add(BlipObservationRecord record)
    {
        lock (gate)
        {
            events.Add(record);
            addresses = addresses.Add(record.GetAddress());
        }
    }

    /// <summary>
    /// Takes everything waiting and leaves the buffer empty.
    /// </summary>
    public (IReadOnlyList<BlipObservationRecord>, ImmutableHashSet<IPAddress>) TakePending()
    {
        lock (gate)
        {
            var taken = (events, addresses);
            events = new List<BlipObservationRecord>();
            addresses = addresses.Clear();
            return taken;
        }
    }
}

/// <summary>
/// Reports the batches of observations the rules have finished with.
/// </summary>
internal sealed class ChangeTracker
{
    private readonly Subject<Guid?> flushed = new Subject<Guid?>();

    public IObservable<Guid?> GetFlushed() => flushed;

    public void NotifyFlushed(Guid? batchId) => flushed.OnNext(batchId);
}

/// <summary>
/// The connection detectors report through: it announces new detectors and asks the rules to
/// acknowledge operations.
/// </summary>
internal sealed class ConnectionEvents
{
    private readonly Subject<Guid> ackRequests = new Subject<Guid>();
    private Func<Guid, Task> serviceCompletionSource;
    private Action<NamePair, Detector> detectorHandler;

    public void SetServiceCompletionSource(Func<Guid, Task> source) => serviceCompletionSource = source;

    public void SetDetectorHandler(Action<NamePair, Detector> handler) => detectorHandler = handler;

    public IObservable<Guid> GetAckRequests() => ackRequests;
}
