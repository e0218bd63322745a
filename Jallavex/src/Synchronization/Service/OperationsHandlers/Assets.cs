/*
 * Defines the string keys used to read asset, version and folder values, grouped into nested
 * structs so a reference reads as a path such as Assets.Base.AssetTitle or Folders.Base.ObjectId.
 * The structs hold only const strings, so they carry no state and are never needed as values. A
 * key name and its string usually match in upper snake case, with a few shortened, such as State
 * mapping to ASSET_STATE.
 */
namespace Jallavex.Synchronization.Service.OperationsHandlers
{
    public struct Assets 
    {
        /// <summary>
        /// General asset keys; FolderName here has the same string as Folders.Base.FolderName, so
        /// both constants name the same key.
        /// </summary>
        public struct Base
        {
            public const string AssetTitle = "ASSET_TITLE";
            public const string AssetDescription = "ASSET_DESCRIPTION";
            public const string AssetName = "ASSET_NAME";
            public const string AssetKeywords = "ASSET_KEYWORDS";
            public const string IsAssetViewOnly = "IS_ASSET_VIEW_ONLY";
            public const string IsDraft = "IS_DRAFT";
            public const string State = "ASSET_STATE";
            public const string UploadPhase = "UPLOAD_PHASE";
            public const string AttachedToFolder = "ATTACHED_TO_FOLDER";
            public const string AttachedFolderID = "ATTACHED_FOLDER_ID";            
            public const string ExternalLinkType = "EXTERNAL_LINK_TYPE";
            public const string DirectoryPath = "DIRECTORY_PATH";
            public const string IsAssetFrozen = "IS_ASSET_FROZEN";
            public const string FilePath = "FILE_PATH";
            public const string ModificationDate = "MODIFICATION_DATE";
            public const string FolderName = "FOLDER_NAME";
        }

        /// <summary>
        /// Keys that apply only to Dropbox assets.
        /// </summary>
        public struct Dropbox
        {
            public const string Icon = "DROPBOX_ICON";
            public const string Bytes = "DROPBOX_BYTES";
        }
    }

    /// <summary>
    /// Version keys come in pairs for the current, latest and base versions: IDs, numbers and
    /// extensions.
    /// </summary>
    public struct VersionColumns
    {
        public const string IsBaseVersion = "IS_BASE_VERSION";
        public const string CurrentVersionId = "CURRENT_VERSION_ID";
        public const string LatestVersionId = "LATEST_VERSION_ID";
        public const string BaseVersionId = "BASE_VERSION_ID";
        public const string IsCurrentManual = "IS_CURRENT_MANUAL";
        public const string VersionNumber = "VERSION_NUMBER";
        public const string CurrentVersionNumber = "CURRENT_VERSION_NUMBER";
        public const string LatestVersionNumber = "LATEST_VERSION_NUMBER";
        public const string LatestVersionExtension = "LATEST_VERSION_EXT";
        public const string CurrentVersionExtension = "CURRENT_VERSION_EXT";

    }

    /// <summary>
    /// Folder keys, nested like Assets so that both read as Type.Base.Key.
    /// </summary>
    public struct Folders
    {
        public struct Base
        {
            public const string ObjectId = "OBJECT_ID";
            public const string FolderName = "FOLDER_NAME";
            public const string Owner = "OWNER";
            public const string FolderAssetId = "FOLDER_ASSET_ID";
            public const string IsVault = "IS_VAULT";
        }        
    }
}
