/*
 * Picks a timeout span: three minutes while a debugger is attached, otherwise thirty seconds.
 */
using System;
using System.Diagnostics;

namespace Obvilin.Console.Common
{
	public static class Timeouts
	{
		public static TimeSpan GetTimeoutTimeSpan()
		{
			if (Debugger.IsAttached)
			{
				return TimeSpan.FromMinutes(3);
			}
			return TimeSpan.FromSeconds(30);
		}
	}
}
