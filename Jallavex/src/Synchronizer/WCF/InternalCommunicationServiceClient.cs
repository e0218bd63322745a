/*
 * Wraps calls to InternalCommunicationService so that no exception reaches the caller. Each method
 * forwards its arguments, returns the service's result on success, and on any exception writes an
 * Error entry to the Windows event log under a fixed source, prefixed with the method name. It
 * then returns a fallback value chosen per method: a status object, an empty settings object, null
 * or false. The class keeps no state, so its methods can be called in any order on any instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Jallavex.Sync.Shared.DataContracts;
using Jallavex.Synchronization.Service.WCF.Services;

namespace Jallavex.Synchronizer.WCF
{
    internal class InternalCommunicationServiceClient : IDisposable
    {
        /// <summary>
        /// Event log source shared by every catch block below.
        /// </summary>
        private const string LogSourceName = "Jallavex";

        /// <summary>
        /// Nothing to set up, because every call goes straight to the service.
        /// </summary>
        public InternalCommunicationServiceClient()
        {
        }

        /// <summary>
        /// On failure the caller still gets a status object, reporting NotAvailable and Unknown, so
        /// it never has to check for null.
        /// </summary>
        public ServiceStatusResponse GetCurrentStatus()
        {
            try
            {
                return InternalCommunicationService.GetCurrentStatus();
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(LogSourceName, "GetCurrentStatus - " + ex.ToString(), EventLogEntryType.Error);

                return new ServiceStatusResponse
                {
                    AgentStatus = ServiceStatus.NotAvailable,
                    SyncronizationStatus = SyncStatus.Unknown
                };
            }
        }

        /// <summary>
        /// Returns null on failure, so callers must check for null before using the dictionary.
        /// </summary>
        public IDictionary<long, string> SetUserCredentials(string username, string password)
        {
            try
            {
                return InternalCommunicationService.SetUserCredentials(username, password);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(LogSourceName, "SetUserCredentials - " + ex.ToString(), EventLogEntryType.Error);
                return null;
            }
        }

        /// <summary>
        /// Failures are only logged, so the caller cannot tell whether the organization was set.
        /// </summary>
        public void SetOrganization(long tenantId, string orgName)
        {
            try
            {
                 InternalCommunicationService.SetOrganization(tenantId, orgName);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(LogSourceName, "SetOrganization - " + ex.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// On failure returns a new, default-constructed response rather than null, so its
        /// properties hold default values.
        /// </summary>
        public ZalladorSettingsResponse GetCurrentSettings()
        {
            try
            {
                return InternalCommunicationService.GetCurrentSettings();
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(LogSourceName, "GetCurrentSettings - " + ex.ToString(), EventLogEntryType.Error);
                return new ZalladorSettingsResponse();
            }
        }

        /// <summary>
        /// A false result may mean the service declined or that the call threw; only the event log
        /// tells them apart.
        /// </summary>
        public bool StartSync(bool force = false)
        {
            try
            {
                return InternalCommunicationService.StartSync(force);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(LogSourceName, "StartSync - " + ex.ToString(), EventLogEntryType.Error);
                return false;
            }
        }

        public void SetSyncFolder(string folderPath)
        {
            try
            {
                InternalCommunicationService.SetSyncFolder(folderPath);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(LogSourceName, "SetSyncFolder - " + ex.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Unlike the other methods, this creates a service instance and calls an instance method;
        /// returns null on failure.
        /// </summary>
        public jallavex_sync_files GetSyncedFiles(int entries)
        {
            try
            {
                var service = new InternalCommunicationService();
                return service.GetSyncedFiles(entries);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(LogSourceName, "GetSyncedFiles - " + ex.ToString(), EventLogEntryType.Error);
                return null;
            }
        }

        /// <summary>
        /// Failures are only logged and nothing is returned to the caller.
        /// </summary>
        public void SyncNow()
        {
            try
            {
                InternalCommunicationService.SyncNow();
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(LogSourceName, "SyncNow - " + ex.ToString(), EventLogEntryType.Error);                
            }
        }

        /// <summary>
        /// As with StartSync, false covers both a service answer of false and an exception.
        /// </summary>
        public bool WaitForIdleState()
        {
            try
            {
                return InternalCommunicationService.WaitForIdleState();
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(LogSourceName, "WaitForIdleState - " + ex.ToString(), EventLogEntryType.Error);
                return false;                
            }
        }
        /// <summary>
        /// Empty because the class holds no resources; it lets callers use the client in a using
        /// block.
        /// </summary>
        public void Dispose()
        {            
        }
    }
}
