using System;

namespace Obvilin.Client.Core {
	/// <summary>
	/// Marks a setting that the settings file exports and imports, in the section of its grouping.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	internal sealed class ExportableSettingAttribute : Attribute {
		private readonly SettingsGrouping _grouping;

		public ExportableSettingAttribute(SettingsGrouping grouping) {
			_grouping = grouping;
		}

		public SettingsGrouping Grouping { get { return _grouping; } }
	}
}
