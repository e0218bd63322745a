/*
 * Possible outcomes of verifying an event, as returned by IEvent.Verify.
 */
namespace Jallavex.Synchronization.Service.EventsHandling
{
    internal enum VerificationResult
    {
        DownloadDocument,
        DownloadFolder,
        UploadDocument,
        DeleteDocument,
        DeleteFolder,
        Ignore,
        ReturnToQueue
    }
}
