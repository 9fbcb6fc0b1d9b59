/*
 * Supplies the directory server address, wrapped in a URLCombiner, through
 * IObvilinNetworkEnvironment; the constructor is the only place it is set.
 */
using Microsoft.Extensions.Http;
using System.Net.Http;
using System.Reactive.Linq;
using DynamicData;
using System.Reactive;
using Obvilin.Service.Shared;
using Obvilin.BlipData.Common;

namespace Obvilin.Backend.Client {
    internal class ObvilinRealNetworkEnvironment : IObvilinNetworkEnvironment {

        public ObvilinRealNetworkEnvironment(string directoryServer) {
            DirectoryServer = new URLCombiner(directoryServer);
        }

        public URLCombiner DirectoryServer { get; }

    }

}
