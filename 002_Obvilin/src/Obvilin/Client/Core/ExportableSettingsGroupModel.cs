/*
 * Holds the choices offered when exporting settings: each group carries a display label, a key and
 * an immutable list of settings, and each setting pairs its own label and key with the section
 * handler that reads and writes it. Both types are fixed once constructed.
 */
using System.Collections.Immutable;

namespace Obvilin.Client.Core
{
	/// <summary>
	/// Defines which settings a user can choose to export.
	/// </summary>
	internal class ExportableSettingsGroupModel
	{
		private readonly string _groupLabel;
		private readonly string _groupKey;
		/// <summary>
		/// The list is stored as given, so a null passed in comes back from Settings unchanged.
		/// </summary>
		private readonly ImmutableList<ExportableSettingModel> _settings;

		public ExportableSettingsGroupModel( string groupLabel, string groupKey, ImmutableList<ExportableSettingModel> settings )
		{
			_groupLabel = groupLabel;
			_groupKey = groupKey;
			_settings = settings;
		}

		public string GroupKey
		{
			get
			{
				return _groupKey;
			}
		}

		public string GroupLabel
		{
			get
			{
				return _groupLabel;
			}
		}

		public ImmutableList<ExportableSettingModel> Settings
		{
			get
			{
				return _settings;
			}
		}
	}

	internal class ExportableSettingModel
	{
		private readonly string _settingLabel;
		private readonly string _settingKey;
		private readonly ISettingsFileSectionHandler _handler;

		public ISettingsFileSectionHandler Handler
		{
			get { return _handler; }
		}

		public string SettingLabel
		{
			get
			{
				return _settingLabel;
			}
		}

		public string SettingKey
		{
			get
			{
				return _settingKey;
			}
		}

		/// <summary>
		/// The name parameter becomes SettingLabel, and key becomes SettingKey.
		/// </summary>
		public ExportableSettingModel( string name, string key, ISettingsFileSectionHandler handler )
		{
			_settingLabel = name;
			_settingKey = key;
			_handler = handler;
		}
	}
}
