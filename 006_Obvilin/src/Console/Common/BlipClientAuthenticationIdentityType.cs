/*
 * Lists the kinds of identity a blip client can authenticate as: loopback, setup, token and
 * account ones.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

using Obvilin.Service.Shared;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Console.Common
{
	public enum BlipClientAuthenticationIdentityType
	{
		Loopback,
		Setup,
		Token,
		ObvilinAccount,
		ObvilinAccountUser
	}
}
