/*
 * One instance runs the agent. OnStart opens the listener host and the ping timer, then on a
 * background task calls StartSync and, if that succeeds, raises sync events for the gateway's root
 * listing. StartSync checks the saved token and folder, pings the gateway and then replaces the
 * folder watcher under the sync lock. Ping changes the status only while a watcher exists, so the
 * timer does nothing until StartSync has succeeded. OnStop disposes the timer and watcher under
 * the same lock, then aborts the host.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Jallavex.Sync.Shared.DataContracts;
using Jallavex.Synchronization.Service.EventsHandling;
using Jallavex.Synchronization.Service.JallavexListener;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronization.Service.WCF.Clients;

namespace Jallavex.Synchronization.Service
{
    /// <summary>
    /// The agent: hosts the listener for the gateway's messages, watches the sync folder and pings
    /// the gateway to keep the session's status.
    /// </summary>
    public class JallavexSynchronizationService
    {
        /// <summary>
        /// Milliseconds; used as both the timer's first delay and its period, so the first ping
        /// comes five seconds after start.
        /// </summary>
        private const int pingInterval = 5000;
        private static readonly JallavexSynchronizationService instance = new JallavexSynchronizationService();
        private readonly object sync = new object();
        private ServiceHost listenerHost;
        private FileSystemWatcher watcher;
        private Timer pingTimer;

        public static JallavexSynchronizationService Instance
        {
            get { return instance; }
        }

        public void OnStart(string[] args)
        {
            listenerHost = new ServiceHost(new JallavexListenerService());
            // A basic HTTP endpoint at the address held in the JallavexListener app setting.
            listenerHost.AddServiceEndpoint(typeof(IJallavexListener), new BasicHttpBinding(), ConfigurationManager.AppSettings["JallavexListener"]);
            listenerHost.Open();
            // Timer callbacks run on pool threads, so a slow ping can overlap the next one.
            pingTimer = new Timer(state => Ping(), null, pingInterval, pingInterval);

            // StartSync waits on a gateway ping, so it runs off the starting thread; when it
            // returns false the root listing is skipped.
            Task.Run(() =>
            {
                if (StartSync(false))
                    AgentSessionContext.SyncJallavexDocuments();
            });
        }

        public void OnStop()
        {
            lock (sync)
            {
                pingTimer?.Dispose();
                pingTimer = null;
                watcher?.Dispose();
                watcher = null;
            }
            if (listenerHost != null)
            {
                // Abort ends the host at once, without waiting for calls in progress.
                listenerHost.Abort();
                listenerHost = null;
            }
        }

        /// <summary>
        /// Starts watching the sync folder once the saved session answers the gateway. Without force
        /// a running watch is kept as it is.
        /// </summary>
        public static bool StartSync(bool force)
        {
            string token = SettingsManager.Current[SettingKeys.token];
            string folder = SettingsManager.Current[SettingKeys.folder];
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(folder))
                return false;

            lock (instance.sync)
            {
                // A running watch returns true at once, without a ping.
                if (!force && instance.watcher != null)
                    return true;
                try
                {
                    using (var client = new JallavexSyncClient())
                        client.Ping(token);
                }
                catch (Exception)
                {
                    AgentSessionContext.Current.Status = ServiceStatus.Offline;
                    return false;
                }

                Directory.CreateDirectory(folder);
                // The old watcher is disposed before it is replaced, so its events stop.
                instance.watcher?.Dispose();
                instance.watcher = new FileSystemWatcher(folder) { IncludeSubdirectories = true };
                // desktop.ini is the engine's own folder icon (FolderIcon), never a document.
                FileSystemEventHandler enqueue = (sender, e) =>
                {
                    // The name match ignores letter case and also drops a folder named
                    // desktop.ini.
                    if (!Path.GetFileName(e.FullPath).Equals("desktop.ini", StringComparison.OrdinalIgnoreCase))
                        EventsManager.Enqueue(e);
                };
                instance.watcher.Created += enqueue;
                instance.watcher.Changed += enqueue;
                instance.watcher.Deleted += enqueue;
                // RenamedEventArgs derives from FileSystemEventArgs, so renames pass the same
                // filter, which checks only the new path.
                instance.watcher.Renamed += (sender, e) => enqueue(sender, e);
                instance.watcher.EnableRaisingEvents = true;

                // CheckUpgrade logs its own failures, so a failed check does not stop the start.
                AgentSessionContext.Current.CheckUpgrade();
                AgentSessionContext.Current.Status = ServiceStatus.InitalizationEnabled;
                return true;
            }
        }

        /// <summary>
        /// A started session goes Online while the gateway answers its ping and Offline while it
        /// does not.
        /// </summary>
        private void Ping()
        {
            string token = SettingsManager.Current[SettingKeys.token];
            // Without a watcher StartSync has not succeeded, so there is no session to report on.
            if (watcher == null || string.IsNullOrEmpty(token))
                return;
            try
            {
                using (var client = new JallavexSyncClient())
                    client.Ping(token);
                // Each successful ping sets Online, replacing the InitalizationEnabled that
                // StartSync set.
                AgentSessionContext.Current.Status = ServiceStatus.Online;
            }
            catch (Exception ex)
            {
                AgentSessionContext.Current.Status = ServiceStatus.Offline;
            }
        }
    }
}
