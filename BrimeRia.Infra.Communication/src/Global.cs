/*
 * Reads and writes the custom SOAP headers that go with each service call, through WCF's
 * OperationContext and MessageHeaders. Setters write to outgoing headers and getters read incoming
 * ones, each header found by its name and namespace. Most setters first remove any header with the
 * same name and namespace, so a message carries one copy; SetFault and SetRecentEntity only add.
 * Getters give a default when the header is absent: false, Guid.Empty, string.Empty,
 * DateTime.MinValue or null. ObjectClient.SetHeaders calls the setters before each call, and the
 * service side reads the same names back.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel;
using BrimeRia.Infra.Security.Entities;
using BrimeRia.Infra.ExceptionHandling.Entities;

namespace BrimeRia.Infra.Communication
{
	public static class Global
	{
		public enum FaultHandling { None, Simple, FullContract };
		/// <summary>
		/// Header local names; each pairs with a namespace below, and a reader must use the same
		/// pair as the writer.
		/// </summary>
		public struct HeaderNames
		{
			public const string Fault = "Fault";
			public const string NoFaultHandling = "NoFaultHandling";
			public const string UserToken = "UserToken";
			public const string IsZipped = "IsZipped";
			public const string MethodName = "MethodName";
			public const string ID = "ID";
			public const string FamilyCode = "FamilyCode";
			public const string CallId = "CallId";
			public const string WorkspaceId = "WorkspaceId";
            public static string CallDate = "CallDate";
		    public static string InternalSessionToken = "InternalSessionToken";
		}
		/// <summary>
		/// Also the namespace of the NoFaultHandling, Fault, ID and FamilyCode headers.
		/// </summary>
		public const string FaultHandlingNS = "urn:Silverlight-FaultHandler";
		public const string IsZippedNS = "urn:BrimeRia.ZIP";
		public const string MethodNameNS = "urn:BrimeRia.MethodName";
		public const string CallIdNS = "urn:BrimeRia.CallId";
		public const string WorkspaceNS = "urn:BrimeRia.WorkspaceId";
		public const string CallDateNS = "urn:BrimeRia.CallDate";
	    public const string InternalSessionTokenNS = "urn:BrimeRia.InternalSessionToken";

		/// <summary>
		/// False when the message has no IsZipped header; the literal name equals
		/// HeaderNames.IsZipped.
		/// </summary>
		public static bool IsZippedHeader(Message message)
		{
			return GetHeaderValue<bool>(message.Headers, "IsZipped", IsZippedNS);
		}

		/// <summary>
		/// A null context gives the default, e.g. false or null.
		/// </summary>
		public static T GetHeaderValue<T>(OperationContext context, string headerName, string headerNamespace)
		{
			if (context == null) return default(T);
			
			return GetHeaderValue<T>(context.IncomingMessageHeaders, headerName, headerNamespace);
		}

		public static T GetHeaderValue<T>(MessageHeaders messageHeaders, string headerName, string headerNamespace)
		{
			if (messageHeaders == null) return default(T);
			
			// FindHeader gives a negative index when no header has this name and namespace.
			int index = messageHeaders.FindHeader(headerName, headerNamespace);
			if (index >= 0)
				return messageHeaders.GetHeader<T>(index);
			
			return default(T);
		}

		/// <summary>
		/// The flag is set on the original first so the copy carries it; the target is cleared so
		/// its old headers are not kept, and it then takes the original's Action.
		/// </summary>
		public static void CopyHeaders(Message originalMessage, bool toCompress, Message targetMessage)
		{
			SetIsZipped(toCompress, originalMessage.Headers);
			targetMessage.Headers.Clear();
			targetMessage.Headers.CopyHeadersFrom(originalMessage);
			targetMessage.Headers.Action = originalMessage.Headers.Action;
		}

		public static void SetIsZipped(bool isZipped, OperationContext Context)
		{
			SetIsZipped(isZipped, Context.OutgoingMessageHeaders);
		}
		public static void SetIsZipped(bool isZipped, MessageHeaders headers)
		{
			int index = headers.FindHeader(HeaderNames.IsZipped, IsZippedNS);
			if (index >= 0)
				headers.RemoveAt(index);

			headers.Add(MessageHeader.CreateHeader(HeaderNames.IsZipped, IsZippedNS, isZipped));
		}
		/// <summary>
		/// False when absent, true only if the header is present and true.
		/// </summary>
		public static bool GetIsZipped(OperationContext Context)
		{
			int index = Context.IncomingMessageHeaders.FindHeader(HeaderNames.IsZipped, IsZippedNS);
			return index >= 0 && Context.IncomingMessageHeaders.GetHeader<bool>(index);
		}
		public static void SetMethodName(string methodName, OperationContext Context)
		{
			int index = Context.OutgoingMessageHeaders.FindHeader(HeaderNames.MethodName, MethodNameNS);
			if (index >= 0)
				Context.OutgoingMessageHeaders.RemoveAt(index);
			
			Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.MethodName, MethodNameNS, methodName));
	
		}
		/// <summary>
		/// Empty string, not null, when the header is absent.
		/// </summary>
		public static string GetMethodName(OperationContext Context)
		{
			int index = Context.IncomingMessageHeaders.FindHeader(HeaderNames.MethodName, MethodNameNS);
			if (index >= 0)
				return Context.IncomingMessageHeaders.GetHeader<string>(index);
			else
				return string.Empty;
		}

		public static void SetCallId(Guid callId, OperationContext Context)
		{
			int index = Context.OutgoingMessageHeaders.FindHeader(HeaderNames.CallId, CallIdNS);
			if (index >= 0)
				Context.OutgoingMessageHeaders.RemoveAt(index);
				
			Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.CallId, CallIdNS, callId));
		}

        public static void SetWorkspaceId(Guid workspaceId, OperationContext Context)
		{
            int index = Context.OutgoingMessageHeaders.FindHeader(HeaderNames.WorkspaceId, WorkspaceNS);
			if (index >= 0)
				Context.OutgoingMessageHeaders.RemoveAt(index);
				
			Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.WorkspaceId, WorkspaceNS, workspaceId));
		}

		/// <summary>
		/// Guid.Empty when absent, the value ObjectClient treats as "no call id".
		/// </summary>
		public static Guid GetCallId(OperationContext Context)
		{
			int index = Context.IncomingMessageHeaders.FindHeader(HeaderNames.CallId, CallIdNS);
			
			if (index >= 0)
				return Context.IncomingMessageHeaders.GetHeader<Guid>(index);
			else
				return Guid.Empty;
		}

        public static Guid GetWorkspaceId(OperationContext Context)
		{
			int index = Context.IncomingMessageHeaders.FindHeader(HeaderNames.WorkspaceId, WorkspaceNS);
		
			if (index >= 0)
				return Context.IncomingMessageHeaders.GetHeader<Guid>(index);
			else
				return Guid.Empty;
		}

        /// <summary>
        /// ObjectClient passes DateTime.UtcNow.
        /// </summary>
        public static void SetCallTime(DateTime callTime, OperationContext Context)
        {

            int index = Context.OutgoingMessageHeaders.FindHeader(HeaderNames.CallDate, CallDateNS);
            
            if (index >= 0)
                Context.OutgoingMessageHeaders.RemoveAt(index);

            Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.CallDate, CallDateNS, callTime));
        }

        /// <summary>
        /// DateTime.MinValue when the header is absent.
        /// </summary>
        public static DateTime GetCallTime(OperationContext Context)
        {
			int index = Context.IncomingMessageHeaders.FindHeader(HeaderNames.CallDate, CallDateNS);
			
			if (index >= 0)
				return Context.IncomingMessageHeaders.GetHeader<DateTime>(index);
			else
				return DateTime.MinValue;
		}

        /// <summary>
        /// The token is written with a DataContractSerializer for UserToken; the namespace literal
        /// must match the one in GetToken.
        /// </summary>
        public static void SetToken(UserToken token, OperationContext Context)
        {
            int index = Context.OutgoingMessageHeaders.FindHeader(HeaderNames.UserToken, "urn:BrimeRia.Infra.Security.Entities");
            
            if (index >= 0)
                Context.OutgoingMessageHeaders.RemoveAt(index);

            Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.UserToken, "urn:BrimeRia.Infra.Security.Entities", token, new System.Runtime.Serialization.DataContractSerializer(typeof(UserToken))));
        }

        /// <summary>
        /// Null when the context or the header is missing, through the OperationContextExtensions
        /// method.
        /// </summary>
        public static UserToken GetToken(OperationContext Context)
        {
            return Context.GetHeaderValue<UserToken>(HeaderNames.UserToken, "urn:BrimeRia.Infra.Security.Entities");
        }

        /// <summary>
        /// Always writes true; the header's presence tells the receiver the caller reads faults
        /// itself.
        /// </summary>
        public static void SetNoFaultHandling(OperationContext Context)
        {
			int index = Context.OutgoingMessageHeaders.FindHeader(HeaderNames.NoFaultHandling, FaultHandlingNS);
			
			if (index >= 0)
				Context.OutgoingMessageHeaders.RemoveAt(index);

			Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.NoFaultHandling, FaultHandlingNS, true));
		}

		/// <summary>
		/// An absent header reads as false, so the result is true: handling is on unless a caller
		/// sent NoFaultHandling.
		/// </summary>
		public static bool HandlesFaults(OperationContext Context)
		{	
			return !Context.GetHeaderValue<bool>(HeaderNames.NoFaultHandling, FaultHandlingNS);
		}

		
		/// <summary>
		/// Adds without removing, so a second call leaves two Fault headers in the message.
		/// </summary>
		public static void SetFault(FaultNtt Fault, OperationContext Context)
		{
			Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.Fault, FaultHandlingNS, Fault));
		}
		
		public static FaultNtt GetFault(OperationContext Context)
		{
			return Context.GetHeaderValue<FaultNtt>(HeaderNames.Fault, FaultHandlingNS);
		}
		
		/// <summary>
		/// Adds both headers without removing older ones; ObjectClient sends them once per
		/// AddToRecent.
		/// </summary>
		public static void SetRecentEntity(Guid id, string familyCode, OperationContext Context)
		{
			Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.ID, FaultHandlingNS, id));
			Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.FamilyCode, FaultHandlingNS, familyCode));
		}
		
		/// <summary>
		/// Results come back through the ref arguments: Guid.Empty and null when the headers are
		/// absent.
		/// </summary>
		public static void GetRecentEntity(ref Guid id, ref string familyCode, OperationContext Context)
		{
			id = Context.GetHeaderValue<Guid>(HeaderNames.ID, FaultHandlingNS);
			familyCode = Context.GetHeaderValue<string>(HeaderNames.FamilyCode, FaultHandlingNS);
		}

        /// <summary>
        /// ObjectClient calls this only for a non-empty token.
        /// </summary>
        public static void SetInternalSessionToken(string localSessionToken, OperationContext Context)
        {
            int index = Context.OutgoingMessageHeaders.FindHeader(HeaderNames.InternalSessionToken, InternalSessionTokenNS);

            if (index >= 0)
                Context.OutgoingMessageHeaders.RemoveAt(index);

            Context.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader(HeaderNames.InternalSessionToken, InternalSessionTokenNS, localSessionToken));
        }

        /// <summary>
        /// Empty string, not null, when absent.
        /// </summary>
        public static string GetInternalSessionToken(OperationContext Context)
        {
            int index = Context.IncomingMessageHeaders.FindHeader(HeaderNames.InternalSessionToken, InternalSessionTokenNS);
            
            if (index >= 0)
				return Context.IncomingMessageHeaders.GetHeader<string>(index);
			else
				return string.Empty;
        }
	}
}
