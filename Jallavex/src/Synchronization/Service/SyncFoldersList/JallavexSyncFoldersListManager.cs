/*
 * Keeps the synced shared folders in an XML list that is loaded on first use and saved after each
 * change. The Jallavex lookup matches a folder by its id. The Windows lookup finds the folder that
 * holds a path, preferring the deepest match. Unlike the files index, this list is edited in
 * place, so every access in the class takes the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jallavex.Synchronization.Service.OperationsHandlers;
using Jallavex.Synchronization.Service.Utilities;

namespace Jallavex.Synchronizer.Service.SyncFoldersList
{
    /// <summary>
    /// A synced shared folder: kid its id, pth its local path, ext whether it is external.
    /// </summary>
    public class jallavex_sync_foldersItem
    {
        [XmlAttribute]
        public string kid { get; set; }
        [XmlAttribute]
        public string pth { get; set; }
        /// <summary>
        /// Serialized as an XML boolean attribute.
        /// </summary>
        [XmlAttribute]
        public bool ext { get; set; }
    }

    [XmlRoot("jallavex_sync_folders")]
    public class jallavex_sync_folders
    {
        /// <summary>
        /// Each folder is written as an "item" element directly under the root.
        /// </summary>
        [XmlElement("item")]
        public List<jallavex_sync_foldersItem> items { get; set; } = new List<jallavex_sync_foldersItem>();
    }

    /// <summary>
    /// The index of synced shared folders, saved in the working folder.
    /// </summary>
    public static class JallavexSyncFoldersListManager
    {
        public enum HandlerTypes
        {
            Windows,
            Jallavex
        }

        private const string FileName = "jallavex_sync_folders.xml";
        private static readonly object sync = new object();
        private static jallavex_sync_folders list;

        /// <summary>
        /// Loads lazily without a lock of its own; every caller in this class already holds sync.
        /// </summary>
        private static List<jallavex_sync_foldersItem> Items
        {
            get
            {
                if (list == null)
                    list = XmlStore.Load<jallavex_sync_folders>(FileName);
                return list.items;
            }
        }

        /// <summary>
        /// Windows finds the entry whose pth is fileInfo.FolderPath or its nearest ancestor;
        /// Jallavex finds the entry of fileInfo.BaseDocumentId.
        /// </summary>
        public static bool TryGetFoldersListItem(HandlerTypes type, FileInformation fileInfo, out jallavex_sync_foldersItem item)
        {
            lock (sync)
            {
                // In this lookup, BaseDocumentId carries the folder's id.
                if (type == HandlerTypes.Jallavex)
                {
                    item = Items.FirstOrDefault(entry => string.Equals(entry.kid, fileInfo.BaseDocumentId.ToString(), StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    // Trailing separators are dropped, so a folder path ending in a separator
                    // still equals an entry without one.
                    string folder = (fileInfo.FolderPath ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    // Matches the folder itself or any folder under an entry. The separator added
                    // to pth keeps C:\Sync\AB from counting as under C:\Sync\A. The longest pth
                    // wins: for C:\Sync\A\B, both C:\Sync and C:\Sync\A match, and C:\Sync\A is
                    // chosen.
                    item = Items.Where(entry => !string.IsNullOrEmpty(entry.pth)
                            && (folder.Equals(entry.pth, StringComparison.OrdinalIgnoreCase)
                                || folder.StartsWith(entry.pth.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)))
                        .OrderByDescending(entry => entry.pth.Length).FirstOrDefault();
                }
                return item != null;
            }
        }

        /// <summary>
        /// Appends without checking for an existing entry with the same id.
        /// </summary>
        public static void Add(jallavex_sync_foldersItem item)
        {
            lock (sync)
            {
                Items.Add(item);
                Save();
            }
        }

        public static void Save()
        {
            // Save can also be called while Add, ClearItems or TryToRemoveFoldersListItem holds
            // the lock, since the lock is re-entrant on the same thread.
            lock (sync)
                XmlStore.Save(FileName, list ?? new jallavex_sync_folders());
        }

        public static void ClearItems()
        {
            lock (sync)
            {
                Items.Clear();
                Save();
            }
        }

        public static bool TryToRemoveFoldersListItem(Guid folderId)
        {
            lock (sync)
            {
                // Removes every entry with that id, duplicates included, and saves only when at
                // least one entry was removed.
                bool removed = Items.RemoveAll(entry => string.Equals(entry.kid, folderId.ToString(), StringComparison.OrdinalIgnoreCase)) > 0;
                if (removed)
                    Save();
                return removed;
            }
        }
    }
}
