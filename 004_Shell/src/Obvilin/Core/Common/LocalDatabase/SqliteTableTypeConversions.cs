using System;

namespace Obvilin.Core.Common.LocalDatabase;

/// <summary>
/// Static class that deals with the conversion between the global types used in C# and SQLite database.
/// </summary>
public static class SqliteTableTypeConversions
{
	/// <summary>
	/// Convert a value retrieved from reading an SQLite file to a special C#
	/// type.
	/// </summary>
	/// <typeparam name="T">The type this value is supposed to have in C#.</typeparam>
	/// <param name="storedValue">The value, as it is stored in SQLite.</param>
	public static T FromStoredValue<T>(Object storedValue)
	{
		// Most types are a plain cast, so the stored value must already have the exact boxed type,
		// or an InvalidCastException is thrown.
		if (typeof(T) == typeof(Int64))
			return ((T)storedValue);
		else if (typeof(T) == typeof(Int32))
			return ((T)storedValue);
		else if (typeof(T) == typeof(String))
			return ((T)storedValue);
		else if (typeof(T) == typeof(Boolean))
			return ((T)storedValue);
		else if (typeof(T) == typeof(DateTime))
			return (T)(Object)new DateTime((Int64)storedValue);
		else if (typeof(T) == typeof(Guid))
			return ((T)storedValue);
		else if (typeof(T) == typeof(Byte[]))
			return ((T)storedValue);
		// Any type not listed here throws an exception.
		throw new ArgumentException($"{nameof(FromStoredValue)} can't convert {typeof(T)} from database (yet?).");
	}
}
