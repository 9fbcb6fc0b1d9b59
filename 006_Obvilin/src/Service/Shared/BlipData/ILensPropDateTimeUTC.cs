/*
 * Reads, replaces from a source, or resets one named nullable DateTime property of a group.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensPropDateTimeUTC<TContainingGroup>
	{
		TContainingGroup Group { get; }
		string PropName { get; }
		DateTime? GetCurrentValue();
		void SetCurrentValue(ILensModificationDateTimeUTCSource source);
		void ResetValue();
	}
}
