using System;

namespace Jallavex.Synchronization.Service.OperationsHandlers
{
    /// <summary>
    /// A document as the events and transfers see it: its server side, its local place and what
    /// the user may do with it.
    /// </summary>
    public class FileInformation
    {
        public Guid BaseDocumentId { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public string FolderPath { get; set; }
        public string LocalFilePath { get; set; }
        public string LocalHandle { get; set; }
        public string RelativeBaseLocation { get; set; }
        public Guid SharedFolderId { get; set; }
        public DateTime RemoteModificationDate { get; set; }
        public bool AllowDownload { get; set; }
        public bool AllowUploadVersions { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsDuplicate { get; set; }
        public string ExternalToken { get; set; }
        public string StoragePath { get; set; }
    }

    public class FolderInformation
    {
        public Guid FolderId { get; set; }
        public string FolderName { get; set; }
        public string FolderPath { get; set; }
        public string folderOwner { get; set; }
        public bool IsVault { get; set; }
        public bool AllowUpload { get; set; }
    }
}
