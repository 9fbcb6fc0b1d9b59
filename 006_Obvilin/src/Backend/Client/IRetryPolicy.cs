/*
 * Supplies retry timing as an enumerable sequence of TimeSpan values.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.Backend.Client
{
	internal interface IRetryPolicy
	{
		IEnumerable<TimeSpan> GetRetries();
	}
}
