using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using BrimeRia.Infra.Communication.Client;
using Jallavex.Gateway.WS.Sync;
using Jallavex.Gatway.WS.Sync.Contracts;
using JallavexUpgradeProject.Logger;

namespace JallavexUpgradeProject
{
    /// <summary>
    /// Upgrades the synchronizer that lies in the upgrader's folder to the desktop version that the
    /// gateway offers: the zip at DownloadURL is unpacked over that folder.
    /// </summary>
    public class Upgrade : IUpgrade
    {
        public const string EndpointName = "JallavexSyncService";
        public const string SynchronizerFileName = "Jallavex.Synchronizer.exe";
        private readonly string folder;
        private readonly string address;

        /// <summary>
        /// The upgrader's own folder, and the gateway of the endpoint "JallavexSyncService" in the exe's config.
        /// </summary>
        public Upgrade() : this(AppDomain.CurrentDomain.BaseDirectory, null) { }

        /// <param name="folder">The synchronizer's folder.</param>
        /// <param name="address">When given, replaces the endpoint's address, as the engine's client does
        /// with its "JallavexSyncService" app setting.</param>
        public Upgrade(string folder, string address)
        {
            this.folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            this.address = address;
        }

        public bool DoUpgrade()
        {
            try
            {
                LatestVersionDetails latest = GetLatestVersionDetails();
                Version offered = Version.Parse(latest.SynchronizationDesktopVersion);
                Version current = AssemblyName.GetAssemblyName(Path.Combine(folder, SynchronizerFileName)).Version;
                if (offered <= current)
                {
                    LoggerManager.WriteMessage("The synchronizer " + current + " is current (the gateway offers " + offered + ").", EventLogEntryType.Information);
                    return false;
                }

                string zip = Path.GetTempFileName();
                try
                {
                    using (var web = new WebClient())
                        web.DownloadFile(new Uri(latest.DownloadURL), zip);
                    int files = Extract(zip);
                    LoggerManager.WriteMessage("The synchronizer was upgraded from " + current + " to " + offered + ": " + files +
                        " files from " + latest.DownloadURL + " into " + folder + ".", EventLogEntryType.Information);
                }
                finally
                {
                    File.Delete(zip);
                }
                return true;
            }
            catch (Exception e)
            {
                LoggerManager.WriteMessage("The upgrade of " + Path.Combine(folder, SynchronizerFileName) + " failed: " + e, EventLogEntryType.Error);
                return false;
            }
        }

        private LatestVersionDetails GetLatestVersionDetails()
        {
            var client = address == null
                ? new ObjectClient<IJallavexSyncService>(EndpointName)
                : new ObjectClient<IJallavexSyncService>(EndpointName, new EndpointAddress(address));
            try
            {
                return (LatestVersionDetails)client.Invoke("GetLatestVersionDetails");
            }
            finally
            {
                // Closing a faulted channel throws, which would hide the call's own exception.
                try { client.Dispose(); } catch (CommunicationException) { } catch (TimeoutException) { }
            }
        }

        /// <summary>
        /// Unpacks every entry over the folder, overwriting, and returns the number of files.
        /// </summary>
        private int Extract(string zip)
        {
            int files = 0;
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                foreach (var entry in archive.Entries)
                {
                    string target = Path.Combine(folder, entry.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name.Length == 0)
                        continue;
                    entry.ExtractToFile(target, true);
                    files++;
                }
            }
            return files;
        }
    }
}
