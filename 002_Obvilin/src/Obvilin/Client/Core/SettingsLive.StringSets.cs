using System;
using System.Linq;
using Obvilin.Client.LocalDatabase;

namespace Obvilin.Client.Core {
	public partial class SettingsLive {
		/// <summary>
		/// A string set is kept as StringSet rows, one per item, keyed by the set's name; the
		/// cache does not hold them, so they are read from the table.
		/// </summary>
		public string[] ItemsInStringSet(SettingsStringSet set) {
			string key = set.ToString();
			string type = SettingsType.StringSet.ToString();
			string[] items = null;
			WithDB(db => {
				items = db.Settings.Where(s => s.Type == type && s.Key == key).Select(s => s.Value).ToArray();
			});
			return items.Distinct().ToArray();
		}

		/// <summary>
		/// With diagnostics tracing on, the licence messages (special log section "license") are
		/// logged too: the section is added to the stored special sections when missing.
		/// </summary>
		public void EnableLicenseLoggingIfEnabled() {
			if (!DiagnosticsTracingEnabled || ItemsInStringSet(SettingsStringSet.SpecialLogSections).Contains("license")) return;
			WithDB(db => {
				db.Settings.Add(new Setting() {
					SettingID = Guid.NewGuid(),
					Key = SettingsStringSet.SpecialLogSections.ToString(),
					Type = SettingsType.StringSet.ToString(),
					Value = "license"
				});
				db.SaveChanges();
			});
		}
	}
}
