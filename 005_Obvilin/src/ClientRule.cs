using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Obvilin.Common;

/// <summary>
/// A source of block recommendations the recommendation pipeline listens to (the rule matches, the
/// IP lists, the global block list): the ranges it holds now and the changes it reports.
/// </summary>
internal interface ClientRule
{
    string GetName();

    /// <summary>
    /// The key its pardons are recorded under; null when it takes none.
    /// </summary>
    string PardonKey { get; }

    IReadOnlyList<string> GetUnsyncedPardons(IReadOnlyList<string> known);

    IEnumerable<string> GetActiveAddresses();

    IObservable<IReadOnlyList<PendingChange>> ObserveRecommendations();
}

/// <summary>
/// One range a source recommends blocking: which source and rule, the range, what to call and
/// describe it, until when, the conditions behind it, its priority and its earliest impulse.
/// </summary>
internal sealed class ChangeDetails
{
    private readonly Guid id;
    private readonly IPRange range;
    private readonly string source;
    private readonly string rule;
    private readonly string name;
    private readonly string description;
    private readonly DateTime blockEnd;
    private readonly CacheItem reason;
    private readonly long? priority;
    private readonly DateTime? earliestImpulse;

    public ChangeDetails(Guid id, IPRange range, string source, string rule, string name, string description, DateTime blockEnd, CacheItem reason, long? priority, DateTime? earliestImpulse)
    {
        this.id = id;
        this.range = range;
        this.source = source;
        this.rule = rule;
        this.name = name;
        this.description = description;
        this.blockEnd = blockEnd;
        this.reason = reason;
        this.priority = priority;
        this.earliestImpulse = earliestImpulse;
    }

    public Guid GetId() => id;

    public IPRange GetRange() => range;

    public IPRange GetRevision() => range;

    public string GetSource() => source;

    public string GetRule() => rule;

    public string GetName() => name;

    public string GetDescription() => description;

    public DateTime GetTimestamp() => blockEnd;

    public DateTime GetExpiresAt() => blockEnd;

    public CacheItem GetReason() => reason;

    public long? GetHitCount() => priority;

    public DateTime? GetExpiry() => earliestImpulse;
}

/// <summary>
/// A change a source reports: a range recommended (with its details) or withdrawn.
/// </summary>
internal sealed class PendingChange
{
    private readonly ChangeKind kind;
    private readonly Guid id;
    private readonly IPRange range;
    private readonly string source;
    private readonly string rule;

    private PendingChange(ChangeKind kind, Guid id, IPRange range, string source, string rule, ChangeDetails details)
    {
        this.kind = kind;
        this.id = id;
        this.range = range;
        this.source = source;
        this.rule = rule;
        Details = details;
    }

    public static PendingChange ForUpsert(ChangeDetails details) => new PendingChange(ChangeKind.Set, details.GetId(), details.GetRange(), details.GetSource(), details.GetRule(), details);

    public static PendingChange ForRemoval(Guid id, IPRange range, string source, string rule) => new PendingChange(ChangeKind.Remove, id, range, source, rule, null);

    public ChangeDetails Details { get; }

    public ChangeKind GetKind() => kind;

    public Guid GetId() => id;

    public IPRange GetRange() => range;

    public string GetSource() => source;

    public string GetRule() => rule;

    public override string ToString() => kind + " " + range + " " + source + " " + rule;
}

/// <summary>
/// Stable ids: the same seed and name give the same Guid on every machine and run.
/// </summary>
internal static class GuidFactory
{
    public static GuidGenerator CreateGenerator(uint seed) => new GuidGenerator(seed);

    public static string GetKey(IPAddress address) => IpAddressConverter2.FormatAddress(address);

    internal sealed class GuidGenerator
    {
        private readonly byte[] seed;

        public GuidGenerator(uint seed)
        {
            this.seed = BitConverter.GetBytes(seed);
        }

        public Guid? Generate(string name)
        {
            byte[] text = Encoding.UTF8.GetBytes(name);
            byte[] input = new byte[seed.Length + text.Length];
            seed.CopyTo(input, 0);
            text.CopyTo(input, seed.Length);
            return new Guid(MD5.HashData(input));
        }
    }
}
