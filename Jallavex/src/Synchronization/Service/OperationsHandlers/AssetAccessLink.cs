/*
 * Three string keys naming permissions for download, version updates and upload, held as
 * constants.
 */
namespace Jallavex.Synchronization.Service.OperationsHandlers
{
    public struct AssetAccessLink
    {
        public const string AllowDownload = "ALLOW_DOWNLOAD";
        public const string AllowUpdateVersions = "ALLOW_UPDATE_VERSIONS";
        public const string AllowUpload = "ALLOW_UPLOAD_F";
    }
}
