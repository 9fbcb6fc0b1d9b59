/*
 * Supplies a new nullable DateTime for a UTC date-time property lens.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensModificationDateTimeUTCSource
	{
		DateTime? GetValue();
	}
}
