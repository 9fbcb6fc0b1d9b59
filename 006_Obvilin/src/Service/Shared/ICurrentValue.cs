/*
 * A value that can be read now, pushed as an observable and pulled as an async stream. It is
 * covariant, so an ICurrentValue<string> can serve as an ICurrentValue<object>.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace Obvilin.Service.Shared
{
	public interface ICurrentValue<out T> : IObservable<T>, IAsyncEnumerable<T>
	{
		T Value { get; }
		DateTime LastChanged { get; }

		ICurrentValue<TProjected> ToCurrentValue<TProjected>(Func<T, TProjected> projection,
			Lifetime lifetime = null);
	}
}
