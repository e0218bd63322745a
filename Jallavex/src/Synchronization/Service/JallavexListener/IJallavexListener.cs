/*
 * The listener's contract; Notify is one-way, so callers get no reply.
 */
using System.ServiceModel;

namespace Jallavex.Synchronization.Service.JallavexListener
{
    [ServiceContract]
    public interface IJallavexListener
    {
        [OperationContract(IsOneWay = true)]
        void Notify(SyncInstantMessage syncInstantMessage);
    }
}
