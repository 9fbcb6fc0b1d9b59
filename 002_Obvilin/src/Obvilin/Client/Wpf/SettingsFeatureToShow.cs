/*
 * Names the settings features the Wpf client can choose to show.
 */
namespace Obvilin.Client.Wpf
{
	public enum SettingsFeatureToShow
	{
		RDPTLS,
		DryRun,
		SMTPSettings,
		Messages
	}
}
