/*
 * Fetches release info, with optional channel, product and platform arguments that default to
 * null, and downloads a release's bytes by ID.
 */
using System.Threading.Tasks;

namespace Obvilin.Backend.Client
{
	internal interface IObvilinReleasesService
	{
		Task<ReleasesInfoResponseModel> GetReleasesAsync(string channel = null, string product = null, string platformType = null);
		Task<byte[]> DownloadReleaseIDAsync(string id);
	}
}
