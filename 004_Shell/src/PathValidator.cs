/*
 * Argument guards for paths, names and file names that throw ArgumentNullException for null and
 * ArgumentException, tagged with the caller's parameter name, for any broken rule.
 * ValidateFileName adds character and separator checks before calling ValidateName.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

internal static class PathValidator
{
	public static void ValidatePath(
		string sapValue,
		string sapName )
	{
		// Null is tested first so it gets ArgumentNullException instead of falling into the
		// whitespace check.
		if ( sapValue == null )
			throw new ArgumentNullException( sapName );

		if ( string.IsNullOrWhiteSpace( sapValue ) )
			throw new ArgumentException( StringTable.Lookup(-274432220), sapName );

		if ( Path.GetInvalidPathChars().Any((ch) => sapValue.Contains(ch)) )
			throw new ArgumentException( StringTable.Lookup(-274432107), sapName );
	}

	public static void ValidateName(
		string sapValue,
		string sapName )
	{
		if ( sapValue == null )
			throw new ArgumentNullException( sapName );

		if ( string.IsNullOrWhiteSpace( sapValue ) )
			throw new ArgumentException( StringTable.Lookup(-274432090), sapName );

		// Rejects the value when it equals either of two reserved strings from the string table.
		if ( sapValue == StringTable.Lookup(-274384676) || sapValue == StringTable.Lookup(-274432021) )
			throw new ArgumentException( StringTable.Lookup(-274432494), sapName );

		if ( sapPatternUnderscore.IsMatch( sapValue ) )
			throw new ArgumentException( StringTable.Lookup(-274432472), sapName );
	}

	public static void ValidateFileName(
		string sapValue,
		string sapName )
	{
		if ( sapValue == null )
			throw new ArgumentNullException( sapName );

		if ( string.IsNullOrWhiteSpace( sapValue ) )
			throw new ArgumentException( StringTable.Lookup(-274432410), sapName );

		// Both invalid-character sets are checked, because file names disallow characters that
		// paths allow.
		if ( Path.GetInvalidFileNameChars().Any( ( ch ) => sapValue.Contains( ch ) ) || Path.GetInvalidPathChars().Any( ( ch ) => sapValue.Contains( ch ) ) )
			throw new ArgumentException( StringTable.Lookup(-274432352), sapName );

		// Path.PathSeparator is the list separator for PATH-style variables, ';' on Windows, so a
		// value like "a;b" is rejected.
		if ( sapValue.Contains( '\\' ) || sapValue.Contains( '/' ) || sapValue.Contains( Path.PathSeparator ) )
			throw new ArgumentException( StringTable.Lookup(-274432268), sapName );

		ValidateName( sapValue, sapName );
	}

	private static readonly Regex sapPatternUnderscore = new Regex(StringTable.Lookup(-274432238), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );
}
