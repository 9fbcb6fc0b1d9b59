using System;
using System.Collections.Generic;
using System.Threading;

namespace Obvilin.Service.Shared
{
	/// <summary>
	/// A group property read by name from the group's value holder; every member hands on to the
	/// value the holder keeps under that name.
	/// </summary>
	public class UntypedPropertyWrapper<T> : ICurrentValue<T>
	{
		private readonly ICurrentValue<T> _value;

		public UntypedPropertyWrapper(string name, IValueHolder valueHolder)
		{
			_value = valueHolder.GetValue<T>(name);
		}

		public T Value => _value.Value;
		public DateTime LastChanged => _value.LastChanged;

		public ICurrentValue<TProjected> ToCurrentValue<TProjected>(Func<T, TProjected> projection, Lifetime lifetime = null)
			=> _value.ToCurrentValue(projection, lifetime);

		public IDisposable Subscribe(IObserver<T> observer) => _value.Subscribe(observer);

		public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
			=> _value.GetAsyncEnumerator(cancellationToken);
	}
}
