/*
 * Checks whether a string has the form of an email address, after converting a Unicode domain to
 * ASCII.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Obvilin.Client {
	class EmailValidator {
		private bool invalid = false;

		public bool IsValidEmail(string stringIn) {
			try {
				invalid = false;

				if (String.IsNullOrEmpty(stringIn)) {
					return false;
				}

				// Use IdnMapping class to convert Unicode domain names.
				stringIn = Regex.Replace(stringIn, @"(@)(.+)$", delegate(Match match) {
					var idn = new IdnMapping();

					string domainName = match.Groups[2].Value;
					try {
						domainName = idn.GetAscii(domainName);
					} catch (ArgumentException) {
						invalid = true;
					}
					return match.Groups[1].Value + domainName;
				});

				if (invalid) {
					return false;
				}

				return Regex.IsMatch(stringIn,
				@"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
				@"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$",
				RegexOptions.IgnoreCase);
			} catch (Exception) {
				// Any exception thrown during the checks yields false.
				return false;
			}
		}
	}
}
