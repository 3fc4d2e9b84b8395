/*
 * WCF contract of the agent's application service (net.pipe://localhost/ApplicationServer) and of
 * the one-way calls it makes back to each subscribed client.
 */
using System.ServiceModel;

namespace QuanoNiaCommon.serviceinterfaces
{
    [ServiceContract(CallbackContract = typeof(IApplicationCallback))]
    public interface IApplicationServer
    {
        [OperationContract]
        void Subscribe(string clientID);

        [OperationContract]
        void Unsubscribe(string clientID);

        [OperationContract]
        int getFeedStatus();

        /// <summary>
        /// Returns true while the service imports data after the change.
        /// </summary>
        [OperationContract]
        bool setFeedStatus(int newFeedStatus);

        [OperationContract]
        int getSessionID();

        /// <summary>
        /// Returns true while the service imports data after the change.
        /// </summary>
        [OperationContract]
        bool setSessionID(int id);

        [OperationContract]
        string getUserScreenName();

        [OperationContract]
        void setUserScreenName(string screenName);

        [OperationContract]
        int getUserGroupId();

        [OperationContract]
        void setUserGroupId(int groupId);

        [OperationContract]
        string getStatus();

        [OperationContract]
        void setStatus(string newStatus);

        [OperationContract]
        void showDashboard(bool visible);

        [OperationContract]
        void showFreeTrialsEnvNotAllowWarning(string itemName);

        [OperationContract]
        void showFreeTrialEndingWarning(string itemName);
    }

    public interface IApplicationCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnLaunchTradingApp(string[] appComponentsXml);

        [OperationContract(IsOneWay = true)]
        void OnSessionChanged(int newID);

        [OperationContract(IsOneWay = true)]
        void OnLaunchImportCompleted(int sessionId, int importStatus);

        [OperationContract(IsOneWay = true)]
        void OnSubscriptionsProcessed();

        [OperationContract(IsOneWay = true)]
        void OnFeedStatusChanged(int feedStatus);

        [OperationContract(IsOneWay = true)]
        void OnApplicationClosing();
    }
}
