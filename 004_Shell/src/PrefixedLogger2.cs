/*
 * Makes the prefixing PrefixedLogger usable wherever an ILogger<T> is required.
 */
#nullable enable

using Microsoft.Extensions.Logging;

internal sealed class PrefixedLogger2<T> : PrefixedLogger, ILogger<T>
{
	public PrefixedLogger2(string prefix, ILogger<T> logger)
		: base(prefix, logger)
	{
	}
}
