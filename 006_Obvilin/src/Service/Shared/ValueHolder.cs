using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.Service.Shared
{
	/// <summary>
	/// Holds the mirrored values of one group by property name. A value or keyed collection is
	/// created on first use, so every lookup of the same name returns the same instance.
	/// </summary>
	public class ValueHolder : IValueHolder
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public MutableCurrentValue<T> GetMutableValue<T>(string name)
		{
			lock (_values)
			{
				if (!_values.TryGetValue(name, out var value))
				{
					value = new MutableCurrentValue<T>(default);
					_values[name] = value;
				}
				return (MutableCurrentValue<T>)value;
			}
		}

		public ICurrentValue<T> GetValue<T>(string name) => GetMutableValue<T>(name);

		public BlipClientKeyedCollection<TShape, TKey> GetKeyedCollection<TShape, TKey>(string name)
			where TShape : IBlipDataKeyShape<TShape, TKey>
		{
			lock (_values)
			{
				if (!_values.TryGetValue(name, out var value))
				{
					value = new BlipClientKeyedCollection<TShape, TKey>();
					_values[name] = value;
				}
				return (BlipClientKeyedCollection<TShape, TKey>)value;
			}
		}
	}
}
