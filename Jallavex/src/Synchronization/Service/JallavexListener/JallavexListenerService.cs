using System.ServiceModel;
using Jallavex.Synchronization.Service.EventsHandling;

namespace Jallavex.Synchronization.Service.JallavexListener
{
    /// <summary>
    /// Receives the gateway's instant messages and queues them as server events.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class JallavexListenerService : IJallavexListener
    {
        public void Notify(SyncInstantMessage syncInstantMessage)
        {
            EventsManager.Enqueue(syncInstantMessage);
        }
    }
}
