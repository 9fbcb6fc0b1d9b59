/*
 * Claims a status ID and secret for a node, which may yield none. It then updates status bytes
 * using both, or reads them by ID alone.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obvilin.Service.Shared
{
	internal interface IObvilinUpgradesService
	{
		Task<(string id, string secret)?> ClaimStatusIDAsync(Guid nodeID);

		Task UpdateStatusAsync(string id, string secret, byte[] contents);

		Task<byte[]> GetStatusAsync(string id);
	}
}
