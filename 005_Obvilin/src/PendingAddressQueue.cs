using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;

#nullable enable

internal sealed class PendingAddressQueue
{
	private static readonly ImmutableHashSet<IPAddress> _emptyIpAddresses = ImmutableHashSet<IPAddress>.Empty.WithComparer(AddressComparer.GetInstance());
	private static readonly (IReadOnlyList<BlipObservationRecord> Sources, ImmutableHashSet<IPAddress> IpAddresses) _empty = (Array.Empty<BlipObservationRecord>(), _emptyIpAddresses);
	private readonly object _sync = new object();
	private readonly LinkedList<BlipObservationRecord> _sources = new LinkedList<BlipObservationRecord>();
	private bool _mitmAttackDetected;
	private ImmutableHashSet<IPAddress> _sourceIpAddresses = _emptyIpAddresses;

	public void Stop()
	{
		_mitmAttackDetected = true;
	}

	public void Enqueue(BlipObservationRecord source)
	{
		if (_mitmAttackDetected)
		{
			return;
		}

		if (source.GetAddress().Equals(IPAddress.IPv6Loopback) ||
			source.GetAddress().Equals(IPAddress.Loopback))
		{
			return;
		}

		lock (_sync)
		{
			_sources.AddLast(source);
			// The list keeps every record, repeats included, while the set holds each address once
			// under AddressComparer.
			_sourceIpAddresses = _sourceIpAddresses.Add(source.GetAddress());
		}
	}

	public (IReadOnlyList<BlipObservationRecord> Sources, ImmutableHashSet<IPAddress> IpAddresses) Drain()
	{
		if (_mitmAttackDetected)
		{
			return _empty;
		}

		lock (_sync)
		{
			if (_sources.Count > 0)
			{
				// Copied to an array so the list can be cleared and reused.
				var sources = _sources.ToArray();
				_sources.Clear();
				var ipAddresses = _sourceIpAddresses;
				_sourceIpAddresses = _sourceIpAddresses.Clear();
				return (sources, ipAddresses);
			}

			return _empty;
		}
	}
}
