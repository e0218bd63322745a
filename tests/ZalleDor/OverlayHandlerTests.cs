/*
 * Exercises the ZalleDor shell overlay handler against the real registry and file system. The
 * membership test rewrites the sync-folder value under both registry keys, checks which paths the
 * handler claims, and restores the earlier values in a finally block. The icon test hands the
 * handler an unmanaged buffer and reads back the icon path it writes there.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Jallavex.Synchronization.Service.Settings;
using JallavexIconOverlayHandlers;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests.ZalleDor
{
    public class OverlayHandlerTests
    {
        /// <summary>
        /// Both keys are cleared so the first assertion holds no matter which of the two the
        /// handler consults.
        /// </summary>
        private static readonly string[] Keys = { SettingsRegKeys.RegKeySyncFolder, SettingsRegKeys.RegKeySyncFolder64 };

        /// <summary>
        /// A null folder deletes the value instead of writing it; the key must start with the
        /// HKEY_LOCAL_MACHINE prefix, which is stripped for OpenSubKey, a missing key is skipped by
        /// the null check, and a missing value is ignored because DeleteValue is told not to throw.
        /// </summary>
        private static void SetFolder(string key, string folder)
        {
            if (folder != null)
                Registry.SetValue(key, SettingsRegKeys.RegSyncFolder, folder);
            else
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key.Substring(@"HKEY_LOCAL_MACHINE\".Length), true))
                    k?.DeleteValue(SettingsRegKeys.RegSyncFolder, false);
        }

        [Fact]
        public void IsMemberOfAnswersForPathsInsideTheSyncFolderOnly()
        {
            // Values are saved before any change so the finally block can put them back; a key
            // without the value saves null, which SetFolder turns back into a deletion.
            string[] saved = Array.ConvertAll(Keys, k => Registry.GetValue(k, SettingsRegKeys.RegSyncFolder, null) as string);
            IShellIconOverlayIdentifier handler = new global::ZalleDor.RenroLio();
            string sync = Path.Combine(Path.GetTempPath(), "zd-sync");
            try
            {
                SetFolder(Keys[0], null);
                SetFolder(Keys[1], null);
                Assert.Equal(JallavexOverlayHandlerBase.S_FALSE, handler.IsMemberOf(Path.Combine(sync, "a.txt"), 0));

                SetFolder(Keys[0], sync);
                Assert.Equal(JallavexOverlayHandlerBase.S_OK, handler.IsMemberOf(Path.Combine(sync, "sub", "a.txt"), 0));
                // A sibling folder such as zd-sync2 shares the sync folder's text prefix but must
                // not count as being inside it.
                Assert.Equal(JallavexOverlayHandlerBase.S_FALSE, handler.IsMemberOf(Path.Combine(sync + "2", "a.txt"), 0));
                Assert.Equal(JallavexOverlayHandlerBase.S_FALSE, handler.IsMemberOf(Path.Combine(Path.GetTempPath(), "a.txt"), 0));
            }
            finally
            {
                SetFolder(Keys[0], saved[0]);
                SetFolder(Keys[1], saved[1]);
            }
        }

        [Fact]
        public void GetOverlayInfoWritesTheIconPathIntoTheCallersBuffer()
        {
            IShellIconOverlayIdentifier handler = new global::ZalleDor.RenroLio();
            // Room for 260 UTF-16 characters at two bytes each, the Windows MAX_PATH size,
            // matching the length passed to GetOverlayInfo.
            IntPtr buffer = Marshal.AllocHGlobal(260 * 2);
            try
            {
                int index;
                uint flags;
                Assert.Equal(JallavexOverlayHandlerBase.S_OK, handler.GetOverlayInfo(buffer, 260, out index, out flags));
                string icon = Marshal.PtrToStringUni(buffer);
                Assert.Equal("Sync.ico", Path.GetFileName(icon));
                Assert.True(File.Exists(icon), icon);
                // Masking checks only that the icon-file flag is set, so other flags may appear
                // alongside it.
                Assert.Equal(JallavexOverlayHandlerBase.ISIOI_ICONFILE, flags & JallavexOverlayHandlerBase.ISIOI_ICONFILE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
