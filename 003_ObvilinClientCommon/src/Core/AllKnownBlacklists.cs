/*
 * Builds a table of blacklist provider metadata keyed by provider name, once per process, and
 * answers lookups from it. On first access to _metadatas, DiscoverInformation scans this assembly
 * and the entry assembly for concrete classes that carry DetectorAttribute and implement
 * IBlacklistBlockProvider. It creates one instance of each through its parameterless constructor
 * and copies that instance's names and CanRunInEnvironment flag into a BlacklistMetadata. Entries
 * from KnownDynamicBlacklists are added after these, and both lookup methods read the resulting
 * cached collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obvilin.Client;
using Obvilin.ProviderInterface;

namespace Obvilin.ClientCommon.Core
{
    class AllKnownBlacklists
    {
        // Lazy needed because the Assembly may not be loaded yet at the time it's needed, in the 
        // Obvilin system tray application.
        private static readonly Lazy<BlacklistMetadataCollection> _metadatas =
            new Lazy<BlacklistMetadataCollection>(DiscoverInformation);

        public static Tuple<BlacklistMetadata, BlacklistProviderInfoModel, string>[] KnownDynamicBlacklists {
            get {
                return null;
            }
        }

        static BlacklistMetadataCollection DiscoverInformation()
        {
            var assemblies = new[]
            {
                typeof(AllKnownBlacklists).Assembly, // needed, in case no types are loaded via the Manager
                Assembly.GetEntryAssembly(), // needed, for assemblies that may contain Plugins (involved the "Obvilin Spy" console)
            };
            var blacklistDetectorInterface = typeof(IBlacklistBlockProvider);

            // Activator.CreateInstance throws for a matched type without a public parameterless
            // constructor. That exception surfaces from the first _metadatas.Value access, and
            // Lazy caches it for later accesses too.
            var allDiscoveredBlacklistProviders =
                ( from a in assemblies
                      from type in a.GetTypes()
                      where type.IsClass && !type.IsAbstract
                      where type.GetCustomAttributes(typeof(DetectorAttribute), false).Any()

                      where blacklistDetectorInterface.IsAssignableFrom(type)

                  select new { type, instance = (IBlacklistBlockProvider)Activator.CreateInstance(type) }
                  ).Distinct().ToArray();

            var knownDynamicBlacklists = KnownDynamicBlacklists;

            // Convert all above into a list of magic class instances!
            var metadatas = 
                from x in allDiscoveredBlacklistProviders
                    let instance = x.instance
                where instance != null
                select new BlacklistMetadata(instance.FriendlyProviderName, instance.ProviderName, instance.CanRunInEnvironment);

            // Add overwrites by ProviderName, so when two entries share a name the one added last
            // wins. Dynamic entries are added after the discovered ones, so they replace them.
            var metadataCollection = new BlacklistMetadataCollection();
            foreach (var metadata in metadatas)
            {
                metadataCollection.Add(metadata);
            }
            if (knownDynamicBlacklists != null)
            {
                foreach (var dynamicBlacklist in knownDynamicBlacklists)
                {
                    metadataCollection.Add(dynamicBlacklist.Item1);
                }
            }

            return metadataCollection;
        }
  
        public static Dictionary<string, BlacklistMetadata> GetAllMetadataByProviderName()
        {
            // Returns a copy, so callers can change their dictionary without altering the shared
            // cached one.
            return new Dictionary<string, BlacklistMetadata>(_metadatas.Value.MetadatasByProviderName);
        }

        public static BlacklistMetadata GetProviderByName(string providerName)
        {
            var dict = _metadatas.Value.MetadatasByProviderName;
            BlacklistMetadata result;
            // Unknown names yield null instead of throwing; a null providerName still makes
            // Dictionary throw ArgumentNullException.
            if (!dict.TryGetValue(providerName, out result))
            {
                result = null;
            }
            return result;
        }

        public class BlacklistMetadata
        {
            private readonly bool _canRunInEnvironment;
            private readonly string _friendlyName;
            private readonly string _providerName;

            public BlacklistMetadata(string friendlyName, string providerName, bool canRunInEnvironment)
            {
                _friendlyName = friendlyName;
                _providerName = providerName;
                _canRunInEnvironment = canRunInEnvironment;
            }

            public bool CanRunInEnvironment { get { return _canRunInEnvironment; } }
            public string ProviderName { get { return _providerName; } }
            public string FriendlyName { get { return _friendlyName; } }
        }

        /// <summary>
        /// Keeps one metadata per provider name. Being private, its dictionary reaches outside code
        /// only through the copy or the single lookup above.
        /// </summary>
        private class BlacklistMetadataCollection
        {
            private readonly Dictionary<string, BlacklistMetadata> _metadatasByProviderName = new Dictionary<string, BlacklistMetadata>();

            public void Add(BlacklistMetadata blacklistMetadata)
            {
                _metadatasByProviderName[blacklistMetadata.ProviderName] = blacklistMetadata;
            }

            public Dictionary<string, BlacklistMetadata> MetadatasByProviderName
            {
                get { return _metadatasByProviderName; }
            }
        }
    }
}
