/*
 * WCF contract of the agent's item service (net.pipe://localhost/ItemServer) and of the one-way
 * calls it makes back to each subscribed client when items and their versions change.
 */
using System.Collections.Generic;
using System.ServiceModel;
using QuanoNiaCommon.datacontracts.subscriptions;

namespace QuanoNiaCommon.serviceinterfaces.subscriptions
{
    [ServiceContract(CallbackContract = typeof(IItemCallback))]
    public interface IItemServer
    {
        [OperationContract]
        void Subscribe(string clientID);

        [OperationContract]
        void Unsubscribe(string clientID);

        [OperationContract]
        List<Item> getCurrentItems();

        [OperationContract]
        Item getItemByName(string name);

        [OperationContract]
        Status[] getAllStatuses();

        [OperationContract]
        void processSubscriptionInformation();

        [OperationContract]
        Status LookupStatus(int statusID);

        [OperationContract]
        bool SubscriptionReceived();

        [OperationContract]
        bool validateComponent(string Name, int Type);

        [OperationContract]
        Strategy getVersionOfComponent(string Name, int Type);
    }

    public interface IItemCallback
    {
        [OperationContract(IsOneWay = true)]
        void ItemAdded(Item item);

        [OperationContract(IsOneWay = true)]
        void ItemRemoved(Item item);

        [OperationContract(IsOneWay = true)]
        void ItemUpdated(Item item);

        [OperationContract(IsOneWay = true)]
        void VersionRemoved(Item sender, Strategy version);

        [OperationContract(IsOneWay = true)]
        void VersionAdded(Item sender, Strategy version);

        [OperationContract(IsOneWay = true)]
        void VersionUpdated(Item sender, Strategy version);

        [OperationContract(IsOneWay = true)]
        void VersionProductUpdating(Item sender, Strategy version);

        [OperationContract(IsOneWay = true)]
        void ExpireAllItems();
    }
}
