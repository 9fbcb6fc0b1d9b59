/*
 * Looks up named values as read-only or mutable current values, or as a keyed collection whose
 * shape type implements IBlipDataKeyShape with the same key type.
 */
using System.Collections.Immutable;
using System.Runtime.Loader;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.Service.Shared
{
	public interface IValueHolder
	{
		ICurrentValue<T> GetValue<T>(string name);

		MutableCurrentValue<T> GetMutableValue<T>(string name);

		BlipClientKeyedCollection<TShape, TKey> GetKeyedCollection<TShape, TKey>(string name)
			where TShape : IBlipDataKeyShape<TShape, TKey>;
	}
}
