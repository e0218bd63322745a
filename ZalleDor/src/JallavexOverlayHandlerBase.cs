using System;
using System.IO;
using System.Runtime.InteropServices;
using Jallavex.Synchronization.Service.Settings;
using Microsoft.Win32;

namespace JallavexIconOverlayHandlers
{
    /// <summary>
    /// The shell's icon overlay interface (shlobj.h). Explorer asks each registered handler
    /// GetOverlayInfo once, GetPriority once, then IsMemberOf for every item it draws.
    /// </summary>
    [ComImport]
    [Guid("0C6C4200-C589-11D0-999A-00C04FD655E1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellIconOverlayIdentifier
    {
        /// <summary>S_OK when the overlay is drawn over the item, S_FALSE when not.</summary>
        [PreserveSig]
        int IsMemberOf([MarshalAs(UnmanagedType.LPWStr)] string path, uint attributes);

        /// <summary>
        /// Writes the icon file's path, NUL-terminated, into the caller's buffer of
        /// iconFileBufferSize wide characters.
        /// </summary>
        [PreserveSig]
        int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags);

        /// <summary>0 (highest) to 100 (lowest), among the handlers that claim the same item.</summary>
        [PreserveSig]
        int GetPriority(out int priority);
    }

    /// <summary>
    /// Draws the overlay icon over every item inside the sync folder that the synchronizer keeps
    /// in the registry. A handler derives from this and names its icon in OverlayIconFilePath.
    /// </summary>
    [ComVisible(true)]
    public abstract class JallavexOverlayHandlerBase : IShellIconOverlayIdentifier
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_FAIL = unchecked((int)0x80004005);
        public const uint ISIOI_ICONFILE = 0x1;
        public const uint ISIOI_ICONINDEX = 0x2;

        public const string OverlayIdentifiersKey =
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        /// <summary>
        /// The folder of the handler's assembly; with /codebase that is where it was installed.
        /// </summary>
        protected virtual string OverlayIconFilePath
        {
            get { return Path.GetDirectoryName(GetType().Assembly.Location); }
        }

        public int IsMemberOf(string path, uint attributes)
        {
            try
            {
                string folder = Registry.GetValue(SettingsRegKeys.RegKeySyncFolder, SettingsRegKeys.RegSyncFolder, null) as string;
                if (string.IsNullOrEmpty(folder))
                    folder = Registry.GetValue(SettingsRegKeys.RegKeySyncFolder64, SettingsRegKeys.RegSyncFolder, null) as string;
                if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(path))
                    return S_FALSE;

                // Windows paths are case-insensitive, Unix ones are not.
                StringComparison comparison = Path.DirectorySeparatorChar == '\\'
                    ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string item = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // The folder itself and what lies under it; a sibling such as /sync2 of /sync is not.
                bool inside = string.Equals(item, root, comparison)
                    || item.StartsWith(root + Path.DirectorySeparatorChar, comparison);
                return inside ? S_OK : S_FALSE;
            }
            catch (Exception)
            {
                // An exception must not cross into the shell: a bad path is simply not ours.
                return S_FALSE;
            }
        }

        public int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags)
        {
            iconIndex = 0;
            flags = 0;
            string icon = OverlayIconFilePath;
            if (iconFileBuffer == IntPtr.Zero || icon == null || icon.Length + 1 > iconFileBufferSize)
                return E_FAIL;

            Marshal.Copy(icon.ToCharArray(), 0, iconFileBuffer, icon.Length);
            Marshal.WriteInt16(iconFileBuffer, icon.Length * 2, 0);
            flags = ISIOI_ICONFILE | ISIOI_ICONINDEX;
            return S_OK;
        }

        public int GetPriority(out int priority)
        {
            priority = 0;
            return S_OK;
        }

        /// <summary>
        /// Called by RegAsm for each registered class: Explorer loads the handlers listed under
        /// ShellIconOverlayIdentifiers, each subkey's default value being the class GUID.
        /// </summary>
        [ComRegisterFunction]
        public static void Register(Type type)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(OverlayIdentifiersKey + @"\" + type.Name))
                key.SetValue(string.Empty, type.GUID.ToString("B"));
        }

        [ComUnregisterFunction]
        public static void Unregister(Type type)
        {
            Registry.LocalMachine.DeleteSubKeyTree(OverlayIdentifiersKey + @"\" + type.Name, false);
        }
    }
}
