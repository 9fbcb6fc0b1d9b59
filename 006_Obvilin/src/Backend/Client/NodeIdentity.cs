/*
 * Describes a node's identity: its ID, RSA key, account-wide name, relay node type and certificate
 * set. The certificate set holds a certificate, its chain, and an optional pair of intermediate
 * public key bytes with an RSA instance. GetAccountID returns a nullable Guid, so an identity may
 * have no account ID.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
	internal interface INodeIdentityCertificates
	{
		X509Certificate2 Certificate { get; }
		IReadOnlyList<X509Certificate2> CertificateChainCerts { get; }

		(byte[], RSA)? GetPublicKeyOfIntermediateCertificate();
	}

	internal interface INodeIdentity<TNodeIdentityCertificates>
		where TNodeIdentityCertificates : class, INodeIdentityCertificates
	{
		Guid NodeID { get; }
		RSA RSAKey { get; }
		string AccountWideName { get; }
		RelayNodeType RelayNodeType { get; }
		TNodeIdentityCertificates NodeIdentityCertificates { get; }

		Guid? GetAccountID();
	}
}
