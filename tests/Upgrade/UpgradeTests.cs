/*
 * Builds a throwaway install folder and a release zip under the temp directory, then runs the
 * upgrader against a local gateway host three times. The first run offers a version that is not
 * newer, the second runs with the host stopped, and the third offers a newer version with the host
 * running. Only the last run may return true and overwrite the installed files with the zip's
 * contents.
 */
extern alias gateway;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using gateway::Jallavex.Gateway.Stub;
using JallavexUpgradeProject;
using Xunit;

namespace Backend.Tests.Upgrade
{
    public class UpgradeTests
    {
        [Fact]
        public void DoUpgradeReplacesTheFilesOnlyWhenTheGatewayOffersANewerVersion()
        {
            // A fresh GUID-named root keeps repeated or parallel runs from sharing files, and
            // everything the test creates lives under it.
            string root = Path.Combine(Path.GetTempPath(), "jallavex-upgrade-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "app"), zip = Path.Combine(root, "new.zip");
            string exe = Path.Combine(folder, "Jallavex.Synchronizer.exe");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(Path.Combine(root, "repository"));
            // Any assembly of the build's version (1.0.0.0) stands in for the synchronizer.
            File.Copy(typeof(GatewayHost).Assembly.Location, exe);
            // The original bytes are kept to prove that the first two DoUpgrade calls leave the
            // installed executable untouched.
            byte[] old = File.ReadAllBytes(exe);
            string release = Path.Combine(root, "release");
            Directory.CreateDirectory(Path.Combine(release, "foldericon"));
            foreach (var name in new[] { "Jallavex.Synchronizer.exe", "foldericon/vault.ico" })
                File.WriteAllText(Path.Combine(release, name), "new " + name);
            // ZipFile.CreateFromDirectory(release, zip), without a reference of this project to the framework's zip assemblies.
            Type.GetType("System.IO.Compression.ZipFile, System.IO.Compression.FileSystem, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", true)
                .GetMethod("CreateFromDirectory", new[] { typeof(string), typeof(string) }).Invoke(null, new object[] { release, zip });

            // Binding to port 0 lets the OS pick a free loopback port, and the listener is stopped
            // again before the host starts so the host can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // DownloadURL is a file URI of the local zip, so the release is fetched from disk
            // rather than from a remote server.
            var settings = new GatewaySettings
            {
                ServiceAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/JallavexSyncService",
                ListenerAddress = null,
                RepositoryFolder = Path.Combine(root, "repository"),
                DownloadURL = new Uri(zip).AbsoluteUri,
            };
            listener.Stop();
            IUpgrade upgrade = new JallavexUpgradeProject.Upgrade(folder, settings.ServiceAddress);
            using (var host = new GatewayHost(settings))
            {
                host.Start();
                settings.SynchronizationDesktopVersion = "1.0";
                Assert.False(upgrade.DoUpgrade());
                Assert.Equal(old, File.ReadAllBytes(exe));

                host.Stop();
                // With the host stopped the gateway cannot be reached, so even a newer version
                // must yield false and leave the files alone.
                settings.SynchronizationDesktopVersion = "2.0.0.0";
                Assert.False(upgrade.DoUpgrade());
                Assert.Equal(old, File.ReadAllBytes(exe));

                host.Start();
                Assert.True(upgrade.DoUpgrade());
            }
            // After the successful run both the executable and the nested icon match the zip,
            // showing that subfolders are copied as well.
            Assert.Equal("new Jallavex.Synchronizer.exe", File.ReadAllText(exe));
            Assert.Equal("new foldericon/vault.ico", File.ReadAllText(Path.Combine(folder, "foldericon", "vault.ico")));
            Directory.Delete(root, true);
        }
    }
}
