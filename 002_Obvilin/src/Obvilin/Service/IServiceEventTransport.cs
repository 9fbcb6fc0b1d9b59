/*
 * WCF service contract through which events, client introductions and keep-alives are sent one
 * way, so callers do not wait for a reply.
 */
using System.ServiceModel;
using System.Threading.Tasks.Dataflow;

namespace Obvilin.Service
{
	[ServiceContract]
	public interface IServiceEventTransport
	{
		/// <summary>
		/// Event payloads use the NetDataContractSerializer, which embeds CLR type information.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		[UseNetDataContractSerializer]
		void EventOccurred(Obvilin.Client.ServiceEvent serviceEvent);

		[UseNetDataContractSerializer]
		[OperationContract(IsOneWay = true)]
		void ManyEventsOccurred(Obvilin.Client.ServiceEvent[] serviceEvents);

		[OperationContract(IsOneWay = true)]
		void IntroduceClient(string endpointURL);

		[OperationContract(IsOneWay = true)]
		void KeepAlive();
	}
}
