/*
 * Serves the local interface's requests by reading and changing the agent's shared state in
 * AgentSessionContext and SettingsManager. Changing the sync folder is the one multi-step path. It
 * swaps the folder icon and saves the setting. It then clears the cached file, folder and exclude
 * lists, and restarts and runs a sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallavex.Sync.Shared.DataContracts;
using Jallavex.Sync.Shared.ServiceContracts;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronizer.Service.SyncFoldersList;
using Jallavex.Synchronizer.Service.SyncSelective;
using FolderIcons = Jallavex.Synchronization.Service.FolderManipulations.Icons;

namespace Jallavex.Synchronization.Service.WCF.Services
{
	public class InternalCommunicationService : IInternalCommunicationService
	{
		/// <summary>
		/// A snapshot read from the current session; its values can change as soon as it returns.
		/// </summary>
		public static ServiceStatusResponse GetCurrentStatus()
		{
			return new ServiceStatusResponse
			{
				AgentStatus = AgentSessionContext.Current.Status,
				SyncronizationStatus = AgentSessionContext.Current.SynchronizationStatus,
				UpgradeCheckStatus = AgentSessionContext.Current.UpgradeCheckStatus,
				FilesInSync = AgentSessionContext.Current.SyncFiles
			};
		}
		public static System.Collections.Generic.IDictionary<long, string> SetUserCredentials(string username, string password)
		{
			return AgentSessionContext.Current.AuthenticateUser(username, password);
		}

		public static void SetOrganization(long tenantId, string orgName)
		{
			AgentSessionContext.Current.SetOrganization(tenantId, orgName);
		}

		public static ZalladorSettingsResponse GetCurrentSettings()
		{
			// hasPassword only reports whether a "token" setting is stored; no credential is
			// returned.
			return new ZalladorSettingsResponse
			{
				Username = SettingsManager.Current["username"],
				SyncFolder = SettingsManager.Current["folder"],
				Organization = SettingsManager.Current["organization"],
				hasPassword = !string.IsNullOrEmpty(SettingsManager.Current["token"])
			};
		}

		public static bool StartSync(bool force = false)
		{
			JallavexSynchronizationService.StartSync(force);
			// True only when the session status is InitalizationEnabled once StartSync returns.
			return AgentSessionContext.Current.Status == ServiceStatus.InitalizationEnabled;
		}

		public static void SetSyncFolder(string folderPath)
		{
			// Must run before the "folder" setting is overwritten, because SetFolderIcon reads
			// that setting to find the previous folder and remove its icon.
			SetFolderIcon(folderPath);

			SettingsManager.Current["folder"] = folderPath;
			SettingsManager.Save();

			// Lists built for the old folder are dropped so that the next sync starts from the new
			// one.
			JallavexSyncFilesListManager.ClearItems();
			JallavexSyncFoldersListManager.ClearItems();
			SyncPathExcludeManager.ClearItems();

			// A sync runs right away only when the forced start reports success.
			if (JallavexSynchronizationService.StartSync(true))
				SyncNow();
		}

		private static void SetFolderIcon(string folderPath)
		{
			try
			{
				string prevPath = SettingsManager.Current["folder"];
				if (!string.IsNullOrEmpty(prevPath) && System.IO.Directory.Exists(prevPath))
				{
					FolderIcons.FolderIcon pficon;

					try
					{
						pficon = new FolderIcons.FolderIcon(prevPath);
						pficon.Remove();
					}
					catch (Exception cex)
					{
						System.Diagnostics.EventLog.WriteEntry("Jallavex", "CreateFolderIcon - could not remove previous icon - " + cex, System.Diagnostics.EventLogEntryType.Error);
					}
				}

				FolderIcons.FolderIcon ficon = new FolderIcons.FolderIcon(folderPath);
				// The icon path is relative, so it resolves against the process's current
				// directory. Errors here, and in removing the old icon, are only logged.
				ficon.CreateFolderIcon(new System.IO.FileInfo(@"foldericon\icon_folderK_128.ico").FullName, "Jallavex");
			}
			catch (Exception ex)
			{
				System.Diagnostics.EventLog.WriteEntry("Jallavex", "CreateFolderIcon - " + ex, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		public jallavex_sync_files GetSyncedFiles(int entries)
		{
			// Zero returns the selective list unchanged; any other count returns the most recent
			// items by timestamp.
			if (entries == 0)
			{
				return JallavexSyncFilesListManager.Current.SelectiveList;
			}
			// Items without ts are skipped, and ts is parsed as Int64, so a non-numeric value
			// throws FormatException. For example, ts "5", "12" and "" with entries 2 give "12"
			// then "5". A negative count gives no items.
			var sortedFiles = JallavexSyncFilesListManager.Current.List.items
				.Where(item => !string.IsNullOrEmpty(item.ts))
				.OrderByDescending(item => Convert.ToInt64(item.ts));

			return new jallavex_sync_files { items = sortedFiles.Take(entries).ToArray() };
		}

		public static void SyncNow()
		{
			AgentSessionContext.SyncJallavexDocuments();
		}

		public static bool WaitForIdleState()
		{
			return AgentSessionContext.WaitForIdle();
		}
	}
}
