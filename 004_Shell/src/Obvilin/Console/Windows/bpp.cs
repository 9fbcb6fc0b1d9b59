using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Console.Common;

namespace Obvilin.Console.Windows;

/// <summary>
/// Contains state associated with a session.
/// </summary>
internal sealed class SessionContext
{
    /// <summary>
    /// Session ID, when available. This can be null.
    /// </summary>
    private readonly Guid? sessionId;
    private readonly SingleUseFlag primaryGate;
    private readonly SingleUseFlag secondaryGate;
    private readonly object stateLock = new();
    private readonly AuthenticationTicket peerInfo;
    private readonly AuthenticationTicketData transport;
    private readonly byte[] payload;

    private SessionContext(
        AuthenticationTicketData transport,
        AuthenticationTicket peerInfo,
        byte[] payload,
        Guid? sessionId = null)
    {
        this.transport = transport;
        this.peerInfo = peerInfo;
        this.payload = payload;

        // Both gates are built on the same lock object, so they share one monitor instead of each
        // having its own.
        primaryGate = new SingleUseFlag(this.stateLock);
        secondaryGate = new SingleUseFlag(this.stateLock);
        this.sessionId = sessionId;
    }

    /// <summary>
    /// Gets the session ID, when provided. This can be null.
    /// </summary>
    internal Guid? GetSessionId()
    {
        return sessionId;
    }

    internal SingleUseFlag GetPrimaryGate()
    {
        return primaryGate;
    }

    internal SingleUseFlag GetSecondaryGate()
    {
        return secondaryGate;
    }

    public AuthenticationTicket GetPeerInfo()
    {
        return peerInfo;
    }

    public AuthenticationTicketData GetTransport()
    {
        return transport;
    }

    public byte[] GetPayload()
    {
        return payload;
    }
}

/// <summary>
/// A lightweight wrapper around <see cref="IReadOnlyList{T}"/>. This is similar to Spans,
/// which allow for allocation-free wrappers around the actual buffer.
///
/// Unlike a span, this cannot be used to mutate the original data, and it cannot be used on the
/// stack (it will dump the span you give it onto the heap in the case that its count is > 3).
///
/// In cases where the data passed in has <= 3 elements, we can avoid allocating a new buffer,
/// mostly avoiding the GC. Note that copies happen when calling getters.
/// </summary>
internal readonly struct InlineList<T> : IReadOnlyList<T>
{
    /// <summary>
    /// Storage layout: item0 and item1 hold the first two elements. item2Array holds the third
    /// element when count is 3, or the whole backing list when count is 255.
    /// </summary>
    private readonly T item0;
    private readonly T item1;
    private readonly object? item2Array;
    /// <summary>
    /// The byte value 255 is a marker meaning the elements live in item2Array, not a real count.
    /// The true count is then read from that list.
    /// </summary>
    private readonly byte count;

    public InlineList(IReadOnlyList<T> source)
    {
        int count = source.Count;

        // In this case we have more than three elements and need to store
        // an external reference to the actual list.
        if (count > 3)
        {
            item0 = default!;
            item1 = default!;
            // Keeps a reference to the caller's list without copying it, so later changes to that
            // list show through this wrapper.
            item2Array = source!;
            this.count = 255;
            return;
        }

        if (count == 0)
        {
            item0 = default!;
            item1 = default!;
            item2Array = null;
            this.count = 0;
            return;
        }
        else if (count == 1)
        {
            item0 = source[0];
            item1 = default!;
            item2Array = null;
            this.count = 1;
            return;
        }
        else if (count == 2)
        {
            item0 = source[0];
            item1 = source[1];
            item2Array = null;
            this.count = 2;
            return;
        }

        item0 = source[0];
        item1 = source[1];
        // The third element is stored as object, so a value-type T is boxed here.
        item2Array = source[2];
        this.count = 3;
    }

    public InlineList(in Span<T> source)
    {
        int count = source.Length;

        // In this case we have more than three elements and need to store
        // a copy of them in an array.
        if (count > 3)
        {
            item0 = default!;
            item1 = default!;
            // A span cannot be kept in a field of an ordinary struct, so more than three elements
            // are copied into a new array.
            item2Array = source.ToArray();
            this.count = 255;
            return;
        }

        if (count == 0)
        {
            item0 = default!;
            item1 = default!;
            item2Array = null;
            this.count = 0;
            return;
        }
        else if (count == 1)
        {
            item0 = source[0];
            item1 = default!;
            item2Array = null;
            this.count = 1;
            return;
        }
        else if (count == 2)
        {
            item0 = source[0];
            item1 = source[1];
            item2Array = null;
            this.count = 2;
            return;
        }

        item0 = source[0];
        item1 = source[1];
        item2Array = source[2];
        this.count = 3;
    }

    /// <summary>
    /// The fixed-arity constructors only ever set counts of 1 to 3, never the 255 marker.
    /// </summary>
    public InlineList(T item)
    {
        this.count = 1;
        item0 = item;
        item1 = default!;
        item2Array = null;
    }

    public InlineList(T item0, T item1)
    {
        this.count = 2;
        this.item0 = item0;
        this.item1 = item1;
        item2Array = null;
    }

    public InlineList(T item0, T item1, T item2)
    {
        this.count = 3;
        this.item0 = item0;
        this.item1 = item1;
        this.item2Array = item2;
    }

    public IEnumerator<T> GetEnumerator()
    {
        if (this.count == 255)
            return ((IReadOnlyList<T>)this.item2Array!).GetEnumerator();

        if (this.count == 0)
            return Enumerable.Empty<T>().GetEnumerator();

        return GetItemsEnumerable();
    }

    private IEnumerator<T> GetItemsEnumerable()
    {
        yield return this.item0;

        // Stops at the stored count, so default filler in unused slots is never yielded.
        if (this.count <= 1)
            yield break;

        yield return this.item1;

        if (this.count <= 2)
            yield break;

        yield return (T)this.item2Array!;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// For example, a 5-element source reports 5 from the list, and a 2-element source reports the
    /// stored 2.
    /// </summary>
    public int Count => (this.count == 255) ? ((IReadOnlyList<T>)this.item2Array!).Count : this.count;

    public T this[int index]
    {
        get
        {
            // In the external case, bounds checking is left to the wrapped list.
            if (this.count == 255)
                return ((IReadOnlyList<T>)this.item2Array!)[index];

            // For example, with count 2, index 2 throws, as does any negative index.
            if (index < 0 || index >= this.count)
                throw new IndexOutOfRangeException(StringTable.Lookup(-274344738));

            if (index == 0)
                return this.item0;
            if (index == 1)
                return this.item1;

            // Only index 2 with count 3 reaches here, so item2Array holds the third element
            // itself.
            return (T)this.item2Array!;
        }
    }
}
