using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

using Obvilin.Backend.Client;
using Obvilin.Core.Common;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.RelayNode.NodeClientCommon
{
	/// <summary>
	/// Everything that needs to be provided by the program using the NodeClientCommon system.
	/// </summary>
	internal interface INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates>
			where TNodeIdentity : INodeIdentity<TNodeIdentityCertificates>
			where TNodeIdentityCertificates : class, INodeIdentityCertificates
	{
		/// <summary>
		/// Finds the public key of another node in the same account; the caller's own identity
		/// authorises the lookup.
		/// </summary>
		Task<RSA> GetPublicKeyAssociatedWithNode(
			Guid nodeID,
			TNodeIdentity nodeIdentity,
			Guid accountID,
			RelayNodeType relayNodeType);
	}
}
