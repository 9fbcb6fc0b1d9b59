/*
 * Field-only marker attribute, repeatable on a field and not inherited.
 */
using System;

[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
sealed class DebugLogToggleAttribute : Attribute
{
	public DebugLogToggleAttribute()
	{
	}
}
