#region

using System.ServiceModel;
using QuanoNiaCommon.serviceinterfaces;

#endregion

namespace GarveVik.applications
{
    /// <summary>
    ///   Duplex client proxy for the application service.
    /// </summary>
    /// <remarks>
    ///   Even though all contracts requires a client and service contract, for duplex
    ///   types this interface also requires the callback.
    /// </remarks>
    internal class ApplicationProxy : DuplexClientBase<IApplicationServer>, IApplicationServer
    {
        public ApplicationProxy(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding,
                                EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress) {}

        #region IApplicationServer Members

        public void Subscribe(string clientID)
        {
            Channel.Subscribe(clientID);
        }

        public void Unsubscribe(string clientID)
        {
            Channel.Unsubscribe(clientID);
        }

        public int getFeedStatus()
        {
            return Channel.getFeedStatus();
        }

        public bool setFeedStatus(int newFeedStatus)
        {
            return Channel.setFeedStatus(newFeedStatus);
        }

        public int getSessionID()
        {
            return Channel.getSessionID();
        }

        public bool setSessionID(int id)
        {
            return Channel.setSessionID(id);
        }

        public string getUserScreenName()
        {
            return Channel.getUserScreenName();
        }

        public void setUserScreenName(string screenName)
        {
            Channel.setUserScreenName(screenName);
        }

        public int getUserGroupId()
        {
            return Channel.getUserGroupId();
        }

        public void setUserGroupId(int groupId)
        {
            Channel.setUserGroupId(groupId);
        }

        public string getStatus()
        {
            return Channel.getStatus();
        }

        public void setStatus(string newStatus)
        {
            Channel.setStatus(newStatus);
        }

        public void showDashboard(bool visible)
        {
            Channel.showDashboard(visible);
        }

        public void showFreeTrialsEnvNotAllowWarning(string itemName)
        {
            Channel.showFreeTrialsEnvNotAllowWarning(itemName);
        }

        public void showFreeTrialEndingWarning(string itemName)
        {
            Channel.showFreeTrialEndingWarning(itemName);
        }
        #endregion
    }
}
