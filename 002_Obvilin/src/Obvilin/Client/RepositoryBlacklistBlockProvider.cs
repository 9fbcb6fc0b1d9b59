/*
 * Feeds a repository-stored blacklist to an IBlacklistListener and keeps it current. SetUniverse
 * must be called before Start, since Start subscribes through the universe and every read builds a
 * repository from it. Start subscribes to BlacklistRecommendationsChanged events and then pushes
 * the full list. Each event naming this provider rereads the whole list and replaces it at the
 * listener. Subclasses supply only the names and which repository to open.
 */
using Obvilin.ClientCommon;
using Obvilin.ProviderInterface;
using System.Linq;
using System.Reactive.Linq;
using Obvilin.Client.Repository;

namespace Obvilin.Client
{
    // Abstracts away a repository from IBlacklistProvider.
    // NOTE - We could have hade the repository implement IBlacklistProvider,
    // and additionally implement
    //   string IBlacklistProvider.FriendlyProviderName { get { return GetType().AssemblyQualifiedName; } }
    abstract class RepositoryBlacklistBlockProvider : IBlacklistBlockProvider, IUniverseActivated
    {        
        private Universe _universe;
        public abstract string ProviderName { get; }
        public abstract string FriendlyProviderName { get; }
        /// <summary>
        /// Called on every read, and the subclasses shown create a new repository each time.
        /// </summary>
        protected abstract IInternalBlacklistRepository GetBlacklistRepository(Universe universe);

        public bool CanRunInEnvironment => true;

        private IBlacklistListener _listener;

        private BlacklistProviderBlockEntry[] ReadBlocksFromDatabase()
        {
            var repo = GetBlacklistRepository(_universe);
            var nfo = repo.GetBlacklistRangesAndAddresses();
            // ToArray snapshots the entries so the listener gets a fixed array rather than a
            // deferred query.
            var ipRangesList = from lei in nfo select new BlacklistProviderBlockEntry(lei.IPRange, lei.Description);
            return ipRangesList.ToArray();
        }

        public void Start(IBlacklistListener listener)
        {
            // The listener is stored before subscribing so an event arriving right away finds it
            // set. Subscribing before the first push means a change during that read triggers
            // another reload.
            _listener = listener;
            _universe.ServiceEventsSubscriber.SubscribeToEvent(HandleBlacklistChange,
                "BlacklistRecommendationsChanged",
                new[] { "DatabaseChangeTotal" });
            UpdateBlacklistBlocks();
        }

        private void HandleBlacklistChange(ServiceEvent[] obj)
        {
            if (BlacklistRecommendationsChangedServiceEvent.IsChangeOfThisBlacklistProvider(ProviderName, obj))
            {
                UpdateBlacklistBlocks();
            }
        }

        private void UpdateBlacklistBlocks()
        {
            var blocks = ReadBlocksFromDatabase();
            _listener.SetBlacklist(blocks);
        }

        public void SetUniverse(Universe universe)
        {
            _universe = universe;
        }
    }


    [Detector(ObvilinDetectorRegistrationAttribute.GlobalBlacklist)]
    class GlobalBlacklistBlockProvider : RepositoryBlacklistBlockProvider
    {
        /// <summary>
        /// Change events are matched against this string in HandleBlacklistChange.
        /// </summary>
        public override string ProviderName => "GlobalBlacklist";
        public override string FriendlyProviderName => "Global blacklist";
        protected override IInternalBlacklistRepository GetBlacklistRepository(Universe universe)
        {
            return new GlobalBlacklistRepository(universe.RepositoryFactory);
        }
    }

    [Detector(ObvilinDetectorRegistrationAttribute.LocalBlacklist)]
    class LocalBlacklistBlockProvider : RepositoryBlacklistBlockProvider
    {
        public override string ProviderName => "LocalBlacklist";
        public override string FriendlyProviderName => "Local blacklist";
        protected override IInternalBlacklistRepository GetBlacklistRepository(Universe universe)
        {
            return new LocalBlacklistRepository(universe.RepositoryFactory);
        }
    }
}
