using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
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
                Version offered = Normalize(Version.Parse(latest.SynchronizationDesktopVersion));
                Version current = Normalize(GetSynchronizerVersion(Path.Combine(folder, SynchronizerFileName)));
                if (offered <= current)
                {
                    LoggerManager.WriteMessge("The synchronizer " + current + " is current (the gateway offers " + offered + ").", EventLogEntryType.Information);
                    return false;
                }

                string zip = Path.GetTempFileName();
                try
                {
                    using (var web = new WebClient())
                        web.DownloadFile(new Uri(latest.DownloadURL), zip);
                    int files = Extract(zip);
                    LoggerManager.WriteMessge("The synchronizer was upgraded from " + current + " to " + offered + ": " + files +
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
                LoggerManager.WriteMessge("The upgrade of " + Path.Combine(folder, SynchronizerFileName) + " failed: " + e, EventLogEntryType.Error);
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
        /// The assembly version; for a file that is no .NET assembly, its file version.
        /// </summary>
        private static Version GetSynchronizerVersion(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("No synchronizer beside the upgrader.", path);
            try
            {
                return AssemblyName.GetAssemblyName(path).Version;
            }
            catch (BadImageFormatException)
            {
                return Version.Parse(FileVersionInfo.GetVersionInfo(path).FileVersion);
            }
        }

        // "1.2" and "1.2.0.0" are the same version.
        private static Version Normalize(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        /// <summary>
        /// Unpacks every entry over the folder, overwriting, and returns the number of files. Each file
        /// is written beside its target and then renamed over it, so a program still mapping the old
        /// file keeps it whole. No entry may lead out of the folder.
        /// </summary>
        private int Extract(string zip)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                var entries = archive.Entries.Select(e => new
                {
                    Entry = e,
                    IsFolder = e.FullName.EndsWith("/") || e.FullName.EndsWith("\\"),
                    Target = Path.GetFullPath(Path.Combine(folder, e.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar)))
                }).ToList();
                var outside = entries.FirstOrDefault(e => !e.Target.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal));
                if (outside != null)
                    throw new InvalidDataException("The entry " + outside.Entry.FullName + " lies outside the folder.");

                int files = 0;
                foreach (var e in entries)
                {
                    Directory.CreateDirectory(e.IsFolder ? e.Target : Path.GetDirectoryName(e.Target));
                    if (e.IsFolder) continue;
                    string part = e.Target + ".upgrade";
                    e.Entry.ExtractToFile(part, true);
                    if (File.Exists(e.Target)) File.Delete(e.Target);
                    File.Move(part, e.Target);
                    files++;
                }
                return files;
            }
        }
    }
}
