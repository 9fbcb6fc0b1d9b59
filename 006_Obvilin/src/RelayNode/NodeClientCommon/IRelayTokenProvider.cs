/*
 * Supplies a relay token asynchronously as bytes, and signals through an observable of Unit when
 * reauthentication should happen.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Sodium;
using Obvilin.Backend.Client;
using Obvilin.Core.Common;
using Obvilin.RelayNodeCommon;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Reactive;

namespace Obvilin.RelayNode.NodeClientCommon
{
	internal interface IRelayTokenProvider
	{
		Task<byte[]> TryGetToken();
		IObservable<Unit> ShouldReauthenticate { get; }
	}
}
