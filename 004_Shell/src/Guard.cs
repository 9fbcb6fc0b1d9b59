using System;

/// <summary>
/// Argument checks for path parts; each throws when its value is null or empty.
/// </summary>
internal static class Guard
{
	public static void RequirePath(string value, string message)
	{
		Require(value, message);
	}

	public static void RequireExtension(string value, string message)
	{
		Require(value, message);
	}

	public static void RequireName(string value, string message)
	{
		Require(value, message);
	}

	private static void Require(string value, string message)
	{
		if (string.IsNullOrEmpty(value))
			throw new ArgumentException(message);
	}
}
