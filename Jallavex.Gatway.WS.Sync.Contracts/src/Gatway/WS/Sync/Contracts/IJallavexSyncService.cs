/*
 * WCF service contract for synchronization: UserAuthenticationGlobal yields a Token, and most
 * other operations take a token string first.
 */
using Jallavex.Gatway.WS.Sync.Contracts.DataContracts;
using System;
using System.ServiceModel;

namespace Jallavex.Gatway.WS.Sync.Contracts
{
    [ServiceContract]
    public interface IJallavexSyncService
    {
        [OperationContract]
        string UserAuthenticationLocalPublic(long actualTenantId, string token);

        [OperationContract]
        AuthenticationResult UserAuthenticationGlobal(string username, string password);

        /// <summary>
        /// The null default for parameters applies only to direct callers of this interface.
        /// </summary>
        [OperationContract]
        JallavexGenericResult FillValues(string token, string key, string[] parameters = null);

        /// <summary>
        /// Qualified with Gateway because LatestVersionDetails sits in the Jallavex.Gateway
        /// namespace, not Jallavex.Gatway.
        /// </summary>
        [OperationContract]
        Gateway.WS.Sync.LatestVersionDetails GetLatestVersionDetails();

        [OperationContract]
        SyncFolderInfo GetSyncFolderInfo(string token, Guid folderId, Guid eventId, bool withAllFiles);

        [OperationContract]
        void Ping(string token);
    }
}
