/*
 * Three string operation codes for event hooks: set, modified and unset.
 */
namespace Jallavex.Synchronization.Service.EventsHandling
{
    internal struct LVCEventHooksOperations
    {
        public const string Set = "SET";
        public const string Modified = "MODIFIED";
        public const string UnSet = "UNSET";
    }
}
