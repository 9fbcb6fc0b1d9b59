using System;

/// <summary>
/// Applies only to methods and carries no data.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodMarkerAttribute3 : Attribute
{
	public MethodMarkerAttribute3()
	{
	}
}
