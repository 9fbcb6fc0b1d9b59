/*
 * Hosts the local blacklist editor. Once a Universe has been set, ProvideStatus gives the
 * localBlacklist control a Contract that bundles an editor panel model, this settings control and
 * an IP link handler. The nested DataModelImpl caches the entries read from
 * LocalBlacklistRepository and exposes them together with a change stream. Each add, rename or
 * delete writes to the repository and then publishes a
 * BlacklistRecommendationsChangedServiceEvent, both through the Universe publisher and locally
 * through the settings control. Incoming change events, remote or local, reload the whole cache
 * and push true on the stream so that views can re-read AllEntries.
 */
using System;
using System.Linq;
using System.Text;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.Common;
using Obvilin.ProviderInterface;
using System.Reactive.Subjects;

namespace Obvilin.Client.Wpf.UserControls
{
	/// <summary>
	/// Interaction logic for ucLocalBlacklist.xaml
	/// </summary>
	public partial class ucLocalBlacklist : SettingsControlWithUniverse
	{
		/// <summary>
		/// Set by SetUniverse and must be set before ProvideStatus runs. Building the Contract
		/// reads universe.RepositoryFactory, so a null universe would throw there.
		/// </summary>
		private Universe _universe;

		public ucLocalBlacklist()
		{
			InitializeComponent();
		}

		internal override void SetUniverse(Universe universe)
		{
			_universe = universe;
		}

		/// <summary>
		/// Each call builds a fresh Contract, and with it a new SettingsModel and DataModelImpl.
		/// Each of these reloads entries and registers its own set of event listeners.
		/// </summary>
		public override void ProvideStatus()
		{
			localBlacklist.SetContract(new Contract(_universe, this));
		}

		/// <summary>
		/// The LocalBlacklist control reads its dependencies from this object. All three are
		/// created once in the constructor, and the getters return them unchanged.
		/// </summary>
		private class Contract : LocalBlacklist.IContract
		{
            private readonly Universe _universe;
            private readonly SettingsControlWithUniverse _settingsControl;
            private ILocalBlacklistEditorPanelModel _dataModel;
            private readonly IIPLinkHandler _ipLinkHandler;

			public Contract(Universe universe, SettingsControlWithUniverse settingsControl)
			{
				_universe = universe;
			    _settingsControl = settingsControl;
                _dataModel = new SettingsModel(_universe, settingsControl);
                _ipLinkHandler = new Core.UniverseIPLinkHandler(_universe);
			}
            
            public ILocalBlacklistEditorPanelModel EditorPanelModel
            {
                get { return _dataModel; }
            }

            public ISettingsControl SettingsControl
            {
                get { return _settingsControl; }
            }

            public IIPLinkHandler IPLinkHandler
            {
                get { return _ipLinkHandler; }
            }
        }

	    /// <summary>
	    /// Owns the DataModelImpl and gives it the settings control's local event path through
	    /// AnnounceChangeLocally.
	    /// </summary>
	    private class SettingsModel : ILocalBlacklistEditorPanelModel
	    {
	        private Universe _universe;
            private LocalBlacklistRepository _repository;
	        private ILocalBlacklistDataModel _dataModel;
	        private readonly SettingsControlWithUniverse _settingsControl;

            public SettingsModel(Universe universe, SettingsControlWithUniverse settingsControl)
	        {
	            _universe = universe;
	            _settingsControl = settingsControl;
	            _repository = new LocalBlacklistRepository(_universe.RepositoryFactory);
	            // Passing this lets the nested data model call the private AnnounceChangeLocally,
	            // since a nested class can reach private members of its enclosing type.
	            _dataModel = new DataModelImpl(_universe, this);
	        }

	        public ILocalBlacklistDataModel DataModel
	        {
	            get { return _dataModel; }
	        }

            /// <summary>
            /// Local delivery goes through the settings control, not the Universe publisher.
            /// DataModelImpl.AnnounceChange calls this right after the global send.
            /// </summary>
            private void AnnounceChangeLocally(BlacklistRecommendationsChangedServiceEvent evt)
            {
                _settingsControl.SendEventLocal(evt);
            }

	        private class DataModelImpl : ILocalBlacklistDataModel, ILocalBlacklistDataMutation, ILocalServiceEventListener
	        {
	            private readonly Universe _universe;
	            private readonly SettingsModel _settingsModel;
	            private readonly LocalBlacklistRepository _repository;
	            /// <summary>
	            /// Starts as an empty array so AllEntries is never null, although the constructor
	            /// replaces it at once.
	            /// </summary>
	            private RBlacklistEntryModel[] _entryModels = new RBlacklistEntryModel[0];
	            /// <summary>
	            /// Emits true after every reload. The value carries no information; subscribers
	            /// should re-read AllEntries.
	            /// </summary>
	            private readonly Subject<bool> _changesSubject = new Subject<bool>();

	            public DataModelImpl(Universe universe, SettingsModel settingsModel)
	            {
	                _universe = universe;
	                _settingsModel = settingsModel;
	                _repository = new LocalBlacklistRepository(universe.RepositoryFactory);
	                // The cache is filled before any listener is registered, so an event handled
	                // later always replaces an already loaded array.
	                _entryModels = GetInitialEntryModels();

                    UILocalServiceEventCenter.AddLocalServiceEventListener(this);
	                // Remote notifications of the blacklist change type arrive in
	                // ServiceEventHandler. The extra string argument comes from StringResolver.
	                _universe.ServiceEventsSubscriber.SubscribeToEvent(ServiceEventHandler, BlacklistRecommendationsChangedServiceEvent.TYPE, new[] { StringResolver.GetString(2036259095) });
	            }
                
                private RBlacklistEntryModel[] GetInitialEntryModels()
	            {
                    // Each stored range or address becomes one RBlacklistEntryModel that keeps its
                    // repository ID, which is what rename and delete later pass back. For example,
                    // two addresses and one range give a three-element array.
                    return _repository.GetBlacklistRangesAndAddresses()
                        .Select(lsm => new RBlacklistEntryModel((IPRange)lsm.IPRange, lsm.Description, lsm.ID)).ToArray();
	            }

                private void ServiceEventHandler(ServiceEvent[] obj)
                {
                    // A batch may hold events for other providers. The cache is reloaded only when
                    // the batch includes a change for App.BlacklistProviderName; otherwise nothing
                    // happens.
                    if (BlacklistRecommendationsChangedServiceEvent.IsChangeOfThisBlacklistProvider(App.BlacklistProviderName, obj))
                    {
                        _entryModels = GetInitialEntryModels();
                        _changesSubject.OnNext(true);
                    }
                }

                /// <summary>
                /// Applies the same provider test as ServiceEventHandler to a single event wrapped
                /// in an array.
                /// </summary>
                public bool WantsEvent(ServiceEvent serviceEvent)
                {
                    return BlacklistRecommendationsChangedServiceEvent.IsChangeOfThisBlacklistProvider(App.BlacklistProviderName, new[] { serviceEvent });
                }

                /// <summary>
                /// Reloads without any check of its own; the provider test lives in WantsEvent.
                /// </summary>
                public void LocalEventReceived(ServiceEvent serviceEvent)
                {
                    _entryModels = GetInitialEntryModels();
                    _changesSubject.OnNext(true);
                }
                
	            public RBlacklistEntryModel[] AllEntries
	            {
	                get { return _entryModels; }
	            }

                public ILocalBlacklistDataMutation Mutation
                {
                    get { return this; }
                }

	            public IObservable<bool> ChangesObservable
	            {
	                get { return _changesSubject.AsObservable(); }
	            }

	            /// <summary>
	            /// Does not touch _entryModels. The cache changes only when a change event is
	            /// handled.
	            /// </summary>
	            public void RenameEntry(Guid id, IPRange range, string newDescription)
	            {
	                _repository.RenameBlacklistEntry(id, range, newDescription);
	                AnnounceChange();
	            }

	            /// <summary>
	            /// The first tuple item is the entry ID, and the range decides which removal is
	            /// used: a range covering one address goes to RemoveBlacklistAddress, and any wider
	            /// range goes to RemoveBlacklistAddressRange. One announcement follows the whole
	            /// loop, so deleting five entries publishes one event, and an empty array still
	            /// publishes one.
	            /// </summary>
	            public void DeleteEntries(Tuple<Guid, IPRange>[] ids)
	            {
	                foreach (var tup in ids)
	                {
	                    Guid id = tup.Item1;
	                    IPRange range = tup.Item2;
	                    if (range.CoversSingleAddress)
	                    {
                            _repository.RemoveBlacklistAddress(id);
	                    }
	                    else
	                    {
	                        _repository.RemoveBlacklistAddressRange(id);
	                    }
	                }
	                AnnounceChange();
	            }

	            public void AddEntry(IPRange range, string description)
	            {
	                _repository.AddBlacklistEntry(range, description);
	                AnnounceChange();
	            }
	            
	            /// <summary>
	            /// Writes every entry in one repository call and announces once.
	            /// </summary>
	            public void AddEntries(Tuple<IPRange, string>[] entries)
	            {
	                _repository.AddBlacklistEntries(entries);
	                AnnounceChange();
	            }

                // announce globally and locally
                private void AnnounceChange()
                {
                    // The same event object goes to the Universe publisher first and then locally.
                    // It is built with App.BlacklistProviderName, which is the name the provider
                    // test in this class looks for.
                    BlacklistRecommendationsChangedServiceEvent evt = new BlacklistRecommendationsChangedServiceEvent(App.BlacklistProviderName);
                    _universe.ServiceEventsPublisher.SendEvent(evt);
                    _settingsModel.AnnounceChangeLocally(evt);
                }

	            /// <summary>
	            /// Both this class and SettingsModel return the same shared ManualMode value.
	            /// </summary>
	            public CurrentValue<bool> IsManualModeCurrentValue
	            {
                    get { return ManualMode.CurrentIsManualModelValue; }
	            }
	        }

	        public CurrentValue<bool> IsManualModeCurrentValue
	        {
                get { return ManualMode.CurrentIsManualModelValue; }
	        }
	    }
	}
}
