/*
 * Supplies a new nullable Guid for a Guid property lens.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
	public interface ILensModificationGuidSource
	{
		Guid? GetValue();
	}
}
