/*
 * Hosts the local whitelist editor, wired like the blacklist editor. SetUniverse must precede
 * ProvideStatus, which gives the localWhitelist control a Contract holding a SettingsModel, this
 * control and an IP link handler. DataModelImpl keeps two cached arrays: entries built from the
 * machine's own IP addresses and entries stored in WhitelistRepository. AllEntries returns both,
 * with the interface entries first. Network address changes rebuild the interface list, whitelist
 * change events reload the stored entries, and each rebuild pushes true on ChangesObservable.
 * Mutations write to the repository and publish a DatabaseChangeServiceEvent of the whitelist
 * type, both globally and locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using System.ComponentModel;
using Obvilin.ProviderInterface;


namespace Obvilin.Client.Wpf.UserControls
{
	/// <summary>
	/// Interaction logic for ucLocalWhitelist.xaml
	/// </summary>
	public partial class ucLocalWhitelist : SettingsControlWithUniverse
	{
		/// <summary>
		/// Must be set before ProvideStatus, because building the Contract reads
		/// universe.RepositoryFactory.
		/// </summary>
		private Universe _universe;

		public ucLocalWhitelist()
		{
			InitializeComponent();
		}
        
		internal override void SetUniverse(Universe universe)
		{
			_universe = universe;
		}

		/// <summary>
		/// A new Contract on each call means a new data model with its own subscriptions, including
		/// another NetworkAddressChanged handler.
		/// </summary>
		public override void ProvideStatus()
		{
			localWhitelist.SetContract(new Contract(_universe, this));
		}

	    /// <summary>
	    /// The LocalWhitelist control reads its dependencies from this object. Each one is created
	    /// once in the constructor.
	    /// </summary>
	    private class Contract : LocalWhitelist.IContract
	    {
            private readonly Universe _universe;
            private readonly SettingsControlWithUniverse _settingsControl;
            private ILocalWhitelistEditorPanelModel _dataModel;
            private readonly IIPLinkHandler _ipLinkHandler;

            public Contract(Universe universe, SettingsControlWithUniverse settingsControl)
	        {
	            _universe = universe;
	            _settingsControl = settingsControl;
	            _dataModel = new SettingsModel(_universe, settingsControl);
	            _ipLinkHandler = new Core.UniverseIPLinkHandler(_universe);
	        }
            
            public ILocalWhitelistEditorPanelModel EditorPanelModel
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
	    /// Owns the DataModelImpl and gives it the local event path through AnnounceChangeLocally.
	    /// </summary>
	    private class SettingsModel : ILocalWhitelistEditorPanelModel
	    {
	        private Universe _universe;
            /// <summary>
            /// Typed as the IWhitelistRepository interface and constructed as WhitelistRepository.
            /// </summary>
            private IWhitelistRepository _repository;
            private ILocalWhitelistDataModel _dataModel;
	        private readonly SettingsControlWithUniverse _settingsControl;

            public SettingsModel(Universe universe, SettingsControlWithUniverse settingsControl)
	        {
	            _universe = universe;
	            _settingsControl = settingsControl;
	            _repository = new WhitelistRepository(_universe.RepositoryFactory);
	            _dataModel = new DataModelImpl(_universe, this);
	        }

	        public ILocalWhitelistDataModel DataModel
	        {
	            get { return _dataModel; }
	        }

            /// <summary>
            /// Sends the event through the settings control rather than the Universe publisher.
            /// DataModelImpl.AnnounceChange calls this after the global send.
            /// </summary>
            private void AnnounceChangeLocally(DatabaseChangeServiceEvent evt)
            {
                _settingsControl.SendEventLocal(evt);
            }

	        public CurrentValue<bool> IsManualModeCurrentValue
	        {
                get { return ManualMode.CurrentIsManualModelValue; }
	        }

	        private class DataModelImpl : ILocalWhitelistDataModel, ILocalWhitelistDataMutation, ILocalServiceEventListener
	        {
	            private readonly Universe _universe;
	            private readonly SettingsModel _settingsModel;
	            private readonly IWhitelistRepository _repository;
                /// <summary>
                /// Holds the addresses of this machine's network interfaces. The list is built on
                /// construction and rebuilt when the system reports an address change, and it is
                /// never written to the repository.
                /// </summary>
                private RWhitelistEntryModel[] _networkInterfaceModels = new RWhitelistEntryModel[0];
                /// <summary>
                /// Holds the stored entries. Starting as an empty array means the concatenation in
                /// AllEntries never meets null.
                /// </summary>
                private RWhitelistEntryModel[] _entryModels = new RWhitelistEntryModel[0];
	            private readonly Subject<bool> _changesSubject = new Subject<bool>();

	            public DataModelImpl(Universe universe, SettingsModel settingsModel)
	            {
	                _universe = universe;
	                _settingsModel = settingsModel;

	                // Interface entries come from the operating system, so they need no
	                // repository.
	                var initialSysNetIfaces = GetInitialSystemNetworkInterfaces();
                    _networkInterfaceModels = initialSysNetIfaces;
                    
	                _repository = new WhitelistRepository(universe.RepositoryFactory);
	                _entryModels = GetInitialEntryModels();

                    UILocalServiceEventCenter.AddLocalServiceEventListener(this);
                    // Remote whitelist database changes arrive in ServiceEventHandler. The second
                    // argument is the StringResolver string that WantsEvent also accepts.
                    _universe.ServiceEventsSubscriber.SubscribeToEvent(ServiceEventHandler, ServiceEventTypes.DatabaseChangeWhitelist, new[] { StringResolver.GetString(2036259095) });
                    
                    // NetworkChange.NetworkAddressChanged is a static event, so the system raises
                    // this handler on its own, and the event keeps a reference to this instance.
                    NetworkChange.NetworkAddressChanged += NetworkChangeOnNetworkAddressChanged;
	            }

                private RWhitelistEntryModel[] GetInitialSystemNetworkInterfaces()
	            {
                    List<RWhitelistEntryModel> result = new List<RWhitelistEntryModel>();
                    var localIPsWithNetIfaces = LocalIPs.GetLocalIPsAndNetworkInterface();
                    foreach (var ipAndNetIface in localIPsWithNetIfaces.GroupBy(t => t.Item1.ToString()))
                    {
                        var ip = ipAndNetIface.First().Item1;
                        // Distinct uses default equality, so the same interface object listed
                        // twice for one address is named once.
                        var netIfaces = ipAndNetIface.Select(t => t.Item2).Distinct().ToArray();
                        
                        result.Add(new RWhitelistEntryModel(
                            new IPSingle(ip), 
                            LocalIPs.IsLoopbackAddress(ip) ? Translator.T(@"Loopback") : String.Join(@", ", netIfaces.Select(ni => ni== null ? "?" : ni.Name + @" (" + ni.Description + @")")), 
                            true
                        ));
                    }
                    return result.ToArray();
	            }
	            
                /// <summary>
                /// Rebuilds only the interface list and leaves stored entries as they are, then
                /// notifies subscribers as for any other change.
                /// </summary>
                void NetworkChangeOnNetworkAddressChanged(object sender, EventArgs e)
                {
                    var initialSysNetIfaces = GetInitialSystemNetworkInterfaces();
                    _networkInterfaceModels = initialSysNetIfaces;
                    _changesSubject.OnNext(true);
                }

                private RWhitelistEntryModel[] GetInitialEntryModels()
	            {
                    return _repository.GetAllWhitelistRanges();
	            }

                /// <summary>
                /// Unlike the blacklist handler, this applies no filter: any batch delivered by the
                /// subscription reloads the stored entries.
                /// </summary>
                private void ServiceEventHandler(ServiceEvent[] obj)
                {
                    _entryModels = GetInitialEntryModels();
                    _changesSubject.OnNext(true);
                }

                /// <summary>
                /// Accepts the whitelist database change type or the StringResolver string; any
                /// other event type is declined.
                /// </summary>
                public bool WantsEvent(ServiceEvent serviceEvent)
                {
                    return serviceEvent.ServiceEventType == ServiceEventTypes.DatabaseChangeWhitelist ||
                        serviceEvent.ServiceEventType == StringResolver.GetString(2036259095);
                }

                public void LocalEventReceived(ServiceEvent serviceEvent)
                {
                    _entryModels = GetInitialEntryModels();
                    _changesSubject.OnNext(true);
                }
                
	            public RWhitelistEntryModel[] AllEntries
	            {
	                // Recomputed on every read, so each call returns a new array. For example, two
	                // interface addresses and three stored entries give five elements, with the
	                // interface entries first.
	                get { return _networkInterfaceModels.Concat(_entryModels).ToArray(); }
	            }

                public ILocalWhitelistDataMutation Mutation
                {
                    get { return this; }
                }

	            public IObservable<bool> ChangesObservable
	            {
	                get { return _changesSubject.AsObservable(); }
	            }

	            /// <summary>
	            /// Only writes and announces; _entryModels changes only when a change event is
	            /// handled.
	            /// </summary>
	            public void RenameEntry(Guid id, IPRange range, string newDescription)
	            {
	                _repository.RenameWhitelistEntry(id, range, newDescription);
	                AnnounceChange();
	            }

	            /// <summary>
	            /// The range chooses the removal call: a single address goes to
	            /// RemoveWhitelistAddress, and anything wider goes to RemoveWhitelistAddressRange.
	            /// One announcement follows the loop, even for an empty array.
	            /// </summary>
	            public void DeleteEntries(Tuple<Guid, IPRange>[] ids)
	            {
	                foreach (var tup in ids)
	                {
	                    Guid id = tup.Item1;
	                    IPRange range = tup.Item2;
	                    if (range.CoversSingleAddress)
	                    {
                            _repository.RemoveWhitelistAddress(id);
	                    }
	                    else
	                    {
	                        _repository.RemoveWhitelistAddressRange(id);
	                    }
	                }
	                AnnounceChange();
	            }

	            /// <summary>
	            /// Stores one range; this model offers no bulk add.
	            /// </summary>
	            public void AddEntry(IPRange range, string description)
	            {
	                _repository.AddIPRange(range, description);
	                AnnounceChange();
	            }

                // announce globally and locally
	            private void AnnounceChange()
	            {
	                // Uses DatabaseChangeWhitelist, the same type this model subscribes to and
	                // accepts in WantsEvent.
	                DatabaseChangeServiceEvent evt = new DatabaseChangeServiceEvent(ServiceEventTypes.DatabaseChangeWhitelist);
	                _universe.ServiceEventsPublisher.SendEvent(evt);
                    _settingsModel.AnnounceChangeLocally(evt);
	            }
                
	            /// <summary>
	            /// Returns the same shared ManualMode value as SettingsModel.
	            /// </summary>
	            public CurrentValue<bool> IsManualModeCurrentValue
	            {
                    get { return ManualMode.CurrentIsManualModelValue; }
	            }
	        }
	    }
	}
}
