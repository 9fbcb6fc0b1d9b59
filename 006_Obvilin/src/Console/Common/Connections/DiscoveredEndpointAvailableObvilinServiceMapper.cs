/*
 * Keeps two observable slots per node ID: the latest available service and the latest connectable
 * model. The getters create an empty null slot on first request, so callers can subscribe before
 * any value exists. The provide and update methods then fill that same slot, so earlier
 * subscribers see later values. There is one shared Instance per TConnectableModel. Update also
 * reports each call through Changes, and one lock guards both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Linq;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Common.Connections
{
	internal class DiscoveredEndpointAvailableObvilinServiceMapper<TConnectableModel> where TConnectableModel : class
	{
		private readonly object _lock = new object();

		private readonly Dictionary<Guid, MutableCurrentValue<Console.Common.Connections.AvailableObvilinService>> _availableObvilinServicesPerNode = new Dictionary<System.Guid, MutableCurrentValue<AvailableObvilinService>>();

		/// <summary>
		/// OnNext is called while _lock is held, so subscribers to Changes run inside the lock.
		/// </summary>
		private readonly System.Reactive.Subjects.Subject<ChangeNewService> _changes = new System.Reactive.Subjects.Subject<ChangeNewService>();
		public record ChangeNewService(Guid NodeID, AvailableObvilinService AvailableObvilinService);

		public static DiscoveredEndpointAvailableObvilinServiceMapper<TConnectableModel> Instance { get; } = new DiscoveredEndpointAvailableObvilinServiceMapper<TConnectableModel>();
		public IObservable<ChangeNewService> Changes => _changes.AsObservable();

		private readonly Dictionary<Guid, MutableCurrentValue<TConnectableModel>> _mappingToConnectableModels = new Dictionary<System.Guid, MutableCurrentValue<TConnectableModel>>();

		
		/// <summary>
		/// Repeated calls for the same node return the same current value. A call made before
		/// ProvideNewConnectable sees null at first and then receives the later value.
		/// </summary>
		public ICurrentValue<TConnectableModel> GetConnectableModels(Guid nodeID)
		{
			lock (_lock)
			{
				if (_mappingToConnectableModels.TryGetValue(nodeID, out var connectableModels))
				{
					return connectableModels.CurrentValue;
				}
				
				var mutableCurrentValue = new MutableCurrentValue<TConnectableModel>(null);
				
				_mappingToConnectableModels[nodeID] = mutableCurrentValue;
				return mutableCurrentValue.CurrentValue;
			}
		}

		/// <summary>
		/// When no slot exists yet, the new slot starts out holding the given model.
		/// </summary>
		public void ProvideNewConnectable(Guid nodeID, TConnectableModel connectableModel)
		{
			lock (_lock)
			{
				if (_mappingToConnectableModels.TryGetValue(nodeID, out var mutable))
				{
					mutable.Update(connectableModel);
					return;
				}

				var mutableCurrentValue = new MutableCurrentValue<TConnectableModel>(connectableModel);

				_mappingToConnectableModels[nodeID] = mutableCurrentValue;
			}
		}

		public ICurrentValue<AvailableObvilinService> GetAvailableObvilinServices(Guid nodeID)
		{
			lock (_lock)
			{
				if (_availableObvilinServicesPerNode.TryGetValue(nodeID, out var availableObvilinServices))
				{
					return availableObvilinServices.CurrentValue;
				}

				var mutableCurrentValue = new MutableCurrentValue<AvailableObvilinService>(null);

				_availableObvilinServicesPerNode[nodeID] = mutableCurrentValue;
				return mutableCurrentValue.CurrentValue;
			}
		}
		/// <summary>
		/// Publishes a change on every call, even when the service equals the one already stored.
		/// </summary>
		public void Update(Guid nodeID, AvailableObvilinService availableObvilinService)
		{
			lock (_lock)
			{
				if (_availableObvilinServicesPerNode.TryGetValue(nodeID, out var mutable))
				{
					mutable.Update(availableObvilinService);
				}
				else
				{
					var mutableCurrentValue = new MutableCurrentValue<AvailableObvilinService>(availableObvilinService);
					_availableObvilinServicesPerNode[nodeID] = mutableCurrentValue;
				}
				_changes.OnNext(new ChangeNewService(nodeID, availableObvilinService));
			}
		}
	}
}
