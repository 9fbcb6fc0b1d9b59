using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;

namespace Obvilin.Client.Core {
	/// <summary>
	/// The name callers use for the live settings: every setting property, its attributes and its
	/// storage are those of SettingsLive.
	/// </summary>
	public class Settings : SettingsLive {
		public Settings(RepositoryFactory repositoryFactory) : base(repositoryFactory) {
		}

		public Settings(ObvilinLocalDBContext ctx) : base(ctx) {
		}
	}
}
