/*
 * Client proxy for the sync gateway. Each method forwards its arguments by operation name through
 * the base Invoke and casts the result. Failures are written to the Windows event log under the
 * source "Jallavex". After logging, the authentication calls return a marker string or null, while
 * the other calls rethrow.
 */
using System;
using System.Security.Cryptography;
using Jallavex.Gatway.WS.Sync.Contracts;
using Jallavex.Gatway.WS.Sync.Contracts.DataContracts;
using BrimeRia.Infra.Communication.Client;

namespace Jallavex.Synchronization.Service.WCF.Clients
{
	/// <summary>
	/// WCF proxy whose endpoint address comes from the "JallavexSyncService" app setting.
	/// </summary>
	internal class JallavexSyncClient : ObjectClient<IJallavexSyncService>, IJallavexSyncService
	{
		/// <summary>
		///   Initializes a new instance of the <see cref="JallavexSyncClient"/> class.
		/// </summary>
		public JallavexSyncClient()
			: base(
				@"JallavexSyncService", new System.ServiceModel.EndpointAddress(System.Configuration.ConfigurationManager.AppSettings["JallavexSyncService"]))
		{
		}

		/// <summary>
		/// Returns "COMMUNICATION_ERROR" when the endpoint is not found or the error message starts
		/// with "Could not connect". Any other failure returns null, so a null result does not mean
		/// the service was unreachable.
		/// </summary>
		public string UserAuthenticationLocalPublic(long actualTenantId, string token)
		{
			try
			{
				return (string)Invoke("UserAuthenticationLocalPublic", new object[] { actualTenantId, token });
			}
			catch (System.ServiceModel.EndpointNotFoundException exc)
			{
				System.Diagnostics.EventLog.WriteEntry("Jallavex", "UserAuthenticationLocalPublic - " + exc.ToString(), System.Diagnostics.EventLogEntryType.Error);
				return "COMMUNICATION_ERROR";
			}
			catch (Exception e)
			{
				System.Diagnostics.EventLog.WriteEntry("Jallavex", "UserAuthenticationLocalPublic - " + e.ToString(), System.Diagnostics.EventLogEntryType.Error);
				if (e.Message.StartsWith("Could not connect")) return "COMMUNICATION_ERROR";
				return null;
			}
		}

		public AuthenticationResult UserAuthenticationGlobal(string username, string password)
		{
			try
			{
				return (AuthenticationResult)Invoke("UserAuthenticationGlobal", new object[] { username, password });
			}
			catch (Exception e)
			{
				// Any failure, including a network one, gives null.
				System.Diagnostics.EventLog.WriteEntry("Jallavex", "UserAuthenticationGlobal - " + e.ToString(), System.Diagnostics.EventLogEntryType.Error);
				return null;
			}
		}

		public JallavexGenericResult FillValues(string token, string key, string[] parameters = null)
		{
			try
			{
				JallavexGenericResult values = (JallavexGenericResult)Invoke("FillValues", new object[] { token, key, parameters });
				// The server reports errors as an "ERROR" entry in Result. Here they are logged
				// and turned into an exception, which the catch below logs a second time before
				// rethrowing.
				if (values.Result.ContainsKey("ERROR"))
				{
					System.Diagnostics.EventLog.WriteEntry("Jallavex", $"FillValues - {key} {values.Result["ERROR"]}", System.Diagnostics.EventLogEntryType.Error);
					throw new Exception(values.Result["ERROR"]);
				}
				return values;
			}
			catch (Exception e)
			{
				System.Diagnostics.EventLog.WriteEntry("Jallavex", "FillValues - " + key + " " + e.ToString(), System.Diagnostics.EventLogEntryType.Error);
				throw e;
			}
		}

		public SyncFolderInfo GetSyncFolderInfo(string token, Guid folderId, Guid eventId, bool withAllFiles)
		{
			try
			{
				return (SyncFolderInfo)Invoke("GetSyncFolderInfo", new object[] { token, folderId, eventId, withAllFiles });
			}
			catch (Exception e)
			{
				// The folder id is logged so the failure can be traced to a folder.
				System.Diagnostics.EventLog.WriteEntry("Jallavex", "GetSyncFolderInfo - folder id " + folderId.ToString() + " " + e.ToString(), System.Diagnostics.EventLogEntryType.Error);
				throw e;
			}
		}

		/// <summary>
		/// Logs the error, then rethrows it.
		/// </summary>
		public Gateway.WS.Sync.LatestVersionDetails GetLatestVersionDetails()
		{
			try
			{
				return (Gateway.WS.Sync.LatestVersionDetails)Invoke("GetLatestVersionDetails", new object[0]);
			}
			catch (Exception e)
			{
				System.Diagnostics.EventLog.WriteEntry("Jallavex", "GetLatestVersionDetails - " + e.ToString(), System.Diagnostics.EventLogEntryType.Error);
				throw e;
			}
		}

		public void Ping(string token)
		{
			try
			{
				// Failures, including an unreachable endpoint, are logged and rethrown.
				Invoke("Ping", new object[] { token });
			}
			catch (Exception e)
			{
				System.Diagnostics.EventLog.WriteEntry("Jallavex", "Ping - " + e.ToString(), System.Diagnostics.EventLogEntryType.Error);
				throw e;
			}
		}
	}
}
