using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using BrimeRia.Infra.ExceptionHandling.Entities;

namespace BrimeRia.Infra.Communication.Client
{
	/// <summary>
	/// The Fault header of the reply to one Begin call. Mono's WCF client does not expose a reply's
	/// headers through OperationContext, so ObjectClient falls back to this.
	/// </summary>
	internal class ReplyFault
	{
		FaultNtt fault;
		Exception error;

		/// <summary>
		/// Throws, as Global.GetFault would, when the header could not be read (e.g. a duplicate).
		/// </summary>
		public FaultNtt Fault
		{
			get
			{
				if (error != null)
					throw error;
				return fault;
			}
		}

		internal void Read(MessageHeaders headers)
		{
			try
			{
				fault = Global.GetHeaderValue<FaultNtt>(headers, Global.HeaderNames.Fault, Global.FaultHandlingNS);
			}
			catch (Exception e)
			{
				error = e;
			}
		}
	}

	/// <summary>
	/// Reads the reply's Fault header into the ReplyFault that the request carries as the message
	/// property PropertyName. Must be added to a factory's endpoint before the factory opens.
	/// </summary>
	internal class ReplyFaultBehavior : IEndpointBehavior, IClientMessageInspector
	{
		public const string PropertyName = "BrimeRia.ReplyFault";

		public object BeforeSendRequest(ref Message request, IClientChannel channel)
		{
			object state;
			request.Properties.TryGetValue(PropertyName, out state);
			return state as ReplyFault;
		}

		public void AfterReceiveReply(ref Message reply, object correlationState)
		{
			ReplyFault state = correlationState as ReplyFault;
			if (state != null)
				state.Read(reply.Headers);
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			clientRuntime.MessageInspectors.Add(this);
		}

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

		public void Validate(ServiceEndpoint endpoint) { }
	}
}
