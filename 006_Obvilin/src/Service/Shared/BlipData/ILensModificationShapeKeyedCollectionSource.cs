/*
 * Supplies a keyed shape collection either as a whole immutable dictionary or as an ordered list
 * of key changes.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared;

namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensModificationShapeKeyedCollectionSource<TShape, TKey>
	{
		ImmutableDictionary<TKey, TShape> GetValue();
		IReadOnlyList<BlipKeyChange<TKey, TShape>> GetIncrementalChanges();
	}
}
