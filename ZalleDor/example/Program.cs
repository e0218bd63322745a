// Stands in for the shell (Explorer), which hosts the overlay handler and is not here: it does
// the shell's part and no more, creating RenroLio and asking it what Explorer asks.
using System;
using System.IO;
using System.Runtime.InteropServices;
using JallavexIconOverlayHandlers;
using Jallavex.Synchronization.Service.Settings;
using Microsoft.Win32;

namespace OverlayExample
{
    internal static class Program
    {
        private const int MAX_PATH = 260;

        // Usage: OverlayExample.exe [path ...]. Without paths it asks about a file inside the sync
        // folder that the registry holds and one in a sibling folder beside it.
        private static int Main(string[] args)
        {
            string folder = Registry.GetValue(SettingsRegKeys.RegKeySyncFolder, SettingsRegKeys.RegSyncFolder, null) as string;
            if (string.IsNullOrEmpty(folder))
                folder = Registry.GetValue(SettingsRegKeys.RegKeySyncFolder64, SettingsRegKeys.RegSyncFolder, null) as string;
            if (string.IsNullOrEmpty(folder))
                folder = null;
            Console.WriteLine("Sync folder in the registry: " + (folder ?? "(none)"));
            string[] paths = args;
            if (paths.Length == 0)
            {
                string root = (folder ?? "/sync").TrimEnd('/', '\\');
                paths = new[] { Path.Combine(root, "report.txt"), Path.Combine(root + "2", "report.txt") };
            }

            IShellIconOverlayIdentifier handler = new ZalleDor.RenroLio();

            IntPtr buffer = Marshal.AllocHGlobal(MAX_PATH * 2);
            try
            {
                int iconIndex;
                uint flags;
                int hr = handler.GetOverlayInfo(buffer, MAX_PATH, out iconIndex, out flags);
                Console.WriteLine("GetOverlayInfo: {0} icon={1} index={2} flags=0x{3:X}{4}{5}",
                    Name(hr), hr == JallavexOverlayHandlerBase.S_OK ? Marshal.PtrToStringUni(buffer) : "", iconIndex, flags,
                    (flags & JallavexOverlayHandlerBase.ISIOI_ICONFILE) != 0 ? " ISIOI_ICONFILE" : "",
                    (flags & JallavexOverlayHandlerBase.ISIOI_ICONINDEX) != 0 ? " ISIOI_ICONINDEX" : "");
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            int priority;
            Console.WriteLine("GetPriority: {0} priority={1}", Name(handler.GetPriority(out priority)), priority);

            foreach (string path in paths)
                Console.WriteLine("IsMemberOf({0}): {1}", path, Name(handler.IsMemberOf(path, 0)));
            return 0;
        }

        private static string Name(int hr)
        {
            return hr == JallavexOverlayHandlerBase.S_OK ? "S_OK" : hr == JallavexOverlayHandlerBase.S_FALSE ? "S_FALSE" : "0x" + hr.ToString("X8");
        }
    }
}
