using System;

/// <summary>
/// Marker only: it holds no data and applies to methods alone.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class MethodMarkerAttribute2 : Attribute {
	public MethodMarkerAttribute2() {}
}
