/*
 * WCF contract of the agent's package info service (net.pipe://localhost/PackageInfoServer) and of
 * the one-way calls it makes back to each subscribed client.
 */
using System.ServiceModel;

namespace QuanoNiaCommon.serviceinterfaces
{
    [ServiceContract(CallbackContract = typeof(IPackageInfoCallback))]
    public interface IPackageInfoServer
    {
        [OperationContract]
        void Subscribe(string clientID);

        [OperationContract]
        void Unsubscribe(string clientID);

        [OperationContract]
        byte[] ObtainMissingInformation(string uniqueID, int sessionID);

        [OperationContract]
        bool IsWaitingForRequest();

        [OperationContract]
        void Request(string uniqueID);
    }

    public interface IPackageInfoCallback
    {
        [OperationContract(IsOneWay = true)]
        void RequestInfo(string uniqueID);

        [OperationContract(IsOneWay = true)]
        void ReceivedInfo(string uniqueID, byte[] information);

        [OperationContract(IsOneWay = true)]
        void ReceivedError(string uniqueID, string error);
    }
}
