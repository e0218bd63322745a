/*
 * Calls service contract operations by name through reflection on a WCF channel, either directly
 * with Invoke or through the Begin/End pair that Begin starts and OnCallback completes. Unless
 * HandlesFaults is set, every call first writes this client's token, call id, workspace and other
 * headers through Global inside an OperationContextScope. A reply Fault header is turned into a
 * FaultNttException handed to the callback. Channel factories built from a configuration name live
 * in a static dictionary shared by all clients of the same contract type, and Dispose aborts only
 * factories that are not in it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Reflection;
using BrimeRia.Infra.Security.Entities;
using BrimeRia.Infra.ExceptionHandling.Entities;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace BrimeRia.Infra.Communication.Client
{
	public class ObjectClient<TServiceContract> : IDisposable where TServiceContract : class
	{
		/// <summary>
		/// Handler that does nothing, for callers that need to pass a callback but ignore the
		/// result.
		/// </summary>
		public static EventHandler<ClientEventArgs> EmptyCallback = (sender, e) => { return; };

		/// <summary>
		/// Only the thread from the latest Begin in async mode is kept; each such call replaces it.
		/// </summary>
		private Thread WorkerThread;
		/// <summary>
		/// When true, Begin returns at once and the Begin call runs on a new thread.
		/// </summary>
		public bool IsServiceCallsAsyncMode = false;

        #region Fields

		/// <summary>
		/// Static in a generic class, so there is one dictionary per contract type, keyed by
		/// endpoint configuration name.
		/// </summary>
		static Dictionary<string, ChannelFactory<TServiceContract>> factories = new Dictionary<string, ChannelFactory<TServiceContract>>();

		#endregion //Fields

		#region Methods
		
		#region Constructor

		public ObjectClient()
		{
			// No channel is created here, unlike the other constructors: a derived client sets
			// ChannelFactory, and the first call creates the channel.
			ChannelFactory = new ChannelFactory<TServiceContract>();			
			Initialize();
		}

		/// <summary>
		/// The factory is built for this client alone and gets ReplyFaultBehavior here; the channel
		/// is created at once.
		/// </summary>
		public ObjectClient(Binding binding, EndpointAddress address)
		{
			ChannelFactory = new ChannelFactory<TServiceContract>(binding, address);
			ChannelFactory.Endpoint.Behaviors.Add(new ReplyFaultBehavior());
			Channel = ChannelFactory.CreateChannel();
			Initialize();
		}

		/// <summary>
		/// The factory may be shared with other clients; it got its ReplyFaultBehavior once, when
		/// it was first cached.
		/// </summary>
		public ObjectClient(string endpointConfigurationName)
		{
			ChannelFactory = GetChannelFactory(endpointConfigurationName);
			Channel = ChannelFactory.CreateChannel();
			Initialize();
		}

		[Obsolete]
		public ObjectClient(string endpointConfigurationName, EndpointAddress address)
		{
			ChannelFactory = new ChannelFactory<TServiceContract>(endpointConfigurationName, address);
			ChannelFactory.Endpoint.Behaviors.Add(new ReplyFaultBehavior());
			Channel = ChannelFactory.CreateChannel();
			Initialize();
		}

		[Obsolete]
		public ObjectClient(string endpointConfigurationName, string uri) : this(endpointConfigurationName, new EndpointAddress(uri)) { }
		
		#endregion //Constructor

		#region Properties

		/// <summary>
		/// Null until a constructor or the first call creates it; InternalBegin and Invoke create
		/// it again if Dispose has cleared it.
		/// </summary>
		TServiceContract Channel { get; set; }

         /// <summary>
         /// Set true by Initialize; when false, OnCallback still ends the call but does not raise
         /// the callback.
         /// </summary>
         public bool IsCallbackAlive { get; set; }

		Type ContractType { get; set; }

		/// <summary>
		/// When false, the client writes its headers on each call and reads a reply Fault into an
		/// exception.
		/// </summary>
		public bool HandlesFaults { get; set; }

		public UserToken Token { get; set; }

		/// <summary>
		/// Guid.Empty means each call gets a new id from SetHeaders.
		/// </summary>
		public Guid CallID { get; set; }

		public Guid WorkspaceID { get; set; }

		public string InternalSessionToken { get; set; }

		public bool IsCompressionEnabled { get; set; }

		/// <summary>
		/// InternalBegin sends the recent entity only when this is true, the id is set and the
		/// family code is non-empty, then clears it.
		/// </summary>
		public bool AddToRecent { get; set; }

		public Guid RecentEntityID { get; set; }

		public string RecentEntityFamilyCode { get; set; }

        public ChannelFactory<TServiceContract> ChannelFactory { get; protected set; }

		public EndpointAddress Address 
		{
			get
			{
				if (ChannelFactory == null || ChannelFactory.Endpoint == null) return null; 
				return ChannelFactory.Endpoint.Address;
			}
		}

		public Binding Binding 
		{
			get
			{
				if (ChannelFactory == null || ChannelFactory.Endpoint == null) return null; 
				return ChannelFactory.Endpoint.Binding;
			}
		}

		public object State { get; set; }
		#endregion //Properties		

		#region Initialize
		/// <summary>
		/// Completion callback passed to every Begin call; it ends the call by reflecting on "End"
		/// plus the method name, e.g. EndGetUser(result).
		/// </summary>
		private void OnCallback(IAsyncResult result)
		{
			ObjectClientState tempState = result.AsyncState as ObjectClientState;
			// Any other async state carries nothing to complete, so the call is dropped.
			if (tempState == null)
				return;
			
			// The scope makes OperationContext.Current refer to this channel, so the reply headers
			// can be read from it.
			using (OperationContextScope operationContext = new OperationContextScope((IContextChannel)Channel))
			{
				if (!HandlesFaults)
				{
					SetHeaders(tempState.MethodName);
				}

				Exception ex = null;
				object res = null;
				try
				{					
					res = ContractType.InvokeMember("End" + tempState.MethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, Channel, new object[] { result });

					if (!HandlesFaults)
					{
						// A fault in the reply headers wins; otherwise tempState.Fault, inherited
						// from ReplyFault, is used, the same object InternalBegin stored in the
						// outgoing message properties.
						FaultNtt fault = Global.GetFault(OperationContext.Current) ?? tempState.Fault;
						if (fault != null)
							ex = new FaultNttException(fault);
					}
				}
				catch (TargetInvocationException tiEx)
				{
					// Reflection wraps what End threw; the inner exception is what the service
					// call raised.
					ex = tiEx.InnerException ?? tiEx;
				}
				catch (Exception e)
				{
					ex = e;
				}
				
				// Result and exception travel together, so the callback learns of a failure
				// through ClientEventArgs.GetResult.
				if (tempState.Callback != null && this.IsCallbackAlive)
					tempState.Callback(this, new ClientEventArgs() { Result = res, UserState = tempState.UserState, Exception = ex });
			}
		}

		/// <summary>
		/// Writes into OperationContext.Current, so it must run inside an OperationContextScope on
		/// the channel; each Global setter replaces an earlier header of the same name.
		/// </summary>
		private void SetHeaders(string methodName)
		{
			Global.SetNoFaultHandling(OperationContext.Current);
			Global.SetToken(Token, OperationContext.Current);
			Global.SetIsZipped(IsCompressionEnabled, OperationContext.Current);
			Global.SetMethodName(methodName, OperationContext.Current);
		    if (!String.IsNullOrEmpty(InternalSessionToken))
		        Global.SetInternalSessionToken(InternalSessionToken, OperationContext.Current);
			// With CallID left at Guid.Empty, two calls send two different ids; once set, every
			// call sends the same one.
			if (CallID == Guid.Empty)
				Global.SetCallId(Guid.NewGuid(), OperationContext.Current);
			else
				Global.SetCallId(CallID, OperationContext.Current);
			Global.SetWorkspaceId(WorkspaceID, OperationContext.Current);
            Global.SetCallTime(DateTime.UtcNow, OperationContext.Current);
		}

		private void Initialize()
		{
            this.ContractType = typeof(TServiceContract);
            this.IsCallbackAlive = true;
		}
		#endregion //Initialize

		#region IDisposable Members

		public void Dispose()
		{
			// The channel is disposed, and the factory too unless GetChannelFactory cached it to
			// be shared.
			var disposableChannel = Channel as IDisposable;
			if (disposableChannel != null)
			{
				disposableChannel.Dispose();
				Channel = null;
			}
			// Factories from the binding or obsolete constructors are not in the dictionary and
			// are aborted here.
			lock (factories)
				if (!factories.ContainsValue(ChannelFactory))
					ChannelFactory.Abort();
		}
		#endregion

		#region Invokation

		public void Begin(string methodName, object state, params object[] parameterArray)
		{
			Begin(methodName, null, state, parameterArray);
		}

		/// <summary>
		/// With no callback, OnCallback still ends the call, but nothing hears of the result.
		/// </summary>
		public void Begin(string methodName, EventHandler<ClientEventArgs> callback, object state, params object[] parameterArray)
		{
			if (IsServiceCallsAsyncMode)
			{
				InvokationParameters InParam = new InvokationParameters { MethodName = methodName, Callback = callback, State = state, Parameters = parameterArray };
				WorkerThread = new Thread(new ParameterizedThreadStart(InternalBegin));				
				WorkerThread.Start(InParam);
			}
			else
			{
				InternalBegin(methodName, callback, state, parameterArray);
			}
		}

		/// <summary>
		/// Thread entry point; ParameterizedThreadStart hands over a single object, so Begin packs
		/// its arguments into InvokationParameters.
		/// </summary>
		private void InternalBegin(object invokeParams)
		{
			InvokationParameters InParam = (InvokationParameters)invokeParams;
			InternalBegin(InParam.MethodName, InParam.Callback, InParam.State, InParam.Parameters);
		}

		/// <summary>
		/// Appends the AsyncCallback and the state that the Begin pattern takes as its last two
		/// arguments; e.g. ("GetUser", cb, s, [id]) becomes BeginGetUser(id, OnCallback,
		/// ObjectClientState).
		/// </summary>
		private object[] InternalBegin(string methodName, EventHandler<ClientEventArgs> callback, object state, object[] parameterArray)
		{
			if (parameterArray != null)
				Array.Resize(ref parameterArray, parameterArray.Length + 2);
			else
				parameterArray = new object[2];

			parameterArray[parameterArray.Length - 1] = new ObjectClientState { Callback = callback, MethodName = methodName, UserState = state };
			parameterArray[parameterArray.Length - 2] = new AsyncCallback(OnCallback);

			if (Channel == null)
				Channel = ChannelFactory.CreateChannel();
			using (OperationContextScope operationContext = new OperationContextScope((IContextChannel)Channel))
			{
				if (!HandlesFaults)
				{
					SetHeaders(methodName);
					// Puts the state object in the outgoing message properties under
					// ReplyFaultBehavior.PropertyName, where the behavior can reach it for this
					// call.
					OperationContext.Current.OutgoingMessageProperties[ReplyFaultBehavior.PropertyName] = parameterArray[parameterArray.Length - 1];
				}
				
				if (AddToRecent && RecentEntityID != Guid.Empty && !string.IsNullOrEmpty(RecentEntityFamilyCode))
				{
					Global.SetRecentEntity(RecentEntityID, RecentEntityFamilyCode, OperationContext.Current);
					AddToRecent = false; //Solo en la primera invocación
				}

				// The contract must declare "Begin" plus the method name with a matching parameter
				// list, or InvokeMember throws.
				ContractType.InvokeMember("Begin" + methodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, Channel, parameterArray);								
			}
			

			return parameterArray;
		}

		/// <summary>
		/// Sincronica
		/// </summary>
		public object Invoke(string methodName, params object[] parameterArray)
		{
			// A null parameter list is sent as no arguments rather than passed to InvokeMember.
			if (parameterArray == null) parameterArray = new object[0];

			if (Channel == null)
				Channel = ChannelFactory.CreateChannel();
			using (OperationContextScope operationContext = new OperationContextScope((IContextChannel)Channel))
			{
				if (!HandlesFaults)
				{
					SetHeaders(methodName);
				}

				try
				{
					// The name is used as given, with no Begin/End prefix, and the call blocks
					// until the reply.
					return ContractType.InvokeMember(methodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, Channel, parameterArray);
				} 
				catch (TargetInvocationException tiEx)
				{
					// Callers see the exception the operation threw instead of the reflection
					// wrapper.
					if (tiEx.InnerException != null)
						throw tiEx.InnerException;
				
					throw;
				}
			}
		}

		#endregion

		#region Private methods

		private ChannelFactory<TServiceContract> GetChannelFactory(string configurationName)
		{
			// Every read is under the lock too, as a Dictionary cannot be read while another
			// thread adds to it.
			lock (factories)
			{
				if (!factories.ContainsKey(configurationName))
				{
					var cf = new ChannelFactory<TServiceContract>(configurationName);
					// The behavior is added only when the factory is created, so a shared factory
					// never gets it twice.
					cf.Endpoint.Behaviors.Add(new ReplyFaultBehavior());
					factories.Add(configurationName, cf);
					return cf;
				}

				return factories[configurationName];
			}
		}
		#endregion

		#endregion //Methods

		#region Classes

		/// <summary>
		/// Travels with an async call as its state, carrying the caller's callback, the operation
		/// name and user state, plus the Fault field from ReplyFault.
		/// </summary>
		class ObjectClientState : ReplyFault
		{
			public EventHandler<ClientEventArgs> Callback { get; set; }
			public string MethodName { get; set; }
			public object UserState { get; set; }
		}

		#endregion
	}

	/// <summary>
	/// Holds Begin's arguments as one object so they can be passed to the worker thread.
	/// </summary>
	class InvokationParameters
	{
		public string MethodName { get; set; }
		public EventHandler<ClientEventArgs> Callback { get; set; }
		public object State { get; set; }
		public object[] Parameters { get; set; }
	}
}
