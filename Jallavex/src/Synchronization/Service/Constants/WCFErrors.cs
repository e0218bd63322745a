/*
 * Holds a single string constant used as a communication error code.
 */
namespace Jallavex.Synchronization.Service.Constants
{
    public struct WCFErrors
    {
        public const string CommunicationError = "COMMUNICATION_ERROR"; 
    }
}
