/*
 * Lets callers hold changes, receiving a HoldChangesToken for that hold.
 */
using System.Reactive.Disposables;
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
	public interface ICanHoldChanges
	{
		HoldChangesToken HoldChanges();
	}
}
