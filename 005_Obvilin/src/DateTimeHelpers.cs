/*
 * Parses and formats date-time text with RoundtripKind, so Kind comes from the text and no UTC
 * conversion is applied; TryParseUtc returns null instead of throwing.
 */
using System;
using System.Globalization;

#nullable enable

public static class DateTimeHelpers
{
	public static DateTime ParseUtc(string value)
	{
		var dateTime = DateTime.Parse(value, null, DateTimeStyles.RoundtripKind);
		return dateTime;
	}

	public static DateTime? TryParseUtc(string value)
	{
		if (DateTime.TryParse(value, null, DateTimeStyles.RoundtripKind, out var dateTime))
		{
			return dateTime;
		}

		return default;
	}

	public static string ToRoundTripString(this DateTime dateTime)
		=> dateTime.ToString("o");
}
