/*
 * Builds observation objects from archive records by scanning this assembly once for types marked
 * with MetadataTagAttribute that have a constructor taking ArchiveData, keyed by the tag value.
 * The record's Type field then selects which constructor to invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Obvilin.ClientCommon.WPF;

/// <summary>
/// Creates IObservation instances from ArchiveData objects
/// </summary>
public static class ObservationFactory
{
	private static Dictionary<string, ConstructorInfo> _constructors;

	public static IObservation CreateObservation(ArchiveData a)
	{
		// EnsureInitialized may run BuildConstructorMap on several threads at once, but only one
		// resulting map is kept.
		LazyInitializer.EnsureInitialized(ref _constructors, () => BuildConstructorMap());

		ConstructorInfo ctor;
		if (_constructors.TryGetValue(a.Type, out ctor))
		{
			return ctor.Invoke(new object[] { a }) as IObservation;
		}
		// An unmapped Type gives null, and so does a constructed object that is not an
		// IObservation.
		return null;
	}

	public static string[] GetObservationTypes()
	{
		LazyInitializer.EnsureInitialized(ref _constructors, () => BuildConstructorMap());
		return _constructors.Keys.ToArray();
	}

	private static Dictionary<string, ConstructorInfo> BuildConstructorMap()
	{
		var asm = typeof(ObservationFactory).Assembly;
		var types = asm.GetTypes();
		var withAttrs = types
			.Select(type => new { type, attr = type.GetCustomAttributes(typeof(MetadataTagAttribute), false).OfType<MetadataTagAttribute>().FirstOrDefault() })
			.Where(a => a.attr != null);
		var byTypes = withAttrs.Select(a => new { a.type, adType = a.attr.GetTagValue() })
			.Select(a => new { tx = a, ctor = a.type.GetConstructor(new[] { typeof(ArchiveData) }) })
			.Where(a => a.ctor != null);
		var byType = byTypes.Select(a => new { a.tx.adType, a.ctor })
			.ToDictionary(a => a.adType, a => a.ctor);
		return byType;
	}
}
