/*
 * Keeps the index of synced files as one XML document, loaded on the first use of Current and
 * written back after every change. Lookups match an entry by local path, local file id or document
 * id, ignoring case. Writes go through Change, which builds a new items array under the lock and
 * saves it. Record is the entry point the transfers use: it turns a document and its local path
 * into an entry and replaces any entry with the same document or path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jallavex.Sync.Shared.DataContracts;
using Jallavex.Synchronization.Service.OperationsHandlers;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronization.Service.Utilities;
using Jallavex.Synchronizer.Service.SyncSelective;

namespace Jallavex.Synchronization.Service.SyncFilesList
{
    /// <summary>
    /// The index of synced files, saved on every change. Changes replace the items array, so a
    /// reader can enumerate List.items while another thread writes.
    /// </summary>
    public class JallavexSyncFilesListManager
    {
        /// <summary>
        /// Selects which entry field a lookup matches: pth, wid or kid.
        /// </summary>
        public enum HandlerTypes
        {
            Windows,
            WindowsId,
            Jallavex
        }

        /// <summary>
        /// The name is relative, so XmlStore resolves it against the process's current directory.
        /// </summary>
        private const string FileName = "jallavex_sync_files.xml";
        private static readonly object sync = new object();
        private static JallavexSyncFilesListManager current;

        public static JallavexSyncFilesListManager Current
        {
            get
            {
                lock (sync)
                {
                    if (current == null)
                        current = new JallavexSyncFilesListManager { List = XmlStore.Load<jallavex_sync_files>(FileName) };
                    return current;
                }
            }
        }

        public jallavex_sync_files List { get; private set; }

        /// <summary>
        /// The entries whose folder is not excluded from the sync.
        /// </summary>
        public jallavex_sync_files SelectiveList
        {
            get
            {
                string syncRoot = SettingsManager.Current[SettingKeys.folder];
                // Each entry's parent folder is tested, so an excluded folder also drops the files
                // of its subfolders, since the exclusion test matches by prefix.
                return new jallavex_sync_files { items = List.items.Where(item => !SyncPathExcludeManager.isPathExcluded(Path.GetDirectoryName(item.pth), syncRoot)).ToArray() };
            }
        }

        public jallavex_sync_filesItem this[HandlerTypes type, string value]
        {
            get
            {
                // Any type other than Windows or WindowsId falls through to matching the document
                // id.
                Func<jallavex_sync_filesItem, string> key = type == HandlerTypes.Windows ? (item => item.pth)
                    : type == HandlerTypes.WindowsId ? (item => item.wid) : (item => item.kid);
                // Only the first match is returned. With no match, or an empty index, the result
                // is null.
                return List.items.FirstOrDefault(item => string.Equals(key(item), value, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static bool TryGetFileList(HandlerTypes type, FileInformation fileInfo, out jallavex_sync_filesItem item)
        {
            // The id is formatted with Guid.ToString, the same form Record writes into kid.
            string value = type == HandlerTypes.Windows ? fileInfo.LocalFilePath
                : type == HandlerTypes.WindowsId ? fileInfo.LocalHandle : fileInfo.BaseDocumentId.ToString();
            item = Current[type, value];
            return item != null;
        }

        public static List<jallavex_sync_filesItem> GetFileEntriesByFolderId(Guid folderId)
        {
            // Returns a new list, so the caller can keep it while the index changes.
            return Current.List.items.Where(item => string.Equals(item.fid, folderId.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Records a synced file, replacing the entries of the same document or the same path.
        /// </summary>
        public static void AddOrUpdate(jallavex_sync_filesItem entry)
        {
            // Drops every entry that shares the kid or the path, ignoring case, and then appends
            // the new one. For example, a document moved to a new path ends with a single entry at
            // the new path.
            Change(items => items.Where(item => !string.Equals(item.kid, entry.kid, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(item.pth, entry.pth, StringComparison.OrdinalIgnoreCase)).Concat(new[] { entry }));
        }

        /// <summary>
        /// Records a document synced at path: the version's remote modification ticks and the
        /// local file id.
        /// </summary>
        internal static void Record(FileInformation document, string path)
        {
            AddOrUpdate(new jallavex_sync_filesItem
            {
                kid = document.BaseDocumentId.ToString(),
                pth = path,
                ts = document.RemoteModificationDate.Ticks.ToString(),
                fid = document.SharedFolderId.ToString(),
                ext = document.ExternalToken,
                wid = WinAPIFileIdentification.GetUniqueFileId(path).ToString()
            });
        }

        public static void Remove(jallavex_sync_filesItem entry)
        {
            // The test is reference equality, so only the very entry object taken from the index
            // is removed.
            Change(items => items.Where(item => item != entry));
        }

        public static void ClearItems()
        {
            Change(items => Enumerable.Empty<jallavex_sync_filesItem>());
        }

        private static void Change(Func<IEnumerable<jallavex_sync_filesItem>, IEnumerable<jallavex_sync_filesItem>> change)
        {
            lock (sync)
            {
                // Assigning a fresh array instead of editing the old one is what lets readers
                // enumerate List.items without the lock.
                Current.List.items = change(Current.List.items).ToArray();
                // The file is saved while the lock is still held, so two changes cannot write it
                // out of order.
                XmlStore.Save(FileName, Current.List);
            }
        }
    }
}
