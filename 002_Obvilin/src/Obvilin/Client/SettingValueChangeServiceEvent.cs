using System;

namespace Obvilin.Client
{
	/// <summary>
	/// Informs that a setting has been updated for which the service's memory cache is relevant.
	/// </summary>
	[Serializable]
	public class SettingValueChangeServiceEvent : DatabaseChangeServiceEvent
	{
		/// <summary>
		/// The invalidated setting key.
		/// </summary>
		private string _invalidatedSettingKey;

		/// <summary>
		/// Create a new SettingValueChangeServiceEvent instance.
		/// </summary>
		/// <param name="invalidatedSettingKey">The key of the setting that has been updated.</param>
		public SettingValueChangeServiceEvent (string invalidatedSettingKey) : base(global::StringResolver.GetString(2036246703))
		{
			// The base receives a fixed kind for every setting change, so which setting changed is
			// known only through InvalidatedSettingKey.
			_invalidatedSettingKey = invalidatedSettingKey;
		}

		/// <summary>
		/// Returns the invalidated setting key.
		/// </summary>
		public string InvalidatedSettingKey
		{
			get
			{
				return _invalidatedSettingKey;
			}
		}
	}
}
