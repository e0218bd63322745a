/*
 * String constants naming two file storage types: local and AWS.
 */
namespace Jallavex.Synchronization.Service.Utilities.BrimeRia.UI.Client.Common
{
    public struct LVCFileStorageTypes
    {
        public const string Local = "LOCAL";
        public const string AWS = "AWS";
    }
}
