/*
 * Decides whether a folder lies under one of the excluded folders listed in an XML file. The list
 * is reloaded whenever the file's last write time differs from the one recorded at the last load.
 * Entries are relative to the sync root. Both sides are made into full paths ending in a separator
 * before a case-insensitive prefix test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jallavex.Synchronization.Service.Utilities;

namespace Jallavex.Synchronizer.Service.SyncSelective
{
    [XmlRoot("jallavex_sync_exclude")]
    public class jallavex_sync_exclude
    {
        [XmlElement("folder")]
        public List<string> folders { get; set; } = new List<string>();
    }

    /// <summary>
    /// The folders left out of the sync, kept relative to the sync root in their own list. The
    /// list is read again whenever its file changes.
    /// </summary>
    public static class SyncPathExcludeManager
    {
        private const string FileName = "jallavex_sync_exclude.xml";
        private static readonly object sync = new object();
        private static jallavex_sync_exclude list = new jallavex_sync_exclude();
        private static DateTime loadedAt;

        public static bool isPathExcluded(string folderPath, string syncRoot)
        {
            // An empty folder or sync root counts as not excluded.
            if (string.IsNullOrEmpty(folderPath) || string.IsNullOrEmpty(syncRoot))
                return false;
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // The trailing separator keeps C:\Sync\AB from being taken as under an excluded
            // C:\Sync\A.
            string folder = Path.GetFullPath(folderPath).TrimEnd(separators) + Path.DirectorySeparatorChar;
            lock (sync)
            {
                // A missing file yields DateTime.MinValue, which is also loadedAt's starting
                // value. So with no file, nothing is loaded and the empty list stays.
                var written = File.Exists(FileName) ? File.GetLastWriteTimeUtc(FileName) : DateTime.MinValue;
                if (written != loadedAt)
                {
                    list = XmlStore.Load<jallavex_sync_exclude>(FileName);
                    loadedAt = written;
                }
                // Backslashes become the platform separator, and leading separators are trimmed so
                // Path.Combine does not treat the entry as rooted. For example, root C:\Sync and
                // entry \Docs give C:\Sync\Docs\, which matches C:\Sync\Docs\Old\.
                return list.folders.Select(excluded => Path.GetFullPath(Path.Combine(syncRoot, excluded.Replace('\\', Path.DirectorySeparatorChar).TrimStart(separators))).TrimEnd(separators) + Path.DirectorySeparatorChar)
                    .Any(excluded => folder.StartsWith(excluded, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static void ClearItems()
        {
            lock (sync)
            {
                list = new jallavex_sync_exclude();
                XmlStore.Save(FileName, list);
                // Taking the new write time keeps the next check from reloading the file that was
                // just written.
                loadedAt = File.GetLastWriteTimeUtc(FileName);
            }
        }
    }
}
