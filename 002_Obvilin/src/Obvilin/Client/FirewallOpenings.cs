/*
 * Exposes a fixed list of firewall openings as a read-only collection. The static array drops null
 * entries when it is built, and AllFirewallOpenings wraps it so callers can't change the shared
 * array through the returned value.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;

namespace Obvilin.Client
{
    public static class FirewallOpenings
    {
        internal static IEnumerable<FirewallOpening> AllFirewallOpenings
        {
            get { return new ReadOnlyCollection<FirewallOpening>(_firewallOpenings); }
        }

        private static readonly FirewallOpening[] _firewallOpenings = new FirewallOpening[]
        {
        }.Where(o => o != null).ToArray();
    }
}
