/*
 * Contract for a synchronization event that verifies itself against a list of other events,
 * exposes file information, handles deletion and reports raw text.
 */
using System.Collections.Generic;
using Jallavex.Synchronization.Service.OperationsHandlers;

namespace Jallavex.Synchronization.Service.EventsHandling
{
    internal interface IEvent
    {
        VerificationResult Verify(List<IEvent> eventsList);
        FileInformation FileInfo { get; }
        void HandleDelete();
        string RawInfo();
        int Iteration { get; set; }
        bool IsInitialization { get; set; }
    }
}
