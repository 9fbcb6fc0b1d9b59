/*
 * Exposes where the directory server lives, as a URLCombiner.
 */
namespace Obvilin.Backend.Client
{
	internal interface IObvilinNetworkEnvironment
	{
		URLCombiner DirectoryServer { get; }
	}
}
