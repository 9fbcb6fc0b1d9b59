/*
 * Reads, replaces from a source, or resets one named nullable Guid property.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensPropGuid<TContainingGroup>
	{
		TContainingGroup Group { get; }
		string PropName { get; }
		Guid? GetCurrentValue();
		void SetCurrentValue(ILensModificationGuidSource source);
		void ResetValue();
	}
}
