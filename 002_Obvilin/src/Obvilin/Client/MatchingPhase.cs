/*
 * Serializable enums for matching phase and support level.
 */
using System;

namespace Obvilin.Client
{
	[Serializable]
	public enum MatchingPhase
	{
		Idle,
		Matching
	}

	[Serializable]
	public enum Support
	{
		Unavailable,
		SupportedButNotConfigured,
		Supported,
		Unknown,
		/// <summary>
		/// Unsupported is an alias of Unavailable, and both equal 0.
		/// </summary>
		Unsupported = Unavailable
	}
}
