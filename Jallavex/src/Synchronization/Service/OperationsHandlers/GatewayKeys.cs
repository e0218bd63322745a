namespace Jallavex.Synchronization.Service.OperationsHandlers
{
    /// <summary>
    /// The keys of the gateway's FillValues calls and the document columns that Assets and
    /// VersionColumns do not name.
    /// </summary>
    public struct GatewayKeys
    {
        public const string DocumentInfo = "DOCUMENT_INFO";
        public const string StorageInfo = "STORAGE_INFO";
        public const string UploadDocument = "UPLOAD_DOCUMENT";
        public const string UploadVersion = "UPLOAD_VERSION";
        public const string Error = "ERROR";
        public const string ExternalToken = "EXTERNAL_TOKEN";
        public const string FamilyCode = "FAMILY_CODE";
    }
}
