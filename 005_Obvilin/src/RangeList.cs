using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds up to three elements inline and a longer list by reference. lengthValue is the count for 0
/// to 3, and 255 marks that items holds the whole list.
/// </summary>
internal readonly struct RangeList<T0> : IReadOnlyList<T0> {
	private readonly T0 item0, item1;
	private readonly object? items;
	private readonly byte lengthValue;

	public RangeList(IReadOnlyList<T0> source) {
		var sourceLength = source.Count;
		// Longer sources are kept by reference, not copied, so later changes to source show
		// through this list.
		if (sourceLength > 3) {
			this.item0 = default!;
			this.item1 = default!;
			this.items = source;
			this.lengthValue = 255;
		} else if (sourceLength == 0) {
			this.item0 = default!;
			this.item1 = default!;
			this.items = null;
			this.lengthValue = default;
		} else if (sourceLength == 1) {
			this.item0 = source[0];
			this.item1 = default!;
			this.items = null;
			this.lengthValue = 1;
		} else if (sourceLength == 2) {
			this.item0 = source[0];
			this.item1 = source[1];
			this.items = null;
			this.lengthValue = 2;
		} else {
			this.item0 = source[0];
			this.item1 = source[1];
			// The third element goes in the object field, which boxes it when T0 is a value type.
			this.items = source[2];
			this.lengthValue = 3;
		}
	}

	public RangeList(in Span<T0> source) {
		var sourceLength = source.Length;
		if (sourceLength > 3) {
			this.item0 = default!;
			this.item1 = default!;
			// A span can't be stored in a field, so longer spans are copied into a new array.
			this.items = source.ToArray();
			this.lengthValue = 255;
		} else if (sourceLength == 0) {
			this.item0 = default!;
			this.item1 = default!;
			this.items = null;
			this.lengthValue = default;
		} else if (sourceLength == 1) {
			this.item0 = source[0];
			this.item1 = default!;
			this.items = null;
			this.lengthValue = 1;
		} else if (sourceLength == 2) {
			this.item0 = source[0];
			this.item1 = source[1];
			this.items = null;
			this.lengthValue = 2;
		} else {
			this.item0 = source[0];
			this.item1 = source[1];
			this.items = source[2];
			this.lengthValue = 3;
		}
	}

	public RangeList(T0 elem0) {
		this.item0 = elem0;
		this.item1 = default!;
		this.items = null;
		this.lengthValue = 1;
	}

	public RangeList(T0 elem0, T0 elem1) {
		this.item0 = elem0;
		this.item1 = elem1;
		this.items = null;
		this.lengthValue = 2;
	}

	public RangeList(T0 elem0, T0 elem1, T0 elem2) {
		this.item0 = elem0;
		this.item1 = elem1;
		this.items = elem2;
		this.lengthValue = 3;
	}

	public IEnumerator<T0> GetEnumerator() {
		var lengthValue = this.lengthValue;
		if (lengthValue == 255) {
			return ((IReadOnlyList<T0>)this.items!).GetEnumerator();
		} else if (lengthValue == 0) {
			return Enumerable.Empty<T0>().GetEnumerator();
		} else {
			return this.Yield();
		}
	}

	/// <summary>
	/// Only reached for lengths 1 to 3, so item0 is always set.
	/// </summary>
	private IEnumerator<T0> Yield() {
		yield return this.item0;
		if (this.lengthValue > 1) {
			yield return this.item1;
		}
		if (this.lengthValue > 2) {
			yield return (T0)this.items!;
		}
	}

	IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

	public int Count => this.lengthValue == 255 ? ((IReadOnlyList<T0>)this.items!).Count : this.lengthValue;

	/// <summary>
	/// The uint casts make negative indexes fail the same bound check. For example, -1 becomes
	/// 4294967295.
	/// </summary>
	public T0 this[int index]
		=> this.lengthValue == 255
		? ((IReadOnlyList<T0>)this.items!)[index]
		: ((uint)index >= (uint)this.lengthValue
			? throw new IndexOutOfRangeException("53YtbbUbNjBNWD6P3W1iseSWnb4QshAydYh0PIPN6KJoyl5813vF4ReUMbhs7PXM")
			: index == 0 ? this.item0
			: index == 1 ? this.item1
			: (T0)this.items!
		);
}
