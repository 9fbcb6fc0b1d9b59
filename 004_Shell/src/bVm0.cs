/*
 * Keeps a timestamped current value that callers push and observers read, parses host text into
 * either an IP address or a host name, and declares a member-less marker attribute.
 * ObservableValue2 runs Publish and ToCurrentValue under one lock and stores the latest value with
 * its change time in a behavior subject. HostIdentity holds one of an address or a name, set by
 * its private constructors and chosen by Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading;
using Obvilin.Service.Shared;

public sealed class ObservableValue2<T0> : ICurrentValue<T0>, IObservable<T0>, IAsyncEnumerable<T0>
{
    private readonly BehaviorSubject<ValueAndChange<T0>> _subject;

    private readonly IObservable<T0> _values;
    private readonly Lifetime _lifetime;
    private readonly object _lock = new object();

    public void Publish(T0 value)
    {
        lock (_lock)
        {
            // Each value is stamped with the UTC time of the Publish call, which LastChanged
            // reports.
            _subject.OnNext(new ValueAndChange<T0>(value, DateTime.UtcNow));
        }
    }

    public T0 Value
    {
        get
        {
            return _subject.Value.Value;
        }
    }

    public DateTime LastChanged => _subject.Value.Changed;

    public ICurrentValue<TProjected> ToCurrentValue<TProjected>(Func<T0, TProjected> selector, Lifetime? lifetime = null)
    {
        lock (_lock)
        {
            // A lifetime passed by the caller overrides the instance's own.
            Lifetime effectiveLifetime = lifetime ?? _lifetime;
            T0 current = _subject.Value.Value;
            // The selector runs once on the current value to seed the projection. Skip(1) drops
            // the first element _values delivers, and the selector maps each later element.
            TProjected initial = selector(current);

            return new CurrentValueFromObservable<TProjected>(
                        from projection in _values.Skip(1).Select(a => selector(a))
                        select projection,
                        initial,
                        effectiveLifetime);
        }
    }

    public IAsyncEnumerator<T0> GetAsyncEnumerator(CancellationToken cancellationToken = default(CancellationToken))
    {
        return _values.ToAsyncEnumerable().GetAsyncEnumerator(cancellationToken);
    }

    public IDisposable Subscribe(IObserver<T0> observer)
    {
        return _values.Subscribe(observer);
    }
}

internal sealed class HostIdentity
{
    private readonly System.Net.IPAddress? _ipAddress;

    private readonly string? _hostName;

    private HostIdentity(string hostName)
    {
        _hostName = hostName;
    }

    private HostIdentity(System.Net.IPAddress address)
    {
        _ipAddress = address;
    }

    private static readonly Regex HostNamePattern = new Regex(""
        + $"", 
        System.Text.RegularExpressions.RegexOptions.Compiled|System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    private static readonly HostIdentity DefaultIdentity = new HostIdentity($"");

    public static HostIdentity? Parse(string text)
    {
        // Text that parses as an IP address is never tested against the host-name pattern.
        if (System.Net.IPAddress.TryParse(text, out var address))
            return new HostIdentity(address);

        // Text longer than 255 characters is never tried as a host name.
        if (text.Length <= 255)
        {
            var match = HostNamePattern.Match(text);

            if (match.Success)
                return new HostIdentity(match.Value);
        }
        // Anything that is neither an address nor a host name yields the shared default only for
        // this one literal, otherwise null.
        return $"" == text
             ? GetDefault()
             : null;
    }

    public bool HasIpAddress()
    {
        return _ipAddress != null;
    }

    public bool HasHostName()
    {
        return _hostName != null;
    }

    public static string FormatAddress(System.Net.IPAddress address)
    {
        // A nonzero ScopeId puts a scope suffix in the string form, so only the part before the
        // first separator is kept.
        return address.ScopeId != 0
            ? address.ToString().Split($"")[0]
            : address.ToString();
    }

    public string? GetDisplayName()
    {
        // IPv4 addresses print as they are, other families go through FormatAddress and get
        // wrapped in fixed text, and without an address the host name is returned.
        return _ipAddress != null
             ? _ipAddress.AddressFamily
             == System.Net.Sockets.AddressFamily.InterNetwork ? _ipAddress.ToString() : $""+ FormatAddress(_ipAddress) + $""
             : _hostName;
    }

    public System.Net.IPAddress IPAddress
    {
        get
        {
            // Throws for a name-based identity, so callers check HasIpAddress first.
            return _ipAddress ?? throw new InvalidOperationException($"");
        }
    }

    public string GetHostName()
    {
        // Throws for an address-based identity, so callers check HasHostName first.
        return _hostName ?? throw new InvalidOperationException($"");
    }

    public static HostIdentity GetDefault()
    {
        return DefaultIdentity;
    }
}

/// <summary>
/// Carries no data, and only its presence on a method, property, field or parameter matters.
/// </summary>
[System.AttributeUsage(
    System.AttributeTargets.Method
  | System.AttributeTargets.Property
  | System.AttributeTargets.Field
  | System.AttributeTargets.Parameter)]
public sealed class MarkerAttribute : System.Attribute
{
}
